#!/usr/bin/env python3
"""Stand-in for SQL Server: a small TDS 7.4 server that hands every statement to SQLite.

It speaks only the part of TDS that brivatro.MYSQL's calls use: PRELOGIN (no encryption), LOGIN7
with SQL authentication, SQL batches and RPC sp_executesql with NVARCHAR and int
parameters. The T-SQL schema prefix [dbo]. is dropped; everything else goes to SQLite as it is.

    python3 stubs/sqlserver.py PORT DATABASE_FILE
"""
import re
import socketserver
import sqlite3
import struct
import sys

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
DONE_MORE, DONE_ERROR, DONE_COUNT = 0x01, 0x02, 0x10
SELECT = 0xC1


def us_varchar(text):
    data = text.encode("utf-16-le")
    return struct.pack("<H", len(data) // 2) + data


def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(data) // 2]) + data


def done(token, status, count=0, command=0):
    return struct.pack("<BHHQ", token, status, command, count)


def env_change(kind, new, old):
    body = bytes([kind]) + new + old
    return struct.pack("<BH", 0xE3, len(body)) + body


def error(message):
    body = struct.pack("<iBB", 50000, 1, 16) + us_varchar(message) + b_varchar("brivatro") + b_varchar("") + struct.pack("<i", 1)
    return struct.pack("<BH", 0xAA, len(body)) + body


def column_type(values):
    """The nullable TDS type that holds every value of a column: bigint, float or nvarchar."""
    kinds = {type(v) for v in values if v is not None}
    if kinds and kinds <= {int}:
        return "int"
    if kinds and kinds <= {int, float}:
        return "float"
    return "text"


def result_set(names, rows):
    types = [column_type([row[i] for row in rows]) for i in range(len(names))]
    out = struct.pack("<BH", 0x81, len(names))
    for name, kind in zip(names, types):
        out += struct.pack("<IH", 0, 0x0001)
        if kind == "int":
            out += bytes([0x26, 8])
        elif kind == "float":
            out += bytes([0x6D, 8])
        else:
            out += bytes([0xE7]) + struct.pack("<H", 8000) + COLLATION
        out += b_varchar(name[:128])
    for row in rows:
        out += b"\xd1"
        for value, kind in zip(row, types):
            if value is None:
                out += b"\xff\xff" if kind == "text" else b"\x00"
            elif kind == "int":
                out += b"\x08" + struct.pack("<q", value)
            elif kind == "float":
                out += b"\x08" + struct.pack("<d", float(value))
            else:
                data = str(value).encode("utf-16-le")[:8000]
                out += struct.pack("<H", len(data)) + data
    return out


def statements(sql):
    """Splits a batch into SQLite statements, dropping the [dbo]. schema prefix."""
    sql = re.sub(r"(\[dbo\]|\bdbo)\s*\.\s*", "", sql, flags=re.IGNORECASE)
    part = ""
    for char in sql:
        part += char
        if char == ";" and sqlite3.complete_statement(part):
            yield part
            part = ""
    if part.strip():
        yield part


class Reader:
    def __init__(self, data):
        self.data, self.at = data, 0

    def take(self, count):
        chunk = self.data[self.at:self.at + count]
        self.at += count
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def skip_all_headers(self):
        self.take(self.unpack("<I") - 4)

    def text(self, chars):
        return self.take(chars * 2).decode("utf-16-le")

    def parameter(self):
        """One RPC parameter, INTN or NVARCHAR: its name and its value."""
        name = self.text(self.unpack("<B"))
        self.unpack("<B")  # status flags
        kind = self.unpack("<B")
        if kind == 0x26:
            self.unpack("<B")
            size = self.unpack("<B")
            return name, int.from_bytes(self.take(size), "little", signed=True) if size else None
        if kind == 0xE7:
            self.take(7)  # maximum length, collation
            size = self.unpack("<H")
            return name, None if size == 0xFFFF else self.text(size // 2)
        raise ValueError("parameter type 0x%02X is not supported by this stand-in" % kind)


class Session(socketserver.BaseRequestHandler):
    packet_size = 4096

    def receive(self):
        """One whole client message: its type and its payload."""
        kind, payload = None, b""
        while True:
            header = self.exactly(8)
            if not header:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            payload += self.exactly(length - 8)
            if status & 0x01:
                return kind, payload

    def exactly(self, count):
        data = b""
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                return b""
            data += chunk
        return data

    def send(self, payload, kind=0x04):
        room = self.packet_size - 8
        chunks = [payload[i:i + room] for i in range(0, len(payload), room)] or [b""]
        for number, chunk in enumerate(chunks, 1):
            last = number == len(chunks)
            self.request.sendall(struct.pack(">BBHHBB", kind, 1 if last else 0, len(chunk) + 8, 0, number % 256, 0) + chunk)

    def handle(self):
        self.db = sqlite3.connect(self.server.database, isolation_level=None)
        try:
            while True:
                kind, payload = self.receive()
                if kind is None:
                    return
                if kind == 0x12:
                    self.send(self.prelogin())
                elif kind == 0x10:
                    self.send(self.login(payload))
                elif kind == 0x01:
                    reader = Reader(payload)
                    reader.skip_all_headers()
                    self.send(self.run(reader.text((len(payload) - reader.at) // 2), {}, 0xFD))
                elif kind == 0x03:
                    self.send(self.rpc(payload))
                else:
                    self.send(error("message type 0x%02X is not supported by this stand-in" % kind) + done(0xFD, DONE_ERROR))
        finally:
            self.db.close()

    def prelogin(self):
        options = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
        offset = len(options) * 5 + 1
        table, data = b"", b""
        for option, value in options:
            table += struct.pack(">BHH", option, offset + len(data), len(value))
            data += value
        return table + b"\xff" + data

    def login(self, payload):
        self.packet_size = struct.unpack_from("<I", payload, 8)[0] or 4096
        at, chars = struct.unpack_from("<HH", payload, 68)
        database = payload[at:at + chars * 2].decode("utf-16-le") or "master"
        ack = struct.pack("<B", 1) + bytes([0x74, 0, 0, 4]) + b_varchar("brivatro stand-in") + bytes([15, 0, 0, 1])
        return (env_change(1, b_varchar(database), b_varchar("master"))
                + env_change(7, bytes([5]) + COLLATION, b"\x00")
                + env_change(4, b_varchar(str(self.packet_size)), b_varchar(str(self.packet_size)))
                + struct.pack("<BH", 0xAD, len(ack)) + ack
                + done(0xFD, 0))

    def rpc(self, payload):
        reader = Reader(payload)
        reader.skip_all_headers()
        name_length = reader.unpack("<H")
        if name_length == 0xFFFF:
            procedure = reader.unpack("<H")
        else:
            procedure = reader.text(name_length).lower()
        reader.unpack("<H")  # option flags
        if procedure not in (10, "sp_executesql"):
            return error("only sp_executesql is supported by this stand-in") + done(0xFE, DONE_ERROR)
        try:
            values = []
            while reader.at < len(payload):
                values.append(reader.parameter())
        except (ValueError, struct.error) as failure:
            return error(str(failure)) + done(0xFE, DONE_ERROR)
        parameters = {name.lstrip("@"): value for name, value in values[2:]}
        return self.run(values[0][1], parameters, 0xFF) + done(0xFE, 0)

    def run(self, sql, parameters, token):
        """Runs each statement of a batch; token is DONE (batch) or DONEINPROC (RPC, more follows)."""
        results = []
        try:
            for statement in statements(sql):
                cursor = self.db.execute(statement, parameters)
                if cursor.description is not None:
                    rows = cursor.fetchall()
                    results.append((result_set([c[0] for c in cursor.description], rows), DONE_COUNT, len(rows), SELECT))
                elif cursor.rowcount >= 0:
                    results.append((b"", DONE_COUNT, cursor.rowcount, 0))
                else:
                    results.append((b"", 0, 0, 0))
        except (sqlite3.Error, ValueError, OverflowError) as failure:
            results.append((error(str(failure)), DONE_ERROR, 0, 0))
        results = results or [(b"", 0, 0, 0)]
        out = b""
        for number, (body, status, count, command) in enumerate(results, 1):
            more = DONE_MORE if number < len(results) or token == 0xFF else 0
            out += body + done(token, status | more, count, command)
        return out


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    server = Server(("127.0.0.1", int(sys.argv[1])), Session)
    server.database = sys.argv[2]
    server.serve_forever()
