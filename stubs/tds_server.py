#!/usr/bin/env python3
"""Stand-in for the accounting system's SQL Server (it can't run here). It answers the instance
query on UDP 1434 (SSRP) and speaks TDS 7.4 on a TCP port of 127.0.0.1: pre-login without
encryption, login checked against the user and password of tds_server.json, and SQL batches. Each
batch runs, through Python's sqlite3, on the company database of the catalog named at login:
BASE/<catalog>/empresa.db, the same file the SDK stand-in writes. The T-SQL the program sends is
turned into SQLite's dialect: TOP n, [dbo]. prefixes, WITH (NOLOCK), SET TRANSACTION ISOLATION LEVEL.

Usage: tds_server.py [data file]   (defaults to tds_server.json beside this file)"""
import json, os, re, socketserver, sqlite3, struct, sys, threading

HERE = os.path.dirname(os.path.abspath(__file__))
CONFIG = {}
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])


def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(text)]) + data


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def token_error(number, message, severity=16, state=1):
    body = struct.pack("<iBB", number, state, severity) + us_varchar(message) + b_varchar("COMERCIAL") + b_varchar("") + struct.pack("<i", 1)
    return b"\xAA" + struct.pack("<H", len(body)) + body


def token_done(status=0, curcmd=0, count=0):
    return b"\xFD" + struct.pack("<HHQ", status, curcmd, count)


def env_change(kind, new, old=b"\x00"):
    body = bytes([kind]) + new + old
    return b"\xE3" + struct.pack("<H", len(body)) + body


def to_sqlite(sql):
    """One T-SQL statement in SQLite's dialect."""
    sql = re.sub(r"\bWITH\s*\(\s*NOLOCK\s*\)", "", sql, flags=re.I)
    sql = re.sub(r"\[dbo\]\.|\bdbo\.", "", sql, flags=re.I)
    sql = re.sub(r"\[([^\]]+)\]", r'"\1"', sql)
    top = re.match(r"\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s+(.*)$", sql, flags=re.I | re.S)
    if top:
        sql = "SELECT " + top.group(2).rstrip().rstrip(";") + " LIMIT " + top.group(1)
    return sql


def statements(batch):
    """The batch's statements, less SET statements, which SQLite has no use for."""
    parts = re.split(r";(?=(?:[^']*'[^']*')*[^']*$)", batch)
    return [p for p in (s.strip() for s in parts) if p and not re.match(r"SET\s+", p, flags=re.I)]


def column_type(values):
    sample = next((v for v in values if v is not None), "")
    if isinstance(sample, bool) or isinstance(sample, int):
        wide = any(v is not None and not -2**31 <= v < 2**31 for v in values)
        return ("int", 8 if wide else 4)
    if isinstance(sample, float):
        return ("float", 8)
    return ("nvarchar", 8000)


def result_set(names, rows):
    types = [column_type([r[i] for r in rows]) for i in range(len(names))]
    out = bytearray(b"\x81" + struct.pack("<H", len(names)))
    for name, (kind, size) in zip(names, types):
        out += struct.pack("<IH", 0, 0x0001)
        if kind == "int":
            out += bytes([0x26, size])
        elif kind == "float":
            out += bytes([0x6D, 8])
        else:
            out += b"\xE7" + struct.pack("<H", size) + COLLATION
        out += b_varchar(name)
    for row in rows:
        out += b"\xD1"
        for value, (kind, size) in zip(row, types):
            if kind == "int":
                out += b"\x00" if value is None else bytes([size]) + int(value).to_bytes(size, "little", signed=True)
            elif kind == "float":
                out += b"\x00" if value is None else b"\x08" + struct.pack("<d", float(value))
            elif value is None:
                out += b"\xFF\xFF"
            else:
                data = str(value).encode("utf-16-le")[:8000]
                out += struct.pack("<H", len(data)) + data
    return bytes(out)


