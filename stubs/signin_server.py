#!/usr/bin/env python3
"""Stand-in for the cloud sign-in service (a B2C tenant used through MSAL; it can't be reached from
here): an HTTPS server on loopback with the authorize and token endpoints of a B2C user flow,
below /tfp/<tenant id>/<policy>/oauth2/v2.0/. It signs in the one user of signin_data.json with the
authorization code flow and PKCE, and renews tokens with refresh tokens. Tokens are JWTs (HS256);
the access token carries the user's email and extension_LicenseCode claims.

Usage: signin_server.py CERT_AND_KEY.pem [data file]   (data defaults to signin_data.json beside this file)"""
import base64, hashlib, hmac, html, json, os, re, secrets, ssl, sys, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlencode, urlparse

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = {}
CODES, REFRESH = {}, {}
FRAMEWORK = {"openid", "profile", "offline_access"}


def b64url(data):
    return base64.urlsafe_b64encode(data).rstrip(b"=").decode("ascii")


def jwt(claims):
    head = b64url(json.dumps({"alg": "HS256", "typ": "JWT"}).encode())
    body = b64url(json.dumps(claims).encode())
    sig = hmac.new(DATA["signingKey"].encode(), (head + "." + body).encode(), hashlib.sha256).digest()
    return head + "." + body + "." + b64url(sig)


