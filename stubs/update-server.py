# Stand-in for Phoenix Suite's update server (http://updates.example/), which can't be had here.
# Serves the folder stubs/updates/ over HTTP on 127.0.0.1:8081, also to requests that come to it
# as a proxy (a request line holding the whole URL), by the URL's path.
import functools
import http.server
import os
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return super().translate_path(urllib.parse.urlsplit(path).path)


updates = os.path.join(os.path.dirname(os.path.abspath(__file__)), "updates")
http.server.ThreadingHTTPServer(("127.0.0.1", 8081), functools.partial(Handler, directory=updates)).serve_forever()
