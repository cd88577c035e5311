<html><body>
<h3>Search results for example.com</h3>
<h3>Open Directory Categories (1-2 of 2)</h3>
<ol class="dir"><li><a href="/Computers/Internet/">Computers: Internet</a></li><li><a href="/Reference/">Reference</a></li></ol>
<h3>Open Directory Sites (1-20 of 25)</h3>
<div class="site-url"><a href="http://www.example.net/">example.net</a></div>
<div class="site-url"><a href="http://examples.org/">examples.org</a></div>
</body></html>
