#!/usr/bin/env python3
"""Stand-in for the phone app (a device): what the computer program reaches of it.

- websocket server on port 1936: answers the computer's MyAge with its own age and version, logs
  every text message, then streams H.264 access units of a test pattern made by Debian's ffmpeg,
  30 a second, each followed by the trailer the program reads: send time and frame time (8 bytes
  each), key flag (1 byte), the trailer's length 17 (4 bytes), then 00 00 00 01, big-endian.
- UDP port 1935: answers WELVIZA_DEVICE_SCAN__PING with WELVIZA_DEVICE_SCAN__PONG and its PongMsg.
- SIGUSR1 drops the current connection, to show the reconnect.
Settings (environment): PHONE_AGE (1), PHONE_VERSION (2), PHONE_SIZE (1280x720), PHONE_NAME,
PHONE_MODEL, PHONE_TYPE (Android or iOS), PHONE_ID, PHONE_LOG (a file; else standard output),
PHONE_BIND (the address of the websocket server, 0.0.0.0).
"""
import base64, hashlib, json, os, signal, socket, struct, subprocess, sys, threading, time

AGE = int(os.environ.get('PHONE_AGE', '1'))
VERSION = int(os.environ.get('PHONE_VERSION', '2'))
SIZE = os.environ.get('PHONE_SIZE', '1280x720')
PONG = {
    'id': os.environ.get('PHONE_ID', 'phone-standin-1'),
    'deviceType': os.environ.get('PHONE_TYPE', 'Android'),
    'displayName': os.environ.get('PHONE_NAME', 'Test Phone'),
    'brand': 'StandIn',
    'model': os.environ.get('PHONE_MODEL', 'SM-G973F'),
    'systemVersion': '14',
}
log_file = open(os.environ['PHONE_LOG'], 'a', buffering=1) if os.environ.get('PHONE_LOG') else sys.stdout
current = None  # the connection being served


def log(text):
    log_file.write(time.strftime('%H:%M:%S ') + text + '\n')


def now_ms():
    return int(time.time() * 1000)


def scan_responder():
    udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    udp.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    udp.bind(('0.0.0.0', 1935))
    while True:
        data, addr = udp.recvfrom(2048)
        if data.startswith(b'WELVIZA_DEVICE_SCAN__PING'):
            udp.sendto(b'WELVIZA_DEVICE_SCAN__PONG' + json.dumps(PONG).encode(), addr)


class Connection:
    def __init__(self, sock):
        self.sock = sock
        self.lock = threading.Lock()
        self.alive = True
        self.ffmpeg = None

    def send_frame(self, opcode, payload):
        n = len(payload)
        if n < 126:
            header = struct.pack('!BB', 0x80 | opcode, n)
        elif n < 65536:
            header = struct.pack('!BBH', 0x80 | opcode, 126, n)
        else:
            header = struct.pack('!BBQ', 0x80 | opcode, 127, n)
        with self.lock:
            self.sock.sendall(header + payload)

    def read_exact(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.sock.recv(n - len(buf))
            if not chunk:
                raise EOFError()
            buf += chunk
        return buf

    def read_message(self):
        b1, b2 = self.read_exact(2)
        n = b2 & 0x7f
        if n == 126:
            n = struct.unpack('!H', self.read_exact(2))[0]
        elif n == 127:
            n = struct.unpack('!Q', self.read_exact(8))[0]
        mask = self.read_exact(4) if b2 & 0x80 else b'\0\0\0\0'
        data = bytes(c ^ mask[i % 4] for i, c in enumerate(self.read_exact(n)))
        return b1 & 0x0f, data

    def drop(self):
        self.alive = False
        try:
            self.sock.shutdown(socket.SHUT_RDWR)
        except OSError:
            pass
        if self.ffmpeg:
            self.ffmpeg.kill()

    def stream(self):
        self.ffmpeg = subprocess.Popen(
            ['ffmpeg', '-v', 'error', '-re', '-f', 'lavfi', '-i', 'testsrc=size=%s:rate=30' % SIZE,
             '-c:v', 'libx264', '-tune', 'zerolatency', '-preset', 'ultrafast', '-pix_fmt', 'yuv420p',
             '-x264-params', 'aud=1:keyint=30', '-f', 'h264', '-'],
            stdout=subprocess.PIPE, stdin=subprocess.DEVNULL)
        buf = b''
        aud = b'\x00\x00\x00\x01\x09'
        while self.alive:
            chunk = self.ffmpeg.stdout.read1(65536)
            if not chunk:
                break
            buf += chunk
            # each access unit starts with an access unit delimiter
            while True:
                end = buf.find(aud, 1)
                if end < 0:
                    break
                self.send_unit(buf[:end])
                buf = buf[end:]
        self.ffmpeg.kill()

    def send_unit(self, unit):
        key = b'\x00\x00\x01\x65' in unit or b'\x00\x00\x00\x01\x65' in unit
        sent = now_ms()
        trailer = struct.pack('!qqB', sent, sent - 5, 1 if key else 0) + struct.pack('!i', 17) + b'\x00\x00\x00\x01'
        try:
            self.send_frame(2, unit + trailer)
        except OSError:
            self.alive = False

    def serve(self):
        request = b''
        while b'\r\n\r\n' not in request:
            chunk = self.sock.recv(4096)
            if not chunk:
                return
            request += chunk
        key = [l.split(b':', 1)[1].strip() for l in request.split(b'\r\n') if l.lower().startswith(b'sec-websocket-key')][0]
        accept = base64.b64encode(hashlib.sha1(key + b'258EAFA5-E914-47DA-95CA-C5AB0DC85B11').digest())
        self.sock.sendall(b'HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n'
                          b'Sec-WebSocket-Accept: ' + accept + b'\r\n\r\n')
        log('connected')
        while self.alive:
            opcode, data = self.read_message()
            if opcode == 8:
                break
            if opcode == 9:
                self.send_frame(10, data)
            if opcode != 1:
                continue
            text = data.decode('utf-8', 'replace')
            message = json.loads(text)
            log('received %s: %s' % (message.get('action'), ' '.join(text.split())))
            if message.get('action') == 'MyAge':
                self.send_frame(1, json.dumps({'action': 'MyAge', 'err': False, 'msg': str(AGE), 'version': VERSION}).encode())
                threading.Thread(target=self.stream, daemon=True).start()


def serve(sock):
    global current
    conn = Connection(sock)
    if current:
        current.drop()
    current = conn
    try:
        conn.serve()
    except (EOFError, OSError, ValueError, IndexError):
        pass
    conn.drop()
    sock.close()
    log('disconnected')


def on_drop(signum, frame):
    log('drop requested')
    if current:
        current.drop()


def main():
    signal.signal(signal.SIGUSR1, on_drop)
    threading.Thread(target=scan_responder, daemon=True).start()
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind((os.environ.get('PHONE_BIND', '0.0.0.0'), 1936))
    server.listen(4)
    log('phone stand-in ready: age %d, version %d, %s' % (AGE, VERSION, SIZE))
    while True:
        sock, _ = server.accept()
        threading.Thread(target=serve, args=(sock,), daemon=True).start()


if __name__ == '__main__':
    main()
