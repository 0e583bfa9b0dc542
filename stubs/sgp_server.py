"""Stand-in server for Sequence Generator Pro's HTTP interface on localhost:59590.

It is not Sequence Generator Pro: it answers the two requests SGPFilterWheel makes. The filter
position is read on every request from the file named on the command line; the device state
(IDLE unless given, DISCONNECTED to try the refusal) is reported as State.
Start: python3 stubs/sgp_server.py POSITION_FILE [STATE] [port]
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = self.path.split('?')[0]
        if path == '/devicestatus/FilterWheel':
            body = {'State': STATE, 'Success': True, 'Message': ''}
        elif path == '/filterwheelpos':
            try:
                with open(POSITION_FILE) as f:
                    body = {'Success': True, 'Message': '', 'Position': int(f.read().strip())}
            except (OSError, ValueError) as error:
                body = {'Success': False, 'Message': str(error), 'Position': -1}
        else:
            self.send_error(404)
            return
        data = json.dumps(body).encode()
        self.send_response(200)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


if __name__ == '__main__':
    POSITION_FILE = sys.argv[1]
    STATE = sys.argv[2] if len(sys.argv) > 2 else 'IDLE'
    port = int(sys.argv[3]) if len(sys.argv) > 3 else 59590
    server = ThreadingHTTPServer(('127.0.0.1', port), Handler)
    print('SGP stand-in listening on 127.0.0.1:%d' % port, flush=True)
    server.serve_forever()
