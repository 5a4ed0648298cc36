"""Stand-in for SQL Server: answers the procedures of src/Framework/Persistence.sql over TDS.
Run: python3 stubs/sqlserver.py PORT"""
import io, socketserver, struct, sys, time, uuid

PRELOGIN = bytes.fromhex("00000B0006 0100110001 FF 100000000000 02")
LOGIN = bytes.fromhex("E308000705 0904D00034 00 AD0A00 01 74000004 00 00000000 FD 0000 0000 0000000000000000")
COLUMN = bytes.fromhex("81 0100 00000000 0000 E7FFFF 0904D00034 00")
sessions, items = {}, {}  # id -> expiry time; (id, item) -> value


def live(sessionid):
	sid = str(uuid.UUID(sessionid))
	return sid if sessions.get(sid, 0) > time.time() else None


def p_NewSession(ipaddress):
	sid = str(uuid.uuid4())
	sessions[sid] = time.time() + 20 * 60
	return [sid]


def p_StorePersistentData(sessionid, sessionitem, sessionitemvalue=None):
	sid = live(sessionid)
	if sid:
		items[sid, sessionitem] = sessionitemvalue
	return ["1" if sid else "0"]


def p_GetPersistentObjectData(sessionid, sessionitem):
	key = (live(sessionid), sessionitem)
	return [items[key]] if key in items else []


def rpc(body):
	data, args = io.BytesIO(body), {}
	take = lambda form: struct.unpack("<" + form, data.read(struct.calcsize(form)))[0]
	text = lambda count: data.read(2 * count).decode("utf-16le")
	data.seek(take("I"))
	procedure = globals()[text(take("H"))]
	take("H")
	while data.tell() < len(body):
		name = text(take("B"))[1:]
		if take("2xH5x") < 0xFFFF:
			size = take("H")
			value = None if size == 0xFFFF else data.read(size)
		else:
			value = None if take("q") == -1 else b""
			while value is not None and (size := take("I")):
				value += data.read(size)
		if value is not None:
			args[name] = value.decode("utf-16le")
	try:
		rows = procedure(**args)
	except ValueError:
		message = "Conversion failed when converting from a character string to uniqueidentifier."
		token = struct.pack("<iBBH", 8169, 1, 16, len(message)) + message.encode("utf-16le") + bytes(6)
		return b"\xaa" + struct.pack("<H", len(token)) + token + struct.pack("<BHHQ", 0xFD, 2, 0, 0)
	answer = COLUMN
	for value in rows:
		data = (value or "").encode("utf-16le")
		answer += b"\xd1" + (b"\xff" * 8 if value is None else struct.pack("<QI", len(data), len(data)) + data + bytes(4 if data else 0))
	return answer + struct.pack("<BHHQ", 0xFD, 0x10, 0, len(rows))


class Handler(socketserver.StreamRequestHandler):
	def handle(self):
		body = b""
		while len(head := self.rfile.read(8)) == 8:
			body += self.rfile.read(struct.unpack(">H", head[2:4])[0] - 8)
			if head[1] & 1:
				reply, body = {0x12: PRELOGIN, 0x10: LOGIN}.get(head[0]) or rpc(body), b""
				for start in range(0, len(reply), 4088):
					chunk = reply[start:start + 4088]
					self.wfile.write(struct.pack(">BBHHBB", 4, start + 4088 >= len(reply), len(chunk) + 8, 0, 1, 0) + chunk)


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
