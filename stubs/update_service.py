#!/usr/bin/env python3
"""Stand-in for the Spider.NET update service (www.updates.example), which cannot be had.

It answers the version check's request, newversion.aspx?version=V, with "YES <newer>" when the
version it is started with is newer than V, "NO" when it is not, and "ERROR" when V is no version.
It is reached as the HTTP proxy (the standard http_proxy setting), so it gets the absolute URL in
the request line and the URL in the program stays as it is:

    python3 stubs/update_service.py 1.1.0.0 8931 &
    http_proxy=http://127.0.0.1:8931 ./start.sh

Arguments: the newest version it offers, and the port to listen on 127.0.0.1 (default 8931).
"""

import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit, parse_qs


def parse_version(text):
    return tuple(int(part) for part in text.strip().split("."))


class UpdateHandler(BaseHTTPRequestHandler):
    newest = "1.0.0.0"

    def do_GET(self):
        url = urlsplit(self.path)
        if not url.path.lower().endswith("/newversion.aspx"):
            self.answer(404, "not found")
            return
        asked = parse_qs(url.query).get("version", [""])[0]
        try:
            newer = parse_version(self.newest) > parse_version(asked)
        except ValueError:
            self.answer(200, "ERROR")
            return
        self.answer(200, "YES " + self.newest if newer else "NO")

    def answer(self, code, body):
        data = body.encode("ascii")
        self.send_response(code)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    UpdateHandler.newest = sys.argv[1] if len(sys.argv) > 1 else "1.0.0.0"
    parse_version(UpdateHandler.newest)
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 8931
    HTTPServer(("127.0.0.1", port), UpdateHandler).serve_forever()


if __name__ == "__main__":
    main()
