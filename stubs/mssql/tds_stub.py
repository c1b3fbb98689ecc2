#!/usr/bin/env python3
"""A stand-in for SQL Server, used here because SQL Server cannot run on this host.

Speaks just enough TDS 7.4 for Mono's System.Data.SqlClient (as used by MSSQLDataSink): answers
PRELOGIN without encryption, accepts any LOGIN7, answers every SQL batch and RPC call (e.g.
sp_executesql) with a DONE token counting one row and a cancel (attention) with DONE_ATTN.
It executes no SQL and returns no result sets; it appends one JSON line per login, batch and
RPC call to the --record file.
Usage: tds_stub.py [--port 14330] --record FILE
"""
import argparse, datetime, decimal, json, signal, socketserver, struct, sys, threading

PRELOGIN, LOGIN7, BATCH, RPC, ATTENTION, REPLY = 0x12, 0x10, 0x01, 0x03, 0x06, 0x04
COLLATION = bytes.fromhex("0904d00034")  # SQL_Latin1_General_CP1_CI_AS; the client needs one for strings
lock = threading.Lock()


def bvarchar(s):
    return bytes([len(s)]) + s.encode("utf-16-le")


def envchange(kind, new, old=b""):
    body = bytes([kind]) + new + old
    return b"\xe3" + struct.pack("<H", len(body)) + body


def done(status=0, count=0, token=0xFD):
    return struct.pack("<BHHQ", token, status, 0, count)


class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        self.pos += n
        return self.data[self.pos - n:self.pos]

    def u(self, fmt):
        return struct.unpack("<" + fmt, self.take(struct.calcsize(fmt)))[0]

    def text(self, nbytes):
        return self.take(nbytes).decode("utf-16-le")


def read_value(r):
    """Reads one RPC parameter's TYPE_INFO and value; returns a JSON-friendly value."""
    t = r.u("B")
    if t in (0xE7, 0xEF):  # NVARCHAR, NCHAR
        maxlen = r.u("H")
        r.take(5)  # collation
        if maxlen != 0xFFFF:
            n = r.u("H")
            return None if n == 0xFFFF else r.text(n)
        if r.u("Q") == 0xFFFFFFFFFFFFFFFF:  # PLP (nvarchar(max)): chunks until a zero length
            return None
        chunks = []
        while True:
            n = r.u("I")
            if n == 0:
                return b"".join(chunks).decode("utf-16-le")
            chunks.append(r.take(n))
    if t == 0x63:  # NTEXT (the client sends statements over 4000 characters as ntext)
        r.take(4 + 5)  # max length, collation
        n = r.u("I")
        return None if n == 0xFFFFFFFF else r.text(n)
    if t in (0x6A, 0x6C):  # DECIMALN, NUMERICN
        _, _, scale = r.take(3)
        n = r.u("B")
        if n == 0:
            return None
        sign, mag = r.u("B"), int.from_bytes(r.take(n - 1), "little")
        return str(decimal.Decimal(mag if sign else -mag).scaleb(-scale))
    if t not in (0x26, 0x68, 0x6D, 0x6F):  # INTN, BITN, FLTN, DATETIMN
        raise ValueError(f"unsupported parameter type 0x{t:02x}")
    r.take(1)  # max length
    n = r.u("B")
    if n == 0:
        return None
    v = r.take(n)
    if t == 0x26:
        return int.from_bytes(v, "little", signed=True)
    if t == 0x68:
        return bool(v[0])
    if t == 0x6D:
        return struct.unpack("<f" if n == 4 else "<d", v)[0]
    days, ticks = struct.unpack("<iI", v)  # ticks of 1/300 s, shown to the millisecond as the server does
    return (datetime.datetime(1900, 1, 1) + datetime.timedelta(days, milliseconds=round(ticks * 10 / 3))).isoformat()


def login_field(data, at):
    """A LOGIN7 string: its offset and length in characters are stored at `at`."""
    off, n = struct.unpack_from("<HH", data, at)
    return data[off:off + n * 2].decode("utf-16-le")


def parse_rpc(data):
    r = Reader(data, struct.unpack_from("<I", data)[0])  # skip ALL_HEADERS
    n = r.u("H")
    proc = {10: "sp_executesql"}.get(r.u("H"), "proc id") if n == 0xFFFF else r.text(n * 2)  # well-known id
    r.take(2)  # option flags
    args, params = [], {}
    while r.pos < len(data) and data[r.pos] not in (0x80, 0xFF):  # one call; batch separators end it
        name = r.text(r.u("B") * 2)
        r.take(1)  # status flags
        value = read_value(r)
        if name:
            params[name] = value
        else:
            args.append(value)
    return {"type": "rpc", "proc": proc, "args": args, "params": params}


class Handler(socketserver.BaseRequestHandler):
    def recv(self, n):
        buf = b""
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                raise EOFError
            buf += chunk
        return buf

    def message(self):
        """Reads packets up to the one marked end-of-message; returns (type, payload)."""
        payload = b""
        while True:
            kind, status, length = struct.unpack(">BBH", self.recv(8)[:4])
            payload += self.recv(length - 8)
            if status & 1:
                return kind, payload

    def send(self, payload):
        self.request.sendall(struct.pack(">BBHHBB", REPLY, 1, len(payload) + 8, 0, 1, 0) + payload)

    def record(self, entry):
        with lock, open(self.server.record, "a", encoding="utf-8") as f:
            f.write(json.dumps(entry) + "\n")

    def handle(self):
        try:
            while True:
                kind, data = self.message()
                if kind == PRELOGIN:  # options VERSION, ENCRYPTION=NOT_SUP, INSTOPT, MARS; then the data
                    self.send(bytes.fromhex("0000150006" "01001b0001" "02001c0001" "04001d0001" "ff")
                              + bytes([16, 0, 0, 0, 0, 0, 2, 0, 0]))
                elif kind == LOGIN7:
                    user, db = login_field(data, 40), login_field(data, 68) or "master"
                    self.record({"type": "login", "user": user, "database": db})
                    ack = b"\x01\x74\x00\x00\x04" + bvarchar("tds_stub") + bytes([16, 0, 0, 0])
                    self.send(envchange(1, bvarchar(db), bvarchar("master"))
                              + envchange(7, bytes([5]) + COLLATION, b"\x00")
                              + b"\xad" + struct.pack("<H", len(ack)) + ack + done())
                elif kind == BATCH:
                    self.record({"type": "batch", "sql": data[struct.unpack_from("<I", data)[0]:].decode("utf-16-le")})
                    self.send(done(0x10, 1))  # DONE_COUNT, one row
                elif kind == RPC:
                    self.record(parse_rpc(data))
                    self.send(done(0x10, 1, 0xFE))  # DONEPROC, DONE_COUNT, one row
                elif kind == ATTENTION:
                    self.send(done(0x20))  # DONE_ATTN acknowledges the cancel
                else:
                    raise ValueError(f"unsupported packet type 0x{kind:02x}")
        except (EOFError, ConnectionError):
            pass


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = daemon_threads = True


def main():
    ap = argparse.ArgumentParser(description="SQL Server stand-in that records the TDS requests it gets")
    ap.add_argument("--port", type=int, default=14330)
    ap.add_argument("--record", required=True, help="file to append one JSON line per request to")
    args = ap.parse_args()
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    with Server(("127.0.0.1", args.port), Handler) as server:
        server.record = args.record
        server.serve_forever()


if __name__ == "__main__":
    main()
