#!/usr/bin/env python3
# Stand-in for the alarm panels (TP2000, VEGA6, Ajax, Eclipse/Bravo, IRIS) and the Natron device (its type query; other
# families add a handler below) on a virtual serial line: it opens a pseudo-terminal, links it as /dev/ttyUSB9 and as
# <workdir>/COM/dev/ttyUSB9 (the path the program opens under Mono), holds each family's memory, log and clock, and
# answers in the device's own framing.
# It also answers a modem's AT commands (OK, CONNECT on ATD) so the Modem tab runs.
#   python3 stubs/panel/panel.py <workdir> [--family tp2000|vega6|ajax|eclipse|iris] [--name ttyUSB9] [--natron-type 24|25|26]
#   (the Natron device answers its type query with the --natron-type value)
#   [--stm32 43|44|31|0] (the Natron's STM32 bootloader answers from its 7F sync on; see Stm32Boot)
# Lines on stdin change the panel behind the program's back:
#   poke <family> <addr> <hex> (memory), event <family> <code> (log entry), clock <family> <YYYY-mm-ddTHH:MM>,
#   show <family>; each prints the family's state.
#   family <family> (this family answers the frames that start with its byte, e.g. vega6 instead of tp2000)
#   split <family> <n> <seconds> (its next reply: the first n bytes, then the rest that many seconds later)
#   refuse eclipse <cmd hex> (the next such keypad command is answered with status 1, refused)
# To add a family: a Panel subclass with start (first byte of its frames), take(buf) -> (bytes used, reply) or None
# while the frame is incomplete, and mem (bytearray); add one line to FAMILIES.
import datetime, os, pty, select, signal, struct, sys, termios, time, tty


class Panel:
    def __init__(self):
        self.clock_offset = datetime.timedelta(0)
        self.log = []  # (code, zone, user, time)

    @property
    def clock(self):
        return datetime.datetime.now() + self.clock_offset

    def set_clock(self, when):
        self.clock_offset = when - datetime.datetime.now()

    def add_event(self, code, zone=0, user=0):
        self.log.append((code, zone, user, self.clock))


class StxPanel(Panel):
    """TP2000 / VEGA6: 02, ASCII hex of (payload + XOR), 03; payload = cmd, 1D, args; memory image of 111 bytes."""
    start = 0x02

    def __init__(self, probe):
        super().__init__()
        self.probe = probe  # TP2000 answers its 94 "8x" probe; VEGA6 never sends it
        self.mem = bytearray(111)
        self.mem[65:73] = bytes([1, 2, 3, 4, 5, 6, 7, 8])   # K1..K8
        self.mem[52:60] = bytes([0x11] * 8)                 # Z1..Z8
        self.mem[46], self.mem[60] = 0x05, 3 * 36
        self.condition = 0
        self.add_event(38)  # system reset

    def take(self, buf):
        start = buf.find(b'\x02')
        end = buf.find(b'\x03', start + 1)
        if start < 0 or end < 0:
            return None
        raw = bytes.fromhex(buf[start + 1:end].decode('ascii'))
        p, x = raw[:-1], 0
        for b in p:
            x ^= b
        if x != raw[-1]:
            return end + 1, b''
        return end + 1, self.frame(self.answer(p))

    @staticmethod
    def frame(p):
        x = 0
        for b in p:
            x ^= b
        return b'\x02' + (bytes(p) + bytes([x])).hex().upper().encode('ascii') + b'\x03'

    def answer(self, p):
        cmd = p[0]
        if cmd == 0x24:
            return bytes([0x24, 0x1D]) + self.mem[2:]
        if cmd == 0x25:
            self.mem[2:len(p)] = p[2:]
            self.add_event(28)  # programming
            return [0x25, 0x1D, 0x00]
        if cmd == 0x15:
            return [0x15, 0x1D, self.condition]
        if cmd == 0x56:
            return [0x56, 0x1D] + [0] * 8
        if cmd == 0x17:
            return [0x17, 0x1D, len(self.log)]
        if cmd == 0x19:
            code, zone, user, t = self.log[p[2]]
            return [0x19, 0x1D, code, zone, user, 0, t.month, t.day, t.hour, t.minute]
        if cmd == 0x94 and self.probe:
            return [0x94, 0x1D, 0x01]
        return b''