def tokens(grant):
    """The token response for a grant: client, policy, scopes and nonce."""
    user, now, policy = DATA["user"], int(time.time()), grant["policy"]
    issuer = "https://%s:%d/%s/v2.0/" % (DATA["host"], DATA["port"], DATA["tenantId"])
    common = {"iss": issuer, "sub": user["oid"], "oid": user["oid"], "name": user["name"], "tfp": policy,
              "iat": now, "nbf": now, "exp": now + 3600, "ver": "1.0"}
    scopes = [s for s in grant["scope"].split() if s not in FRAMEWORK]
    id_claims = dict(common, aud=grant["client_id"], emails=[user["email"]])
    if grant.get("nonce"):
        id_claims["nonce"] = grant["nonce"]
    access = dict(common, aud=grant["client_id"], email=user["email"], extension_LicenseCode=user["licenseCode"],
                  scp=" ".join(s.rsplit("/", 1)[-1] for s in scopes))
    refresh = secrets.token_urlsafe(32)
    REFRESH[refresh] = dict(grant)
    info = {"uid": "%s-%s" % (user["oid"], policy.lower()), "utid": DATA["tenantId"]}
    return {"access_token": jwt(access), "id_token": jwt(id_claims), "token_type": "Bearer", "not_before": now,
            "expires_in": 3600, "ext_expires_in": 3600, "expires_on": now + 3600, "scope": " ".join(scopes),
            "refresh_token": refresh, "refresh_token_expires_in": 86400, "client_info": b64url(json.dumps(info).encode())}


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *args):
        sys.stdout.write("%s\n" % (fmt % args))
        sys.stdout.flush()

    def send(self, status, body, kind="application/json", headers=()):
        data = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", kind + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def route(self):
        m = re.match(r"^/tfp/([^/]+)/([^/]+)/(?:v2\.0/)?(.*)$", urlparse(self.path).path)
        if not m or m.group(1).lower() != DATA["tenantId"].lower():
            return None, None
        return m.group(2), m.group(3)

    def do_GET(self):
        policy, rest = self.route()
        query = {k: v[0] for k, v in parse_qs(urlparse(self.path).query).items()}
        if rest == ".well-known/openid-configuration":
            base = "https://%s:%d/tfp/%s/%s/" % (DATA["host"], DATA["port"], DATA["tenantId"], policy)
            self.send(200, json.dumps({"issuer": "https://%s:%d/%s/v2.0/" % (DATA["host"], DATA["port"], DATA["tenantId"]),
                                       "authorization_endpoint": base + "oauth2/v2.0/authorize",
                                       "token_endpoint": base + "oauth2/v2.0/token", "response_types_supported": ["code"]}))
        elif rest == "oauth2/v2.0/authorize":
            self.form(policy, query, "")
        else:
            self.send(404, json.dumps({"error": "not_found"}))

    def form(self, policy, query, error):
        fields = "".join('<input type="hidden" name="%s" value="%s">' % (html.escape(k), html.escape(v)) for k, v in query.items())
        page = ('<html><body><h1>Iniciar sesión</h1><p class="error">%s</p><form method="post" action="%s">%s'
                '<input name="username"><input name="password" type="password"><button type="submit">Entrar</button>'
                '</form></body></html>') % (html.escape(error), html.escape("/tfp/%s/%s/oauth2/v2.0/authorize" % (DATA["tenantId"], policy)), fields)
        self.send(200, page, "text/html")

    def do_POST(self):
        policy, rest = self.route()
        length = int(self.headers.get("Content-Length") or 0)
        form = {k: v[0] for k, v in parse_qs(self.rfile.read(length).decode("utf-8")).items()}
        if rest == "oauth2/v2.0/authorize":
            self.authorize(policy, form)
        elif rest == "oauth2/v2.0/token":
            self.token(policy, form)
        else:
            self.send(404, json.dumps({"error": "not_found"}))

    def authorize(self, policy, form):
        user = DATA["user"]
        if form.get("client_id") != DATA["clientId"] or form.get("response_type") != "code" or not form.get("redirect_uri"):
            return self.send(400, json.dumps({"error": "invalid_request"}))
        if form.pop("username", "").lower() != user["email"].lower() or form.pop("password", "") != user["password"]:
            form.pop("username", None)
            form.pop("password", None)
            return self.form(policy, form, "Correo o contraseña incorrectos")
        code = secrets.token_urlsafe(32)
        CODES[code] = {"client_id": form["client_id"], "redirect_uri": form["redirect_uri"], "scope": form.get("scope", ""),
                       "policy": policy, "nonce": form.get("nonce"), "challenge": form.get("code_challenge")}
        target = form["redirect_uri"] + ("&" if "?" in form["redirect_uri"] else "?") + urlencode({"code": code, "state": form.get("state", "")})
        self.send(302, "", "text/html", [("Location", target)])

    def token(self, policy, form):
        def fail(error, description):
            self.send(400, json.dumps({"error": error, "error_description": description}))
        if form.get("client_id") != DATA["clientId"]:
            return fail("invalid_client", "Unknown client")
        if form.get("grant_type") == "authorization_code":
            grant = CODES.pop(form.get("code", ""), None)
            if not grant or grant["redirect_uri"] != form.get("redirect_uri") or grant["policy"].lower() != policy.lower():
                return fail("invalid_grant", "The authorization code is not valid")
            verifier = form.get("code_verifier", "")
            if grant["challenge"] and b64url(hashlib.sha256(verifier.encode("ascii")).digest()) != grant["challenge"]:
                return fail("invalid_grant", "The code verifier does not match the code challenge")
        elif form.get("grant_type") == "refresh_token":
            grant = REFRESH.pop(form.get("refresh_token", ""), None)
            if not grant:
                return fail("invalid_grant", "The refresh token is not valid")
            if form.get("scope"):
                grant = dict(grant, scope=form["scope"])
        else:
            return fail("unsupported_grant_type", form.get("grant_type", ""))
        self.send(200, json.dumps(tokens(grant)))


def main():
    with open(sys.argv[2] if len(sys.argv) > 2 else os.path.join(HERE, "signin_data.json"), encoding="utf-8") as f:
        DATA.update(json.load(f))
    server = ThreadingHTTPServer((DATA["host"], DATA["port"]), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(sys.argv[1])
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("sign-in stand-in on https://%s:%d" % (DATA["host"], DATA["port"]), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
