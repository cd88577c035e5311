<html><body><div id="b_content"><div id="b_tween"><span class="sb_count">56 results</span></div></div></body></html>
