#!/usr/bin/env python3
"""Stand-in for the management server and the offline enrolment client (no such servers here).
send PORT MESSAGE: connect to the terminal on 127.0.0.1:PORT, send MESSAGE, close the sending side, print every reply.
serve PORT: answer POST /device/receiveMsg with 200 and print each msg it gets."""
import socket, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse, parse_qs


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        url = urlparse(self.path)
        if url.path != "/device/receiveMsg":
            self.send_error(404)
            return
        print("msg=" + parse_qs(url.query, keep_blank_values=True).get("msg", [""])[0], flush=True)
        self.send_response(200)
        self.send_header("Content-Length", "0")
        self.end_headers()

    def log_message(self, *args):
        pass


if sys.argv[1] == "send":
    with socket.create_connection(("127.0.0.1", int(sys.argv[2]))) as s:
        s.sendall(sys.argv[3].encode("utf-8"))
        s.shutdown(socket.SHUT_WR)
        while True:
            reply = s.recv(1024)
            if not reply:
                break
            print(reply.decode("utf-8"), flush=True)
elif sys.argv[1] == "serve":
    HTTPServer(("127.0.0.1", int(sys.argv[2])), Handler).serve_forever()
