<html><body>
<table id="siteStats"><tbody><tr>
<td><div class="label">Alexa Traffic Rank</div><div><a href="/siteinfo/example.com">1,234</a></div></td>
<td><div class="label">Traffic Rank in</div><div><a href="/topsites/countries/US">567</a> <a href="/topsites/countries/US">United States</a></div></td>
<td><div class="label">Sites Linking In</div><div><a href="/siteinfo/example.com#keywords">8,910</a></div></td>
</tr></tbody></table>
</body></html>
