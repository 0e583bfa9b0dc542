"""Stand-in server for PHD2's event and JSON-RPC interface on 127.0.0.1:4400.

It is not PHD2: it sends each client one GuideStep event line per guide frame of
FOCUSLOCK_STUB_FRAMES (see stub_frames.py) and answers get_star_image with that frame, its pixels
as 16-bit little-endian values row after row in Base64. The caller (PHD2GuideCamera) drops the
last character of the pixel string, so the string carries one character more at its end.
Start: python3 stubs/phd2_server.py [port]
"""
import base64
import json
import socket
import socketserver
import struct
import sys
import threading
import time

from stub_frames import frame_period, load_frames


class Handler(socketserver.StreamRequestHandler):
    def setup(self):
        super().setup()
        self.lock = threading.Lock()
        self.frame = None
        self.number = 0
        self.running = True

    def send(self, obj):
        # "Event" must come first: the client reads the event name from character 10.
        line = json.dumps(obj, separators=(',', ':')) + '\r\n'
        with self.lock:
            self.wfile.write(line.encode())
            self.wfile.flush()

    def events(self):
        frames = load_frames()
        while self.running and frames:
            self.frame = frames[self.number % len(frames)]
            try:
                self.send({'Event': 'GuideStep', 'Timestamp': time.time(), 'Host': 'stand-in', 'Inst': 1,
                           'Frame': self.number, 'Time': 0.0, 'Mount': 'stand-in', 'dx': 0.0, 'dy': 0.0})
            except OSError:
                return
            self.number += 1
            time.sleep(frame_period())

    def handle(self):
        threading.Thread(target=self.events, daemon=True).start()
        try:
            for raw in self.rfile:
                request = json.loads(raw.decode())
                if request.get('method') == 'get_star_image' and self.frame is not None:
                    width, height, pixels = self.frame
                    brightest = max(range(len(pixels)), key=pixels.__getitem__)
                    data = b''.join(struct.pack('<H', min(v, 65535)) for v in pixels)
                    self.send({'jsonrpc': '2.0', 'result': {
                        'frame': self.number, 'width': width, 'height': height,
                        'star_pos': [brightest % width, brightest // width],
                        'pixels': base64.b64encode(data).decode() + '\n'}, 'id': request.get('id', 1)})
                else:
                    self.send({'jsonrpc': '2.0', 'error': {'code': 1, 'message': 'no image'}, 'id': request.get('id', 1)})
        except (OSError, ValueError):
            pass
        finally:
            self.running = False


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == '__main__':
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 4400
    with Server(('127.0.0.1', port), Handler) as server:
        print('PHD2 stand-in listening on 127.0.0.1:%d' % port, flush=True)
        server.serve_forever()
