<html><body><div id="b_content"><div id="b_tween"><span class="sb_count">1,230 results</span></div><ol id="b_results"></ol></div></body></html>