class AjaxPanel(Panel):
    """Ajax: request 01, len16 LE, payload; reply 01, 00 (status), len16 LE, body. Memory is files (file 1: settings)."""
    start = 0x01

    def __init__(self):
        super().__init__()
        settings = (b'AJAX PANEL'.ljust(16, b'\0') + bytes([3, 1, 2, 3]).ljust(17, b'\0') + bytes(4) + struct.pack('<H', 5000)
                    + bytes(16) + bytes([1] * 4 + [2] * 4 + [3] * 4 + [4] * 4) + bytes([0x6F, 12, 0]) + struct.pack('<H', 2027) + bytes([1, 1]))
        self.files = {0: bytearray([1, 2, 30]), 1: bytearray(settings)}  # 0 firmware version, 1 settings, 2 clock, 3 voice
        for i in (1, 2):
            self.files[0x10 + i] = bytearray(b'Group %d' % i).ljust(44, b'\0')  # groups: name, weekly schedule
            self.files[0x20 + i] = bytearray(b'Device %d' % i).ljust(16, b'\0') + bytearray([1, 0, 1, 1])
        self.add_event(0x26)  # system reset

    @property
    def mem(self):
        return self.files[1]

    def take(self, buf):
        if len(buf) < 3:
            return None
        n = struct.unpack_from('<H', buf, 1)[0]
        if len(buf) < 3 + n:
            return None
        body = self.answer(bytes(buf[3:3 + n]))
        if body is None:  # refused: status 01
            return 3 + n, bytes([0x01, 0x01, 0, 0])
        return 3 + n, bytes([0x01, 0x00]) + struct.pack('<H', len(body)) + bytes(body)

    def answer(self, p):
        if p[0] in (0x83, 0x84):
            return bytes([0, 0, 0, p[0] + 0x40]) + struct.pack('<H', len(self.log))
        if p[0] == 0x85:
            code, zone, user, t = self.log[struct.unpack_from('<H', p, 1)[0]]
            return bytes([0, 0, 0, 0xC5, code, zone, user, 1, t.day, t.month, t.hour, t.minute])
        op, fid = p[3], p[6]
        if struct.unpack_from('<H', p, 1)[0] != len(p) - 3:  # a file command counts its bytes from index 3
            return None
        head = bytes(p[:8])
        if op == 0x30:  # new size
            self.files[fid] = bytearray(struct.unpack_from('<i', p, 8)[0])
            if fid != 2:
                self.add_event(0x1C)  # engineer
        elif op == 0x31:  # part at address
            addr = struct.unpack_from('<i', p, 8)[0]
            self.files[fid][addr:addr + len(p) - 12] = p[12:]
            if fid == 2:  # the clock: YY MM DD hh mm ss
                y, mo, d, h, mi, sec = self.files[2][:6]
                self.set_clock(datetime.datetime(2000 + y, mo, d, h, mi, sec))
        elif op == 0x32:
            self.files.pop(fid, None)
        elif op == 0x33:
            return head + struct.pack('<i', len(self.files[fid]) if fid in self.files else -1)
        elif op == 0x34:
            addr, size = struct.unpack_from('<i', p, 8)[0], 512
            return head + p[8:12] + bytes(self.files[fid][addr:addr + size])
        return head


