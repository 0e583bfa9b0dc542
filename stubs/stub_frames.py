"""Reads the guide frames of FOCUSLOCK_STUB_FRAMES for the python stand-in servers.

Not the vendors' code: the same folder, PGM files (P2 or P5, 8 or 16 bit), file-name order and
frame period (FOCUSLOCK_STUB_FRAME_MS, default 1000 ms) as stubs/StubShared.cs.
"""
import os


def frame_period():
    try:
        ms = int(os.environ.get('FOCUSLOCK_STUB_FRAME_MS', '1000'))
    except ValueError:
        ms = 1000
    return (ms if ms > 0 else 1000) / 1000.0


def read_pgm(data):
    """Returns (width, height, pixels) with pixels row after row."""
    pos = 0
    tokens = []
    while len(tokens) < 4:
        while data[pos:pos + 1].isspace() or data[pos:pos + 1] == b'#':
            if data[pos:pos + 1] == b'#':
                pos = data.index(b'\n', pos)
            pos += 1
        end = pos
        while end < len(data) and not data[end:end + 1].isspace():
            end += 1
        tokens.append(data[pos:end])
        pos = end
    magic, width, height, maxval = tokens[0], int(tokens[1]), int(tokens[2]), int(tokens[3])
    count = width * height
    if magic == b'P2':
        pixels = [int(v) for v in data[pos:].split()[:count]]
    elif magic == b'P5':
        raw = data[pos + 1:]
        if maxval < 256:
            pixels = list(raw[:count])
        else:
            pixels = [raw[2 * i] * 256 + raw[2 * i + 1] for i in range(count)]
    else:
        raise ValueError('not a PGM image')
    return width, height, pixels


def load_frames():
    folder = os.environ.get('FOCUSLOCK_STUB_FRAMES', '')
    if not folder or not os.path.isdir(folder):
        return []
    names = sorted(n for n in os.listdir(folder) if n.endswith('.pgm'))
    frames = []
    for name in names:
        with open(os.path.join(folder, name), 'rb') as f:
            frames.append(read_pgm(f.read()))
    return frames
