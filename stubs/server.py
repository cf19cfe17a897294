# Stand-in for the Support Command server: takes the agent's heartbeat, monitor and frame posts.
# python3 server.py PORT TOKENS_FILE: listens on 127.0.0.1:PORT; a bearer token is accepted while it is a line of TOKENS_FILE.
import http.server, json, sys

class Agent(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        route = self.path[len("/api/support/agent/"):]
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if not self.path.startswith("/api/support/agent/") or route not in ("heartbeat", "monitor", "frame"):
            return self.answer(404, {"error": "Not found"})
        with open(sys.argv[2]) as f:
            tokens = [line.strip() for line in f if line.strip()]
        if self.headers.get("Authorization", "").partition("Bearer ")[2] not in tokens:
            return self.answer(403, {"error": "Access revoked"})
        print(route, f"{len(body)} bytes" if route == "frame" else body.decode(), flush=True)
        self.answer(200, {"ok": True})

    def answer(self, status, data):
        out = json.dumps(data).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(out)))
        self.end_headers()
        self.wfile.write(out)

http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Agent).serve_forever()
