#!/usr/bin/env python3
"""Stand-in for the SMS and image web service that brivatro.MYSQL calls (GETimage, XXTZ, RTXXTZ).

It serves whatever host the URL names, so the callers reach it through the http_proxy setting:
    GetImgUrlByAttrID?AttrID=..   the image URL for AttrID, from stubs/images.json
    SendMessage?Mobile=..&Message=..   appends the mobile and the message to the outbox file
Each answer is {"success": "true" or "false", "message": ...}.

    python3 stubs/smsapi.py PORT OUTBOX_FILE
"""
import http.server
import json
import os
import re
import sys
import urllib.parse

IMAGES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "images.json")


def get_image(query):
    with open(IMAGES, encoding="utf-8") as f:
        images = json.load(f)
    attr_id = query.get("AttrID", [""])[0]
    if attr_id in images:
        return "true", images[attr_id]
    return "false", "no image for AttrID " + attr_id


def send_message(query):
    mobile = query.get("Mobile", [""])[0]
    message = query.get("Message", [""])[0]
    if not re.fullmatch(r"\d{11}", mobile):
        return "false", "mobile must be 11 digits"
    if not message:
        return "false", "message is empty"
    with open(sys.argv[2], "a", encoding="utf-8") as outbox:
        outbox.write(mobile + "\t" + message + "\n")
    return "true", "sent to " + mobile


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        query = urllib.parse.parse_qs(url.query)
        action = url.path.rsplit("/", 1)[-1].lower()
        if action == "getimgurlbyattrid":
            success, message = get_image(query)
        elif action == "sendmessage":
            success, message = send_message(query)
        else:
            self.send_error(404)
            return
        body = json.dumps({"success": success, "message": message}, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