class IrisPanel(Panel):
    """IRIS: AA 55, payload with AA doubled, AA 03; payload = cmd, args; reply cmd, status (00 OK), data.
    10 addr16 len reads memory, 11 addr16 len data writes it, 21 idx16 LE gives a log entry, 30 YY MM DD hh mm ss sets
    the clock. Memory: panel name at 0, zone names at 0x100 + 0x10*z, device records of 0x20 bytes (type, name 16, zone,
    zonal address, dust level, serial 8) at 0x1000 + 0x100*loop + 0x20*slot for the TTE loops, 0x1200 sensors, 0x1300 modules."""
    start = 0xAA

    def __init__(self):
        super().__init__()
        self.mem = bytearray(0x1400)
        self.mem[0:5] = b'IRIS1'
        for addr, typ, name, zone, dust, serial in ((0x1000, 0x28, b'Kitchen', 1, 12, b'SN100001'), (0x1020, 0x26, b'Hall', 2, 45, b'SN100002'),
                                                    (0x1040, 0x20, b'Exit', 1, 0, b'SN100003'), (0x1100, 0x27, b'Store', 1, 7, b'SN100004'),
                                                    (0x1200, 0x01, b'Office', 2, 0, b''), (0x1300, 0x0E, b'Bell', 1, 0, b'')):
            self.mem[addr:addr + 28] = bytes([typ]) + name.ljust(16, b'\0') + bytes([zone, 1, dust]) + serial.ljust(8, b'\0')
        self.mem[0x100:0x104], self.mem[0x110:0x114] = b'West', b'East'
        self.add_event(1)  # power on

    def take(self, buf):
        p, i = [], 2
        while i + 1 < len(buf):
            if buf[i] != 0xAA:
                p.append(buf[i])
                i += 1
            elif buf[i + 1] == 0x03:
                return i + 2, b'\xaa\x55' + bytes(self.answer(bytes(p))).replace(b'\xaa', b'\xaa\xaa') + b'\xaa\x03'
            else:
                p.append(buf[i + 1])
                i += 2
        return None

    def answer(self, p):
        cmd, addr = p[0], int.from_bytes(p[1:3], 'big')
        if cmd == 0x10:
            return [cmd, 0] + list(self.mem[addr:addr + p[3]])
        if cmd == 0x11:
            self.mem[addr:addr + p[3]] = p[4:4 + p[3]]
            return [cmd, 0]
        if cmd == 0x21 and p[1] + 256 * p[2] < len(self.log):
            code, zone, user, t = self.log[p[1] + 256 * p[2]]
            return [cmd, 0, t.year - 2000, t.month, t.day, t.hour, t.minute, code, zone, user]
        if cmd == 0x30:
            self.set_clock(datetime.datetime(2000 + p[1], *p[2:7]))
            return [cmd, 0]
        return [cmd, 1]


class NatronPanel(Panel):
    """Natron: AC, cmd, frame length, ..., CRC16 (Modbus, low byte first); the answer carries status 00, 00 00 and its
    data from offset 6. 0F (device type) answers mem: the type in two ASCII hex chars, zero filled to 8 bytes."""
    start = 0xAC

    def __init__(self, device_type=24):
        super().__init__()
        self.mem = bytearray(b'%02X' % device_type + bytes(6))

    @staticmethod
    def crc(data):
        c = 0xFFFF
        for b in data:
            c ^= b
            for _ in range(8):
                c = (c >> 1) ^ 0xA001 if c & 1 else c >> 1
        return bytes([c & 0xFF, c >> 8])

    def frame(self, cmd, data):
        f = bytes([0xAC, cmd, 8 + len(data), 0, 0, 0]) + bytes(data)
        return f + self.crc(f)

    def take(self, buf):
        if len(buf) < 3 or len(buf) < buf[2]:
            return None
        n = buf[2]
        if n < 5 or self.crc(buf[:n - 2]) != bytes(buf[n - 2:n]):
            return 1, b''
        return n, self.frame(0x0F, self.mem) if buf[1] == 0x0F else b''


class Stm32Boot(Panel):
    """STM32 ROM bootloader (ST AN3155) as STM32L031Flash speaks it, ACK 79, NACK 1F: the 7F sync (the line is the
    bootloader's from then on), Get, Get ID, Erase (43) or Extended Erase (44) of a page, Write Memory (31); mem is the
    flash from 08000000. fail: 43 refuses each page erase, 44 offers Extended Erase and leaves each page unanswered, 31
    refuses each written block."""
    start = 0x7F

    def __init__(self, fail=0):
        super().__init__()
        self.mem, self.fail, self.cmd = bytearray(), fail, None

    def take(self, buf):
        if self.cmd is None and buf[0] == 0x7F:
            ACTIVE.update(dict.fromkeys(range(256), 'stm32'))
            return 1, b'\x79'
        if self.cmd is None:  # command byte and its complement
            if len(buf) < 2:
                return None
            self.cmd = buf[0] if buf[0] in (0x43, 0x44, 0x31) else None
            return 2, {0x00: bytes([0x79, 4, 0x31, 0x00, 0x02, 0x44 if self.fail == 0x44 else 0x43, 0x31, 0x79]),
                       0x02: bytes([0x79, 1, 0x04, 0x25, 0x79])}.get(buf[0], b'\x79')
        n = {0x43: 3, 0x44: 5, 0x31: 5, 0x131: buf[0] + 3}[self.cmd]
        if len(buf) < n:
            return None
        if self.cmd == 0x31:  # the address; N-1, data and checksum follow
            self.cmd, self.addr = 0x131, int.from_bytes(buf[:4], 'big') - 0x08000000
            return n, b'\x79'
        cmd, self.cmd = self.cmd, None
        if cmd == 0x131 and self.fail != 0x31:
            self.mem[self.addr:self.addr + n - 2] = buf[1:n - 1]
        return n, b'' if cmd == self.fail == 0x44 else b'\x1f' if cmd & 0xFF == self.fail else b'\x79'


