# A stand-in for a serial gas mass-flow controller (unit A) and meter (unit B), or a Modbus RTU slave,
# used here because no real device is attached: it serves the "\r" line protocol the device code speaks
# on a pseudo-terminal linked as ./COM<n>. Run: python3 sim.py [--port COM7] [--dir .] [--modbus COM8] [--fp] [--quiet]
import argparse, math, os, select, signal, struct, sys, time, tty

GASES = ["Air", "Ar", "CH4", "CO", "CO2", "C2H6", "H2", "He", "N2", "N2O", "Ne", "O2", "C3H8", "nC4H10",
         "C2H2", "C2H4", "iC4H10", "Kr", "Xe", "SF6", "C-25", "C-10", "C-8", "C-2", "C-75", "He-25",
         "He-75", "A1025", "Star29", "P-5"]


class Unit:
    def __init__(self, uid, controller, serial):
        self.uid, self.sp, self.total, self.locked = uid, 0.0, 0.0, False
        self.zero = 0.3  # flow read at no flow until a tare ($$V) zeroes it
        # 16: pressure/temperature/volumetric/gas/mass enabled; 20: mass control (0 = meter);
        # 32/40/44: range 100.00 at 2 places; 45: PSIA, C, CCM, SCCM; 46: gas 0; 48: total of mass, 2 places;
        # 7: the analog input's level (half of 65535)
        self.regs = {7: 32768, 16: 199, 20: 1024 if controller else 0, 32: 20490, 40: 20490, 44: 20490,
                     45: 0, 46: 0, 48: 514, 76: serial}
        self.info = {0: "M00 Sim Instruments", 4: "M04 Mdl " + ("MC" if controller else "M") + "-100SCCM-D",
                     5: "M05 Serial No. %d" % serial, 6: "M06 Date Mfg. 01/15/2024", 7: "M07 Calibrated By SIM"}

    def reg(self, n):
        return self.regs.get(n, 0)

    def bit(self, n, mask):
        return self.reg(n) & mask == mask

    def control_range(self):
        c = self.reg(20)
        if c & 1792 == 512:
            return 80.0  # temperature control: the fixed range of 80
        n = 44 if c & 1024 == 1024 else 32 if c & 768 == 768 else 40 if c & 256 == 256 else None
        if n is None:
            return None
        v = self.reg(n)
        places = min(v & 7, 4)
        return (v & 0xFFF0) / 2.048 / 10 ** places

    def frame(self, mass):
        on = lambda en, hide: self.bit(16, en) and not self.bit(16, hide)
        gas = self.reg(46) & 0xFF
        f = [self.uid]
        if on(1, 256): f.append("%+07.2f" % 14.70)
        if on(2, 512): f.append("%+07.2f" % 25.00)
        if on(4, 1024): f.append("%+07.2f" % (mass + self.zero))
        if on(128, 32768): f.append("%+07.2f" % (mass + self.zero))
        if self.control_range() is not None: f.append("%+07.2f" % self.sp)
        if self.reg(48) & 0x300: f.append("%+08.2f" % self.total)
        if self.bit(19, 32768): f.append("%+07.2f" % (100.0 * self.sp / (self.control_range() or 100)))
        if on(64, 16384): f.append(GASES[gas] if gas < len(GASES) else "??GAS??")
        if self.locked: f.append("LCK")
        return " ".join(f)


