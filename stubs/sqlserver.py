"""Stand-in for SQL Server: speaks just enough TDS 7.4 on 127.0.0.1 for System.Data.SqlClient and
hands each statement to SQLite. Usage: python3 stubs/sqlserver.py DBFILE [PORT]"""
import re, socketserver, sqlite3, struct, sys

def bvar(s): return bytes([len(s)]) + s.encode('utf-16le')
def done(status, count=0): return struct.pack('<BHHQ', 0xFD, status, 0, count)
def plp(b): return b'\xff' * 8 if b is None else struct.pack('<Q', len(b)) + (struct.pack('<I', len(b)) + b if b else b'') + b'\0' * 4

class Request:
    def __init__(self, data): self.data, self.pos = data, 0
    def take(self, n, fmt=None):
        b = self.data[self.pos:self.pos + n]; self.pos += n
        return struct.unpack('<' + fmt, b)[0] if fmt else b
    def value(self):
        t = self.take(1)[0]
        if t == 0xE7: self.take(2 + 5); n = self.take(2, 'H'); return None if n == 0xFFFF else self.take(n).decode('utf-16le')  # nvarchar
        if t == 0x22: self.take(4); return self.take(self.take(4, 'I'))  # image
        raise ValueError('parameter type 0x%02X' % t)

class Client(socketserver.BaseRequestHandler):
    def handle(self):
        self.db = sqlite3.connect(sys.argv[1], isolation_level=None)
        self.db.create_function('SCOPE_IDENTITY', 0, lambda: self.identity)
        while (request := self.receive()) is not None:
            kind, data = request
            if kind == 0x12: self.send(b'\x01\x00\x06\x00\x01\xff\x02')  # encryption not supported
            elif kind == 0x10:
                ack = b'\x01' + struct.pack('>I', 0x74000004) + bvar('sqlserver.py') + b'\x01\0\0\0'
                self.send(b'\xad' + struct.pack('<H', len(ack)) + ack + b'\xe3\x08\x00\x07\x05\x09\x04\xd0\x00\x34\x00' + done(0))
            elif kind in (0x01, 0x03):
                r = Request(data); r.take(r.take(4, 'I') - 4)
                if kind == 0x01: self.send(self.run(r.data[r.pos:].decode('utf-16le'), {}))
                else:
                    r.take(6); values = []
                    while r.pos < len(r.data):
                        name = r.take(r.take(1)[0] * 2).decode('utf-16le'); r.take(1)
                        values.append((name.lstrip('@'), r.value()))
                    self.send(self.run(values[0][1], dict(values[2:])))

    def receive(self):
        data, status = b'', 0
        while not status & 1:
            head = self.read(8)
            if head is None: return None
            status, size = head[1], struct.unpack('>H', head[2:4])[0]
            data += self.read(size - 8)
        return head[0], data

    def read(self, n):
        b = b''
        while len(b) < n:
            chunk = self.request.recv(n - len(b))
            if not chunk: return None
            b += chunk
        return b

    def send(self, reply):
        for i in range(0, len(reply), 4088):
            part = reply[i:i + 4088]
            self.request.sendall(struct.pack('>BBHHBB', 4, i + 4088 >= len(reply), len(part) + 8, 0, 1, 0) + part)

    def run(self, sql, params):
        self.identity, out = None, b''
        try:
            for s in re.findall(r"(?:'[^']*'|[^;'])+", sql):
                if not s.strip(): continue
                s = re.sub(r'\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)', 'INTEGER', s, flags=re.I)
                cur = self.db.execute(s, params)
                if s.split()[0].upper() == 'INSERT' and cur.rowcount > 0: self.identity = cur.lastrowid
                if cur.description:
                    rows = cur.fetchall()
                    out += self.results(cur.description, rows); count = len(rows)
                else: count = max(cur.rowcount, 0)
                out += done(0x11, count)
            return out + done(0)
        except sqlite3.Error as e:
            msg = struct.pack('<iBBH', 50000, 1, 16, len(str(e))) + str(e).encode('utf-16le') + bvar('') + bvar('') + struct.pack('<i', 1)
            return out + b'\xaa' + struct.pack('<H', len(msg)) + msg + done(2)

    def results(self, description, rows):
        out = b'\x81' + struct.pack('<H', len(description)); kinds = []
        for i, column in enumerate(description):
            seen = {type(row[i]) for row in rows} - {type(None)}
            kind = int if seen == {int} else bytes if seen == {bytes} else str
            kinds.append(kind)
            out += struct.pack('<IH', 0, 1) + {int: b'\x26\x08', bytes: b'\xa5\xff\xff',
                                               str: b'\xe7\xff\xff\x09\x04\xd0\x00\x34'}[kind] + bvar(column[0])
        for row in rows:
            out += b'\xd1'
            for kind, v in zip(kinds, row):
                if kind is int: out += b'\0' if v is None else b'\x08' + struct.pack('<q', v)
                else: out += plp(None if v is None else v if kind is bytes else str(v).encode('utf-16le'))
        return out

socketserver.ThreadingTCPServer.allow_reuse_address = socketserver.ThreadingTCPServer.daemon_threads = True
socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[2]) if len(sys.argv) > 2 else 1433), Client).serve_forever()