class EclipsePanel(Panel):
    """Eclipse / Bravo (EclipseCore): commands go unframed, one per write; reply cmd, status (0 OK, 1 refused, 2 armed), data.
    Memory bases 10/11 (base 0F is the log), the keypad's commands on areas, zones and outputs, 7E: GPRS text."""
    start, starts = 0x10, b'\x10\x11\x12\x13\x14\x21\x31\x33\x35\x37\x40\x42\x44\x70\x71\x72\x7e['
    pcid, code = '1234', bytes([0x12, 0x34, 0x00])

    def __init__(self):
        super().__init__()
        self.areas = [1, 1, 0, 0]                       # low 3 bits: 0 unused, 1 disarmed, 3 full, 4 stay, 5 sleep
        self.zones = [0x81] * 6 + [0x01, 0x03]          # 1 closed, 3 tamper, 4 bypassed; 80 may be bypassed
        self.pgms = [0x81, 0x82, 0x01]                  # 1 off, 2 on; 80 may be switched
        self.names = {0x42: ['Office', 'Store'], 0x40: ['Door', 'Hall', 'Window', 'Garage', 'Kitchen', 'Roof', 'Fire', 'Gate']}
        self.login = self.rights = False
        self.gprs = False                               # after 7E until [RST]: the GPRS communicator's text
        self.refuse = None                              # a keypad command answered once with status 1 (refused)
        self.bases = {0: bytearray(0x100)}
        self.mem[:18] = bytes([10, 20]) + b'ECLIPSE'.ljust(16, b'\0')
        self.mem[0x20:0x22] = bytes([0x98, 0x22])                # module slots: main board, wireless expander
        self.mem[0x30:0x32] = bytes([0x70, 0x74])                # Bravo remote slots
        self.mem_at(1, 0)[:2] = bytes([0x60, 0x50])              # wireless slots: PIR, contact
        self.mem_at(1, 0x10)[:1] = bytes([0x70])                 # remote slots: remote control
        self.add_event(0x26)

    def mem_at(self, base, addr):
        return memoryview(self.bases.setdefault(base, bytearray(0x100)))[addr:]

    @property
    def mem(self):
        return self.bases[0]

    def stream(self):
        """While in GPRS mode, the communicator's text, one line a call."""
        if not self.gprs:
            return b''
        code, zone, user, t = self.log[-1]
        return ('%s GPRS: areas %s, last event %02X zone %d sent\r\n' % (
            self.clock.strftime('%H:%M:%S'), bytes(self.areas).hex(), code, zone)).encode('ascii')

    def take(self, buf):
        if buf[:1] == b'[':                             # the GPRS viewer's [RSTS] (status) and [RST] (end)
            end = buf.find(b']')
            if end < 0:
                return None
            if buf[:end + 1] == b'[RST]':
                self.gprs = False
                self.drop_unread = True                 # the viewer closes the port: text it did not read is gone
            return end + 1, b'GPRS status: registered, signal 21\r\n' if self.gprs and buf[:end + 1] == b'[RSTS]' else b''
        p = bytes(buf)
        ok, data = self.answer(p)
        return len(p), bytes([p[0], 0 if ok is True else 1 if ok is False else ok]) + bytes(data)

    def answer(self, p):
        cmd, arg = p[0], p[1:]
        if cmd == 0x10 and arg[0] == 0x0F:
            log = bytes([len(self.log)]) + b''.join(bytes([c, z, u, t.year - 2000, t.month, t.day, t.hour, t.minute])
                                                   for c, z, u, t in self.log)
            a = struct.unpack_from('<H', arg, 1)[0]
            return True, log[a:a + arg[3]].ljust(arg[3], b'\0')
        if cmd == 0x10:
            a = struct.unpack_from('<H', arg, 1)[0]
            return True, self.mem_at(arg[0], a)[:arg[3]].tobytes()
        if cmd == 0x11:
            a = struct.unpack_from('<H', arg, 1)[0]
            self.mem_at(arg[0], a)[:arg[3]] = arg[4:4 + arg[3]]
            self.add_event(0x28)
            return True, b''
        if cmd == 0x12:
            t = self.clock
            return True, [t.year - 2000, t.month, t.day, t.isoweekday(), t.hour, t.minute]
        if cmd == 0x71:
            return True, [0, 0, 0, 0, len(self.areas), len(self.zones), len(self.pgms)]
        if cmd == 0x72:
            self.login = ''.join(str(d) for d in reversed(arg)) == self.pcid
            return self.login, b''
        if cmd == 0x44:
            self.rights = self.login and arg[:3] == self.code
            return self.rights, [0, 0, 0x3F, 0, 0xFF, 0xFF, 0xFF, 0xFF] if self.rights else []
        if cmd == 0x70:
            self.login = self.rights = False
            return True, b''
        if cmd == 0x7E:
            self.gprs = True
            return True, b''
        if cmd in (0x40, 0x42):
            names = self.names[cmd][arg[0]:arg[0] + 4]
            return True, b'\0' + b''.join(n.encode('ascii').ljust(16, b'\0') for n in names).ljust(64, b'\0')
        if cmd == 0x14:
            page = self.areas if arg[0] == 0x20 else self.pgms if arg[0] >= 0x40 else self.zones[32 * arg[0]:]
            return True, bytes(19) + bytes(page[:32])
        if cmd == 0x21:
            return True, b''
        if cmd == self.refuse:
            self.refuse = None
            return False, b''
        if (not self.rights and cmd != 0x13) or arg[:8] != b'\x11' * 8:
            return False, b''
        arg = arg[8:]
        if cmd == 0x13:
            self.set_clock(datetime.datetime(2000 + arg[0], arg[1], arg[2], arg[3], arg[4]))
        elif cmd == 0x31:
            mask = struct.unpack_from('<I', arg, 1)[0]
            self.areas = [[3, 4, 5][arg[0]] if mask >> i & 1 and s else s for i, s in enumerate(self.areas)]
        elif cmd == 0x33:
            mask = struct.unpack_from('<I', arg)[0]
            self.areas = [1 if mask >> i & 1 and s else s for i, s in enumerate(self.areas)]
        elif cmd == 0x35:
            if any(a & 7 in (3, 4, 5) for a in self.areas):
                return 2, b''                           # armed: disarm first
            z = self.zones[arg[0]]
            self.zones[arg[0]] = z & 0xF8 | (1 if z & 7 == 4 else 4)
        elif cmd == 0x37:
            o = self.pgms[arg[0]]
            self.pgms[arg[0]] = o & 0xFC | (1 if o & 3 == 2 else 2)
        print('eclipse areas', bytes(self.areas).hex(), 'zones', bytes(self.zones).hex(), 'pgms', bytes(self.pgms).hex(),
              'clock', self.clock.strftime('%Y-%m-%d %H:%M'), flush=True)
        return True, b''