class FPUnit(Unit):
    """A flow prover (unit F) with 6V firmware: its own poll and measurement frames, tares and the 6V units."""
    # statistic -> (unit code, full scale), as ??D+ and fpf report them: absolute, flow temperature,
    # volumetric (LPM), mass (SLPM), gauge and barometric pressure (PSI)
    STATS = {2: (10, 30.0), 3: (2, 80.0), 4: (7, 10.0), 5: (7, 10.0), 6: (10, 15.0), 15: (10, 30.0)}

    def __init__(self, uid, serial):
        Unit.__init__(self, uid, False, serial)
        self.regs.update({16: 135, 48: 0})  # pressure, temperature, volumetric and mass shown; no gas, no total
        self.info[4] = "M04 Mdl FP-10LPM"
        self.gauge = 0.2  # gauge pressure read at rest until a pressure tare (pc) zeroes it
        self.meas, self.status, self.end = 0, "C", 0.0

    def readings(self):
        return "%+07.2f %+07.2f %+07.2f" % (14.70 + self.gauge, self.gauge, 14.70), \
               "%+07.3f %+07.3f %+05.1f" % (2.5 + self.zero, 2.4 + self.zero, 45.0)

    def frame(self, mass):
        # id, absolute, gauge, barometric, stream and probe temperature, unused, volumetric, mass, RH
        pressures, flows = self.readings()
        return "%s %s %+07.2f %+07.2f 0 %s" % (self.uid, pressures, 25.0, 24.8, flows)

    def measurement(self):
        left = max(0, math.ceil(self.end - time.monotonic()))
        if self.status == "M" and left == 0:
            self.status = "C"
        pressures, flows = self.readings()
        return "%s %d %s %d:%02d:%02d %s %+07.2f %s PROBE" % (
            self.uid, self.meas, self.status, left // 3600, left // 60 % 60, left % 60, pressures, 24.8, flows)

    def command(self, rest):
        """The prover's own commands; None leaves the rest ($$R, ??G, ??M, the poll) to LineSim."""
        words = rest.split()
        if rest == "ve":
            return [self.uid + "   6v10.0-R22 N25"]
        if rest == "??D+":
            return ["%d %d" % (stat, unit) for stat, (unit, _) in sorted(self.STATS.items())] + [""]
        if words[:1] == ["fpf"] and len(words) == 3 and words[1].isdigit() and int(words[1]) in self.STATS:
            return ["%s %.2f %s" % (self.uid, self.STATS[int(words[1])][1], words[2])]
        if rest == "v":
            self.zero = 0.0
        if rest == "pc":
            self.gauge = 0.0
        if rest in ("v", "pc"):
            return [self.frame(0)]
        if words[:1] == ["mb"] and len(words) == 2 and words[1].isdigit():
            self.meas, self.status, self.end = self.meas + 1, "M", time.monotonic() + int(words[1])
        if rest == "ma" and self.status == "M":
            self.status = "A"
        # mb, ma and md are answered with the measurement frame
        return [self.measurement()] if words[:1] in (["mb"], ["ma"], ["md"]) else None


class LineSim:
    def __init__(self, fp=False):
        self.a, self.b = Unit("A", True, 12345), Unit("B", False, 12346)
        self.units, self.last = {"F": FPUnit("F", 12347)} if fp else {"A": self.a, "B": self.b}, time.monotonic()

    def mass(self):
        return self.a.sp  # the meter B sits downstream of controller A and sees the same flow

    def tick(self):
        now = time.monotonic()
        dt, self.last = now - self.last, now
        for u in self.units.values():
            u.total = (u.total + self.mass() * dt / 60.0) % 1000000  # SCCM over time -> SCC

    def handle(self, cmd):
        """Returns the reply lines for one command, or None for no reply."""
        self.tick()
        u = self.units.get(cmd[:1])
        if u is None:
            return None
        rest = cmd[1:]
        reply = u.command(rest) if isinstance(u, FPUnit) else None
        if reply is not None:
            return reply
        if rest == "":
            return [u.frame(self.mass())]
        if rest.startswith("$$R") and rest[3:].isdigit():
            n = int(rest[3:])
            return ["%s   %03d = %d" % (u.uid, n, u.reg(n))]
        if rest.startswith("$$W") and "=" in rest:
            n, v = rest[3:].split("=", 1)
            u.regs[int(n)] = int(v)
            return ["%s   %03d = %d" % (u.uid, int(n), u.reg(int(n)))]
        if rest == "$$V":
            u.zero = 0.0
        if rest in ("$$V", "$$P"):
            return [u.frame(self.mass())]
        if rest == "$$T":
            u.total = 0.0
            return [u.frame(self.mass())]
        if rest in ("$$L", "$$U"):
            u.locked = rest == "$$L"
            return [u.frame(self.mass())]
        if rest == "??G*":
            return ["%s G%02d %s" % (u.uid, i, g) for i, g in enumerate(GASES)] + [""]
        if rest.startswith("??G") and rest[3:].isdigit():
            i = int(rest[3:])
            return ["%s G%02d %s" % (u.uid, i, GASES[i])] if i < len(GASES) else None
        if rest.startswith("??M") and rest[3:].isdigit() and int(rest[3:]) in u.info:
            return [u.uid + " " + u.info[int(rest[3:])]]
        if rest == "ve":
            return [u.uid + "   5v10.0-R22"]
        if rest.startswith(" ") and rest.strip().isdigit():
            r = u.control_range()
            if r is not None:
                u.sp = int(rest) / 64000.0 * r
            return [u.frame(self.mass())]
        return None

    def feed(self, buf):
        """Consumes complete "\r"-ended commands from buf; returns (reply bytes, leftover)."""
        out = b""
        while b"\r" in buf:
            line, buf = buf.split(b"\r", 1)
            cmd = line.decode("ascii", "replace").strip("\n\0")
            reply = self.handle(cmd) if cmd else None
            if reply is not None:
                out += "".join(l + "\r" for l in reply).encode("ascii")
            log(cmd, reply)
        return out, buf


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return struct.pack("<H", crc)


class ModbusSim:
    def __init__(self):
        self.bank = {}

    def feed(self, buf):
        out = b""
        while len(buf) >= 8:
            fn = buf[1]
            size = 9 + buf[6] if fn == 16 and len(buf) >= 7 else 8
            if len(buf) < size:
                break
            req, rest = buf[:size], buf[size:]
            if crc16(req[:-2]) != req[-2:]:
                buf = buf[1:]  # out of step: drop a byte and look again
                continue
            buf = rest
            sid, (addr, count) = req[0], struct.unpack(">HH", req[2:6])
            if fn == 3:
                body = bytes([sid, 3, 2 * count]) + b"".join(
                    struct.pack(">H", self.bank.get(addr + i, 0)) for i in range(count))
            elif fn == 16:
                for i in range(count):
                    self.bank[addr + i] = struct.unpack(">H", req[7 + 2 * i:9 + 2 * i])[0]
                body = bytes([sid, 16]) + req[2:6]
            else:
                body = bytes([sid, fn | 0x80, 1])
            out += body + crc16(body)
            log("fn %d addr %d count %d" % (fn, addr, count), [body.hex()])
        return out, buf


QUIET = False
SILENT = False


def log(cmd, reply):
    if not QUIET:
        print("%r -> %r" % (cmd, reply), file=sys.stderr, flush=True)


def main():
    global QUIET
    ap = argparse.ArgumentParser(description="serial device stand-in on a pseudo-terminal")
    ap.add_argument("--port", default="COM7")
    ap.add_argument("--dir", default=".")
    ap.add_argument("--modbus", metavar="PORT", help="run a Modbus RTU slave on this port instead")
    ap.add_argument("--fp", action="store_true", help="serve one flow prover F with 6V firmware instead of A and B")
    ap.add_argument("--quiet", action="store_true")
    args = ap.parse_args()
    QUIET = args.quiet
    master, slave = os.openpty()
    tty.setraw(slave)  # no echo, no CR/LF translation
    link = os.path.join(args.dir, args.modbus or args.port)
    if os.path.islink(link):
        os.unlink(link)
    os.symlink(os.ttyname(slave), link)
    sim = ModbusSim() if args.modbus else LineSim(args.fp)

    def stop(*_):
        if os.path.islink(link):
            os.unlink(link)
        sys.exit(0)

    def toggle(*_):
        global SILENT
        SILENT = not SILENT
        print("silent" if SILENT else "answering", file=sys.stderr, flush=True)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    signal.signal(signal.SIGUSR1, toggle)
    if not QUIET:
        print("%s -> %s (pid %d)" % (link, os.ttyname(slave), os.getpid()), file=sys.stderr, flush=True)
    buf = b""
    while True:
        try:
            ready = select.select([master], [], [], 0.5)[0]
        except InterruptedError:
            continue
        if not ready:
            if isinstance(sim, ModbusSim):
                buf = b""  # a silent gap ends a Modbus frame
            continue
        data = os.read(master, 4096)
        if SILENT:  # a disconnected device hears nothing and says nothing
            continue
        out, buf = sim.feed(buf + data)
        if out:
            os.write(master, out)


if __name__ == "__main__":
    main()