class Session(socketserver.BaseRequestHandler):
    def read_message(self):
        kind, data = None, bytearray()
        while True:
            header = self.read_exact(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
            data += self.read_exact(length - 8) or b""
            if status & 0x01:
                return kind, bytes(data)

    def read_exact(self, n):
        buf = b""
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def send(self, kind, payload):
        size, packet = 4096 - 8, 1
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for i, chunk in enumerate(chunks):
            status = 0x01 if i == len(chunks) - 1 else 0x00
            self.request.sendall(struct.pack(">BBHHBB", kind, status, len(chunk) + 8, 0, packet % 256, 0) + chunk)
            packet += 1

    def handle(self):
        self.path = None
        try:
            while True:
                kind, data = self.read_message()
                if kind is None:
                    return
                if kind == 0x12:
                    self.send(0x04, self.prelogin())
                elif kind == 0x10:
                    if not self.login(data):
                        return
                elif kind == 0x01:
                    self.send(0x04, self.batch(data))
                elif kind == 0x06:
                    self.send(0x04, token_done(0x20))
                else:
                    self.send(0x04, token_error(8009, "Request type not supported by this server") + token_done(0x02))
        except ConnectionError:
            pass

    def prelogin(self):
        options = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
        offset, head, body = 5 * len(options) + 1, b"", b""
        for token, value in options:
            head += struct.pack(">BHH", token, offset + len(body), len(value))
            body += value
        return head + b"\xFF" + body

    def login(self, data):
        def field(index):
            offset, length = struct.unpack_from("<HH", data, 36 + 4 * index)
            return data[offset:offset + 2 * length]
        user = field(1).decode("utf-16-le")
        password = bytes((((b ^ 0xA5) << 4) & 0xF0) | ((b ^ 0xA5) >> 4) for b in field(2)).decode("utf-16-le")
        catalog = field(8).decode("utf-16-le")
        if user != CONFIG["user"] or password != CONFIG["password"]:
            self.send(0x04, token_error(18456, "Login failed for user '%s'." % user, 14) + token_done(0x02))
            return False
        path = os.path.join(CONFIG["base"], catalog, "empresa.db")
        if not catalog or not os.path.isfile(path):
            self.send(0x04, token_error(4060, 'Cannot open database "%s" requested by the login. The login failed.' % catalog, 11) + token_done(0x02))
            return False
        self.path = path
        ack = b"\x01" + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar("Microsoft SQL Server") + bytes([15, 0, 0x07, 0xD0])
        self.send(0x04, env_change(1, b_varchar(catalog), b_varchar("master")) + env_change(7, bytes([5]) + COLLATION)
                  + env_change(4, b_varchar("4096"), b_varchar("4096")) + b"\xAD" + struct.pack("<H", len(ack)) + ack + token_done())
        return True

    def batch(self, data):
        headers = struct.unpack_from("<I", data, 0)[0] if len(data) >= 4 else 0
        text = data[headers if 4 <= headers <= len(data) else 0:].decode("utf-16-le", "replace")
        todo = statements(text)
        out = bytearray()
        db = sqlite3.connect(self.path, timeout=15, isolation_level=None)
        try:
            return self.run(db, todo, out)
        finally:
            db.close()

    def run(self, db, todo, out):
        for i, sql in enumerate(todo):
            more = 0x01 if i < len(todo) - 1 else 0
            try:
                cur = db.execute(to_sqlite(sql))
                if cur.description:
                    rows = cur.fetchall()
                    out += result_set([d[0] for d in cur.description], rows) + token_done(0x10 | more, 0xC1, len(rows))
                else:
                    out += token_done(0x10 | more, 0, max(cur.rowcount, 0))
            except sqlite3.Error as e:
                return bytes(out) + token_error(102, "%s (%s)" % (e, sql)) + token_done(0x02)
        return bytes(out) or token_done()


class Browser(socketserver.BaseRequestHandler):
    """SSRP: the TCP port of the instance a client names."""
    def handle(self):
        data, sock = self.request
        name = data[1:].split(b"\x00")[0].decode("ascii", "replace")
        if data[:1] in (b"\x03", b"\x04") and name.upper() in ("", CONFIG["instance"].upper()):
            text = "ServerName;COMERCIAL;InstanceName;%s;IsClustered;No;Version;15.0.2000.5;tcp;%d;;" % (CONFIG["instance"], CONFIG["port"])
            sock.sendto(b"\x05" + struct.pack("<H", len(text)) + text.encode("ascii"), self.client_address)


class TCPServer(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    with open(sys.argv[1] if len(sys.argv) > 1 else os.path.join(HERE, "tds_server.json"), encoding="utf-8") as f:
        CONFIG.update(json.load(f))
    host = CONFIG.get("host", "127.0.0.1")
    tcp = TCPServer((host, CONFIG["port"]), Session)
    udp = socketserver.ThreadingUDPServer((host, CONFIG.get("browser_port", 1434)), Browser)
    threading.Thread(target=udp.serve_forever, daemon=True).start()
    print("SQL Server stand-in on %s:%d, instance %s" % (host, CONFIG["port"], CONFIG["instance"]), flush=True)
    tcp.serve_forever()


if __name__ == "__main__":
    main()
