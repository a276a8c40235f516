"""Stand-in for the chat of the dravibex.kz site, which can't be reached from here.
It serves what kz_chat asks for, holding the messages in memory, and takes posts and visits
so that there is something to show:
    python3 stubs/chat_server.py [PORT]      (on 127.0.0.1, port 8080 when none is given)
POST /chat/post (user, message), POST /visit (user), GET /chat/list.json, GET /online.json."""
import html
import json
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

messages = []  # (id, HH:mm, user, text, posted at)
visits = {}  # user -> visited at
TEMPLATE = ('<li id="message-{0}" class="message"><img class="avatar" src="{4}/avatars/{2}.png" />'
            '<span class="time">{1}</span> <a class="username" href="{4}/members/{2}/">{2}</a>: '
            '<span class="text">{3}</span></li>')


class Handler(BaseHTTPRequestHandler):
    def answer(self, reply):
        body = json.dumps(reply).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        form = parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode())
        user, text = form.get("user", [""])[0], form.get("message", [""])[0]
        path = urlparse(self.path).path
        if path == "/visit":
            visits[user] = time.time()
            self.answer({})
        elif path == "/chat/post":
            if not text:
                return self.answer({"error": ["Сообщение не может быть пустым"]})
            messages.append((len(messages) + 1, time.strftime("%H:%M"), user, text, time.time()))
            self.answer({})
        else:
            self.send_error(404)

    def do_GET(self):
        url = urlparse(self.path)
        site = "http://" + self.headers["Host"]
        if url.path == "/chat/list.json":
            query = parse_qs(url.query)
            try:
                last, count = int(query["lastrefresh"][0]), int(query["count"][0])
            except (KeyError, ValueError):
                return self.answer({"error": {"message": "lastrefresh и count должны быть целыми числами"}})
            new = [m for m in messages if m[0] > last]
            new = new[max(len(new) - count, 0):]
            self.answer({"templateHtml": "".join(TEMPLATE.format(*[html.escape(str(v)) for v in m[:4]], site) for m in new),
                         "lastrefresh": str(new[-1][0] if new else last), "reverse": "0"})
        elif url.path == "/online.json":
            since = time.time() - 15 * 60
            chat = list(dict.fromkeys(m[2] for m in messages if m[4] >= since))
            online = [u for u, at in visits.items() if at >= since]
            user = lambda name: {"UserName": "<b>%s</b>" % html.escape(name), "UserUrl": "%s/members/%s/" % (site, name)}
            self.answer({"Total": str(len(set(chat) | set(online))), "TotalChat": str(len(chat)),
                         "ChatOnlineUsers": [user(u) for u in chat], "OnlineUsers": [user(u) for u in online]})
        else:
            self.send_error(404)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8080), Handler).serve_forever()
