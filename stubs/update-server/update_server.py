#!/usr/bin/env python3
# Stand-in for the update web server (not here): serves the update info page that
# fMain.CheckForUpdate reads, <PROSTEUPDATEINFO VERSION=".." DOWNLOADURL=".."/>, on 127.0.0.1,
# with the version and download address given on the command line. Every path gets the same page.
# Usage: python3 update_server.py VERSION DOWNLOADURL [PORT]   (port 8765 as in App.config)
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from xml.sax.saxutils import quoteattr

version, download = sys.argv[1], sys.argv[2]
port = int(sys.argv[3]) if len(sys.argv) > 3 else 8765
page = ('<?xml version="1.0" encoding="utf-8"?>\n<PROSTEUPDATEINFO VERSION=%s DOWNLOADURL=%s/>\n'
        % (quoteattr(version), quoteattr(download))).encode('utf-8')


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(page)))
        self.end_headers()
        self.wfile.write(page)


server = HTTPServer(('127.0.0.1', port), Handler)
print('serving version %s on http://127.0.0.1:%d/' % (version, port), flush=True)
server.serve_forever()
