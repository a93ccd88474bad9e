#!/usr/bin/env python3
"""Stand-in for the game's ranking server, on 127.0.0.1 only; the tool reaches it through
http_proxy, so a request line carries the whole URL and pages are matched by their file name.

upload.php  takes a multipart upload of a replay, reads its 44-byte header and keeps the record;
            answers OK, the zero-based rank by score, a line, a new 32-character pass and the
            number of records, one a line; a replay it already holds is refused.
index_en.php  the records held, best first, as a plain page.

usage: ranking_server.py PORT
"""
import email, http.server, posixpath, secrets, struct, sys, urllib.parse

records = []  # (score, name, level, slow rate, header bytes), in upload order


class Handler(http.server.BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def reply(self, text):
        body = text.encode("euc-jp")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=euc-jp")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def page(self):
        return posixpath.basename(urllib.parse.urlsplit(self.path).path)

    def do_GET(self):
        if self.page() != "index_en.php":
            return self.send_error(404)
        best = sorted(records, key=lambda r: -r[0])
        self.reply("Ranking\n" + "".join("%d. %s %d (level %d, slow rate %d)\n" % (i + 1, name, score, level, slow_rate)
                                         for i, (score, name, level, slow_rate, _) in enumerate(best)))

    def do_POST(self):
        if self.page() != "upload.php":
            return self.send_error(404)
        body = self.rfile.read(int(self.headers["Content-Length"]))
        form = email.message_from_bytes(b"Content-Type: " + self.headers["Content-Type"].encode() + b"\r\n\r\n" + body)
        header = next(p for p in form.walk() if p.get_filename()).get_payload(decode=True)[:44]
        if len(header) < 44:
            return self.reply("Broken replay.")
        if any(r[4] == header for r in records):
            return self.reply("This replay is already registered.")
        name, score, level, slow_rate = struct.unpack("<8x4s4xi16xii", header)
        records.append((score, name.rstrip(b"\0").decode("ascii", "replace"), level, slow_rate, header))
        rank = sum(1 for r in records if r[0] > score)
        self.reply("OK\n%d\nregistered\n%s\n%d" % (rank, secrets.token_hex(16), len(records)))


http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