FAMILIES = {'tp2000': StxPanel(probe=True), 'vega6': StxPanel(probe=False), 'ajax': AjaxPanel(), 'eclipse': EclipsePanel(), 'iris': IrisPanel(),
            'natron': NatronPanel()}
ACTIVE = {}  # first frame byte -> the family that answers it (the first listed, or as chosen)
for _name in reversed(list(FAMILIES)):
    for _start in getattr(FAMILIES[_name], 'starts', [FAMILIES[_name].start]):
        ACTIVE[_start] = _name


def modem(buf):
    """AT commands of a modem: OK, CONNECT on ATD; '+++' goes back to command mode."""
    if buf.startswith(b'+++'):
        return 3, b''
    end = buf.find(b'\r')
    if end < 0:
        return None
    line = buf[:end].strip().upper()
    return end + 1, b'\r\nCONNECT 9600\r\n' if line.startswith(b'ATD') else b'\r\nOK\r\n'


def control(line):
    w = line.split()
    if not w:
        return
    panel = FAMILIES[w[1]]
    if w[0] == 'poke':
        data = bytes.fromhex(w[3])
        panel.mem[int(w[2]):int(w[2]) + len(data)] = data
    elif w[0] == 'family':
        ACTIVE[panel.start] = w[1]
    elif w[0] == 'clock':
        panel.set_clock(datetime.datetime.strptime(w[2], '%Y-%m-%dT%H:%M'))
    elif w[0] == 'event':
        panel.add_event(int(w[2]))
    elif w[0] == 'split':
        panel.split = int(w[2]), float(w[3])
    elif w[0] == 'refuse':
        panel.refuse = int(w[2], 16)
    print(w[1], 'mem', panel.mem.hex(), 'clock', panel.clock.strftime('%Y-%m-%d %H:%M:%S'), 'log', len(panel.log), flush=True)


