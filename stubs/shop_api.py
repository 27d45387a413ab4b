#!/usr/bin/env python3
"""Stand-in for the web shop's API (the shop's server can't be had here).

Usage: python3 shop_api.py CATALOGUE PORT
CATALOGUE: first line the token, then one product a line: item id and symbol.
Listens on 127.0.0.1:PORT and answers GET ?token=T&method=M&... as SendData sends it;
each change (UpdateData, SwitchOff) is printed on standard output.
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import unquote

lines = open(sys.argv[1], encoding="utf-8").read().split("\n")
token = lines[0].strip()
products = [l.split(None, 1) for l in lines[1:] if l.strip()]  # [item id, symbol]
data = {}    # symbol -> last data pushed
stock = {}   # (symbol, storage id) -> 0 after a switch-off


def answer(q):
    if q.get("token") != token:
        return "auth_failed"
    method, prefix = q.get("method", ""), q.get("SymbolPrefix", "")
    found = [p for p in products if p[1].startswith(prefix)]
    if method == "":
        return "OK"
    if method == "GetSymbolNum":
        return str(len(found))
    if method == "GetSymbolData":
        item = found[int(q["limit"])]
        return item[0] + "|" + item[1][len(prefix):]
    symbol = prefix + q.get("sign", "")
    if not any(p[1] == symbol for p in products):
        return "not_found"
    if method == "UpdateData":
        data[symbol] = q["data"]
        print("UpdateData %s data=%s name=%s" % (symbol, q["data"], q.get("name", "")), flush=True)
        return "OK"
    if method == "SwitchOff":
        stock[(symbol, q["storageId"])] = 0
        print("SwitchOff %s storageId=%s" % (symbol, q["storageId"]), flush=True)
        return "OK"
    return "unknown_method"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        query = self.path.split("?", 1)[1] if "?" in self.path else ""
        q = dict((unquote(k), unquote(v)) for k, _, v in (p.partition("=") for p in query.split("&")))
        body = answer(q).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


print("shop API stand-in on 127.0.0.1:%s, %d products" % (sys.argv[2], len(products)), flush=True)
HTTPServer(("127.0.0.1", int(sys.argv[2])), Handler).serve_forever()
