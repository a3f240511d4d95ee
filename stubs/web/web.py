#!/usr/bin/env python3
"""Stand-in for the web servers the program names (update, config, promo image, feedback,
statistics): one HTTPS server on 127.0.0.1:443 that the bench's hosts file points them at.
- GET /vcam/latest.json: {version, url} from the release folder (WEB_RELEASE: a file "version"
  and the installer, which is served under /release/).
- GET /json/vcam_pc.json, /json/vcam_pc_test.json: the config file (WEB_CONFIG); /img/NAME: files
  of stubs/web/img.
- POST /others/feedback/create_pc: the multipart form is kept in WEB_DATA/feedback/N/ (fields.json
  and the uploaded files); answers {"code":0}.
- POST /space/api/bitable/share/content: the JSON body is kept as WEB_DATA/stats/N.json; answers
  {"code":0}.
Every request is logged in WEB_DATA/requests.log (the hit-hash URLs among them)."""
import email.parser, email.policy, json, os, ssl, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
RELEASE = os.environ.get('WEB_RELEASE', os.path.join(HERE, 'release'))
CONFIG = os.environ.get('WEB_CONFIG', os.path.join(HERE, 'server_config.json'))
DATA = os.environ.get('WEB_DATA', '/tmp/welviza-web')
lock = threading.Lock()


def keep(kind):
    """A new numbered place under DATA/kind."""
    with lock:
        folder = os.path.join(DATA, kind)
        os.makedirs(folder, exist_ok=True)
        return os.path.join(folder, str(len(os.listdir(folder)) + 1))


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *args):
        with lock, open(os.path.join(DATA, 'requests.log'), 'a') as f:
            f.write('%s https://%s%s %s\n' % (self.command, self.headers.get('Host'), self.path, args[1] if len(args) > 1 else ''))

    def answer(self, code, body, kind='application/json'):
        self.send_response(code)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def send_file(self, path, kind):
        if not os.path.isfile(path):
            return self.answer(404, b'{"code":404}')
        with open(path, 'rb') as f:
            self.answer(200, f.read(), kind)

    def do_GET(self):
        path = self.path.split('?')[0]
        if path == '/vcam/latest.json':
            if not os.path.exists(os.path.join(RELEASE, 'version')):
                return self.answer(503, b'{"code":503}')
            with open(os.path.join(RELEASE, 'version')) as f:
                version = f.read().strip()
            installer = sorted(n for n in os.listdir(RELEASE) if n != 'version')[0]
            url = 'https://%s/release/%s' % (self.headers.get('Host'), installer)
            self.answer(200, json.dumps({'version': version, 'url': url}).encode())
        elif path in ('/json/vcam_pc.json', '/json/vcam_pc_test.json'):
            self.send_file(CONFIG, 'application/json')
        elif path.startswith('/release/'):
            self.send_file(os.path.join(RELEASE, os.path.basename(path)), 'application/octet-stream')
        elif path.startswith('/img/'):
            self.send_file(os.path.join(HERE, 'img', os.path.basename(path)), 'image/png')
        else:
            self.answer(200, b'{"code":0}')

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        if self.path.startswith('/others/feedback/'):
            folder = keep('feedback')
            os.makedirs(folder)
            message = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
                b'Content-Type: ' + self.headers.get('Content-Type').encode() + b'\r\n\r\n' + body)
            fields = {}
            for part in message.iter_parts():
                name, filename = part.get_param('name', header='content-disposition'), part.get_filename()
                data = part.get_payload(decode=True)
                if filename:
                    with open(os.path.join(folder, os.path.basename(filename)), 'wb') as f:
                        f.write(data)
                    fields[name] = filename
                else:
                    fields[name] = data.decode('utf-8', 'replace')
            with open(os.path.join(folder, 'fields.json'), 'w') as f:
                json.dump(fields, f, ensure_ascii=False, indent=1)
        elif self.path.startswith('/space/api/'):
            with open(keep('stats') + '.json', 'wb') as f:
                f.write(body)
        else:
            return self.answer(404, b'{"code":404}')
        self.answer(200, b'{"code":0}')


def main():
    os.makedirs(DATA, exist_ok=True)
    server = ThreadingHTTPServer(('127.0.0.1', int(os.environ.get('WEB_PORT', '443'))), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(sys.argv[1], sys.argv[2])
    server.socket = context.wrap_socket(server.socket, server_side=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