def main():
    workdir, name = sys.argv[1], 'ttyUSB9'
    if '--name' in sys.argv:
        name = sys.argv[sys.argv.index('--name') + 1]
    if '--natron-type' in sys.argv:
        FAMILIES['natron'] = NatronPanel(int(sys.argv[sys.argv.index('--natron-type') + 1]))
    if '--stm32' in sys.argv:
        FAMILIES['stm32'], ACTIVE[0x7F] = Stm32Boot(int(sys.argv[sys.argv.index('--stm32') + 1], 16)), 'stm32'
    if '--family' in sys.argv:
        control('family ' + sys.argv[sys.argv.index('--family') + 1])
    master, slave = pty.openpty()
    tty.setraw(slave)
    links = [os.path.join(workdir, 'COM', 'dev', name), '/dev/' + name]
    os.makedirs(os.path.dirname(links[0]), exist_ok=True)
    for link in links:
        try:
            if os.path.lexists(link):
                os.remove(link)
            os.symlink(os.ttyname(slave), link)
        except OSError as e:
            print('cannot link', link, e, flush=True)

    def stop(*_):
        for link in links:
            if os.path.islink(link) and os.readlink(link) == os.ttyname(slave):
                os.remove(link)
        sys.exit(0)
    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    print('ready', os.ttyname(slave), flush=True)
    buf, inputs = b'', [master, sys.stdin]
    while True:
        ready = select.select(inputs, [], [], 1)[0]
        os.write(master, b''.join(getattr(p, 'stream', bytes)() for p in FAMILIES.values()))
        for r in ready:
            if r is sys.stdin:
                line = sys.stdin.readline()
                if line:
                    control(line)
                else:
                    inputs.remove(sys.stdin)
                continue
            buf += os.read(master, 4096)
            while buf:
                if buf[:1] in (b'A', b'+'):
                    handler, fam = modem, 'modem'
                elif buf[0] in ACTIVE:
                    fam = ACTIVE[buf[0]]
                    handler = FAMILIES[fam].take
                else:
                    buf = buf[1:]
                    continue
                try:
                    got = handler(buf)
                except Exception as e:
                    print(fam, 'error', e, flush=True)
                    got = len(buf), b''
                if got is None:
                    break
                used, reply = got
                print(fam, 'rx', buf[:used].hex(), 'tx', reply.hex(), flush=True)
                buf = buf[used:]
                split = getattr(FAMILIES.get(fam), 'split', None)
                if split:
                    FAMILIES[fam].split = None
                    os.write(master, reply[:split[0]])
                    time.sleep(split[1])
                    reply = reply[split[0]:]
                os.write(master, reply)
                if getattr(FAMILIES.get(fam), 'drop_unread', False):
                    termios.tcflush(slave, termios.TCIFLUSH)
                    FAMILIES[fam].drop_unread = False


if __name__ == '__main__':
    main()
