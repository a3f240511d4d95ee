#!/usr/bin/env python3
"""Stand-in for the usbmux service of Apple Mobile Device Support with one iPhone attached, the
phone stand-in (stubs/phone): usbmux on 127.0.0.1:27015 (16-byte little-endian headers around XML
plists): ListDevices, and Connect to the device's lockdown port 62078 (GetValue DeviceName and
ProductType, plists framed by a big-endian length) or to port 1936, relayed to the phone stand-in.
Settings (environment): IOS_UDID, IOS_NAME, IOS_PRODUCT_TYPE, IOS_LOCKDOWN=off (lockdown doesn't
answer), BENCH_PHONE_IP, USBMUXD_PORT (27015)."""
import os, plistlib, socket, struct, threading

UDID = os.environ.get('IOS_UDID', '00008110-001A2B3C4D5E801E')
NAME = os.environ.get('IOS_NAME', "Test iPhone")
PRODUCT = os.environ.get('IOS_PRODUCT_TYPE', 'iPhone14,5')
LOCKDOWN = os.environ.get('IOS_LOCKDOWN', 'on') != 'off'
PHONE = os.environ.get('BENCH_PHONE_IP', '127.0.0.1')
DEVICE_ID = 7


def read_exact(sock, n):
    buf = b''
    while len(buf) < n:
        chunk = sock.recv(n - len(buf))
        if not chunk:
            raise EOFError()
        buf += chunk
    return buf


def reply(sock, tag, message):
    body = plistlib.dumps(message)
    sock.sendall(struct.pack('<IIII', 16 + len(body), 1, 8, tag) + body)


def pipe(a, b):
    try:
        while True:
            data = a.recv(65536)
            if not data:
                break
            b.sendall(data)
    except OSError:
        pass
    for s in (a, b):
        try:
            s.shutdown(socket.SHUT_RDWR)
        except OSError:
            pass


def lockdown(sock):
    if not LOCKDOWN:
        sock.close()
        return
    while True:
        length = struct.unpack('>I', read_exact(sock, 4))[0]
        request = plistlib.loads(read_exact(sock, length))
        answer = {'Request': request.get('Request'), 'Key': request.get('Key')}
        values = {'DeviceName': NAME, 'ProductType': PRODUCT, 'UniqueDeviceID': UDID}
        if request.get('Request') == 'GetValue' and request.get('Key') in values:
            answer['Value'] = values[request['Key']]
        else:
            answer['Error'] = 'MissingValue'
        body = plistlib.dumps(answer)
        sock.sendall(struct.pack('>I', len(body)) + body)


def serve(sock):
    try:
        while True:
            length, version, kind, tag = struct.unpack('<IIII', read_exact(sock, 16))
            request = plistlib.loads(read_exact(sock, length - 16))
            if request.get('MessageType') == 'ListDevices':
                reply(sock, tag, {'DeviceList': [{'DeviceID': DEVICE_ID, 'MessageType': 'Attached', 'Properties': {
                    'ConnectionType': 'USB', 'DeviceID': DEVICE_ID, 'ProductID': 0x12a8, 'SerialNumber': UDID}}]})
            elif request.get('MessageType') == 'Connect':
                port = socket.ntohs(request.get('PortNumber', 0))
                if request.get('DeviceID') != DEVICE_ID or port not in (62078, 1936):
                    reply(sock, tag, {'MessageType': 'Result', 'Number': 3})
                    continue
                if port == 1936:
                    try:
                        phone = socket.create_connection((PHONE, 1936), timeout=3)
                        phone.settimeout(None)
                    except OSError:
                        reply(sock, tag, {'MessageType': 'Result', 'Number': 3})
                        continue
                reply(sock, tag, {'MessageType': 'Result', 'Number': 0})
                if port == 62078:
                    lockdown(sock)
                else:
                    threading.Thread(target=pipe, args=(phone, sock), daemon=True).start()
                    pipe(sock, phone)
                return
            else:
                reply(sock, tag, {'MessageType': 'Result', 'Number': 1})
    except (EOFError, OSError, ValueError):
        pass
    finally:
        sock.close()


def main():
    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(('127.0.0.1', int(os.environ.get('USBMUXD_PORT', '27015'))))
    server.listen(8)
    while True:
        sock, _ = server.accept()
        threading.Thread(target=serve, args=(sock,), daemon=True).start()


if __name__ == '__main__':
    main()
