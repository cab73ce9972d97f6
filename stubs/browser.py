#!/usr/bin/env python3
"""Stand-in for the system browser (xdg-open on PATH): opens the sign-in page it is given and signs in
as the user of signin_data.json would, then follows the redirect back to the program. Other
addresses are only logged."""
import json, os, re, ssl, sys, urllib.request
from html import unescape
from urllib.parse import urlencode, urljoin

HERE = os.path.dirname(os.path.abspath(__file__))


class NoRedirect(urllib.request.HTTPRedirectHandler):
    def redirect_request(self, *args):
        return None


def main(url):
    with open(os.path.join(HERE, "signin_data.json"), encoding="utf-8") as f:
        user = json.load(f)["user"]
    context = ssl.create_default_context(cafile=os.path.join(HERE, "run", "ca.crt"))
    opener = urllib.request.build_opener(NoRedirect, urllib.request.HTTPSHandler(context=context))
    page = opener.open(url, timeout=20).read().decode("utf-8")
    action = re.search(r'<form[^>]*action="([^"]*)"', page)
    if not action:
        print("browser: no sign-in form at", url)
        return
    fields = {unescape(n): unescape(v) for n, v in re.findall(r'<input type="hidden" name="([^"]*)" value="([^"]*)"', page)}
    fields.update(username=user["email"], password=user["password"])
    try:
        opener.open(urljoin(url, unescape(action.group(1))), urlencode(fields).encode(), timeout=20)
        print("browser: sign-in did not redirect")
    except urllib.error.HTTPError as e:
        if e.code != 302:
            raise
        back = e.headers["Location"]
        print("browser: back to", back.split("?")[0])
        urllib.request.urlopen(back, timeout=20).read()


if __name__ == "__main__":
    main(sys.argv[1])
