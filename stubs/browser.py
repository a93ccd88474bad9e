#!/usr/bin/env python3
"""Stand-in for a web browser: records the URL it is asked to open and fetches that page (through
http_proxy, i.e. from the stand-in ranking server), appending both to the file $BROWSER_LOG.

Called as `browser.py URL`, or, as Mono runs it for Process.Start(URL), under the URL's own path
(a folder on PATH holding http:/host/path), in which case the URL is read from that path.
"""
import os, sys, urllib.request

url = sys.argv[1] if len(sys.argv) > 1 else "http://" + sys.argv[0].split("/http:/", 1)[1].lstrip("/")
with urllib.request.urlopen(url, timeout=10) as reply:
    page = reply.read().decode("euc-jp", "replace")
with open(os.environ["BROWSER_LOG"], "a") as log:
    log.write("open %s\n%s\n" % (url, page))
