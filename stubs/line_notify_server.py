#!/usr/bin/env python3
"""Stand-in for the LINE Notify web service, for runs and tests on this machine.

Listens on 127.0.0.1 for POST /api/notify (multipart/form-data with "message" and an optional
"imageFile"), refuses any bearer token but --token with 401 as the service does, prints each
message and saves each image under --dir.

    python3 stubs/line_notify_server.py --port 8080 --token MYTOKEN --dir /tmp/line
"""
import argparse
import email.parser
import email.policy
import http.server
import json
import os


class Handler(http.server.BaseHTTPRequestHandler):
    def reply(self, status, message):
        body = json.dumps({"status": status, "message": message}).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def read_body(self):
        if self.headers.get("Transfer-Encoding", "").lower() != "chunked":
            return self.rfile.read(int(self.headers.get("Content-Length", 0)))
        body = b""
        while True:
            size = int(self.rfile.readline().split(b";")[0], 16)
            body += self.rfile.read(size)
            self.rfile.readline()
            if size == 0:
                return body

    def do_POST(self):
        if self.path != "/api/notify":
            return self.reply(404, "Not Found")
        body = self.read_body()
        if self.headers.get("Authorization") != "Bearer " + self.server.token:
            print("refused: invalid access token", flush=True)
            return self.reply(401, "Invalid access token")
        head = b"Content-Type: " + self.headers.get("Content-Type", "").encode() + b"\r\n\r\n"
        form = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(head + body)
        message = None
        for part in form.iter_parts():
            name = part.get_param("name", header="content-disposition")
            if name == "message":
                message = part.get_payload(decode=True).decode("utf-8")
            elif name == "imageFile":
                self.server.images += 1
                path = os.path.join(self.server.dir, "image%03d.png" % self.server.images)
                with open(path, "wb") as f:
                    f.write(part.get_payload(decode=True))
                print("image: " + path, flush=True)
        if message is None:
            return self.reply(400, "message: must not be empty")
        print("message: " + message.replace("\r\n", "\n").replace("\n", "\\n"), flush=True)
        self.reply(200, "ok")

    def log_message(self, format, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8080)
    parser.add_argument("--token", required=True)
    parser.add_argument("--dir", default=".")
    args = parser.parse_args()
    os.makedirs(args.dir, exist_ok=True)
    server = http.server.ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.token, server.dir, server.images = args.token, args.dir, 0
    print("listening on http://127.0.0.1:%d/api/notify" % server.server_port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
