# Stand-in for an original Xbox running a dashboard FTP server (Avalaunch by
# default, XBMC or UnleashX on request), for trying and testing WELSANO#
# without a real Xbox. It answers only from its root folder, which holds one
# folder per Xbox drive (C:, E:, F:, G:, Z:), so "/E:/UDATA" and "E:\UDATA"
# both mean ROOT/E:/UDATA. Launch/shutdown/reboot/... actions are printed.
#
# Usage: /usr/bin/python3 stubs/xbox/xbox.py --root DIR [--host 127.0.0.1]
#        [--port 21] [--user xbox] [--password xbox]
#        [--dashboard avalaunch|xbmc|unleashx]
# (Needs Debian's python3-pyftpdlib; --port 0 picks a free port.)

import argparse, logging, os, re, shutil, signal, socket, struct, sys
import threading, zipfile
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.filesystems import AbstractedFS
from pyftpdlib.handlers import FTPHandler, BufferedIteratorProducer
from pyftpdlib.servers import FTPServer

MB = 1024 * 1024
CAPACITY = {'C:': 500 * MB, 'E:': 5261334937, 'F:': 8 * 1024 * MB,
            'G:': 120 * 1024 * MB, 'Z:': 750 * MB}
CLUSTER = 16384
SYST = {'avalaunch': 'UNIX emulation by Avalaunch',
        'xbmc': 'UNIX emulated by XBMC', 'unleashx': 'UNIX emulated by UnleashX'}
# SITE subcommand -> (dashboards offering it: a=Avalaunch x=XBMC u=UnleashX,
#                     argument: True needed, None optional)
SITE_CMDS = {
    'TITLES': ('a', True), 'FREEROOTSPACEENABLE': ('a', None),
    'FREEROOTSPACEDISABLE': ('a', None), 'FREESPACE': ('u', True),
    'DIRFREESPACE': ('x', None), 'TITLEIMAGES': ('a', None),
    'DELTREE': ('a', True), 'XBERENAME': ('a', True), 'LAUNCH': ('au', True),
    'RUNXBE': ('x', True), 'RUNSCRIPT': ('x', True), 'SHUTDOWN': ('axu', None),
    'REBOOT': ('axu', None), 'REFRESH': ('a', None), 'BOOST': ('a', True)}

_print_lock = threading.Lock()


def say(line):
    with _print_lock:
        print(line, flush=True)


def used_bytes(path):
    """Total size, cluster space, folder count and file count under path."""
    size = space = folders = files = 0
    for top, dirs, names in os.walk(path):
        folders += len(dirs)
        for n in names:
            s = os.path.getsize(os.path.join(top, n))
            size += s
            space += -(-s // CLUSTER) * CLUSTER
            files += 1
    return size, space, folders, files


def read_cert(path):
    """Return (certificate offset, title id, title name, region) of an XBE."""
    with open(path, 'rb') as f:
        f.seek(0x104)
        base = struct.unpack('<I', f.read(4))[0]
        f.seek(0x118)
        cert = struct.unpack('<I', f.read(4))[0] - base
        f.seek(cert)
        c = f.read(0xA4)
    tid, = struct.unpack_from('<I', c, 0x08)
    name = c[0x0C:0x5C].decode('utf-16-le', 'replace').split('\0')[0]
    region, = struct.unpack_from('<I', c, 0xA0)
    return cert, tid, name, region


class XboxFS(AbstractedFS):
    """Backslashes are separators; a leading drive ("E:/x") is absolute."""

    def ftpnorm(self, ftppath):
        p = ftppath.replace('\\', '/')
        m = re.match(r'/?([A-Za-z]):(?=/|$)', p)
        if m:
            p = '/' + m.group(1).upper() + ':' + p[m.end():]
        return AbstractedFS.ftpnorm(self, p)


class XboxHandler(FTPHandler):
    abstracted_fs = XboxFS
    auth_failed_timeout = 0
    dashboard = 'avalaunch'

    def __init__(self, *args, **kwargs):
        FTPHandler.__init__(self, *args, **kwargs)
        self.freeroot = False
        self.boost = None

    def on_login(self, username):
        self.freeroot = False
        self.boost = None

    # --- helpers
    def xpath(self, arg):
        """Xbox path from the client -> real path, or None outside root."""
        path = self.fs.ftp2fs(arg or '/')
        return path if self.fs.validpath(path) else None

    def free(self, drive):
        path = os.path.join(self.fs.root, drive)
        return max(0, CAPACITY.get(drive, 0) - used_bytes(path)[0])

    def drives(self):
        return sorted(d for d in os.listdir(self.fs.root)
                      if re.match(r'^[A-Z]:$', d) and
                      os.path.isdir(os.path.join(self.fs.root, d)))

    # --- plain commands with a dashboard flavour
    def ftp_SYST(self, line):
        self.respond('215 ' + SYST[self.dashboard])

    def ftp_LIST(self, path):
        if not (self.freeroot and os.path.normpath(path) ==
                os.path.normpath(self.fs.root)):
            return FTPHandler.ftp_LIST(self, path)
        # One line per drive; split(' ') gives token 24 = drive, 26 = free MB
        # and a plain ls parser sees a folder named like the drive.
        lines = [('drwxrwxrwx' + ' ' * 23 + '1 %s  %d 0 Jan 01 00:00 %s\r\n'
                  % (d, self.free(d) // MB, d)).encode() for d in self.drives()]
        self.push_dtp_data(BufferedIteratorProducer(iter(lines)),
                           isproducer=True, cmd='LIST')
        return path

    # --- Avalaunch
    def ftp_SITE_TITLES(self, arg):
        top = self.xpath(arg)
        if top is None or not os.path.isdir(top):
            return self.respond('550 No such directory')
        prefix = arg if arg.endswith(('/', '\\')) else arg + '/'
        out = []
        for game in sorted(os.listdir(top)):
            gdir = os.path.join(top, game)
            if not os.path.isdir(gdir):
                continue
            xbe = [n for n in os.listdir(gdir) if n.lower() == 'default.xbe']
            if not xbe:
                continue
            try:
                _, tid, name, region = read_cert(os.path.join(gdir, xbe[0]))
            except (OSError, struct.error):
                tid, name, region = 0, game, 0
            size, space, folders, files = used_bytes(gdir)
            fields = [prefix + game + '/' + xbe[0], name, size, space,
                      '%08x' % tid, folders, files, 0, region]
            out.append('200-' + '\t'.join(str(f) for f in fields))
        out.append('200 %d titles' % len(out))
        self.respond('\r\n'.join(out))

    def ftp_SITE_FREEROOTSPACEENABLE(self, arg, on=True):
        self.freeroot = on
        self.respond('200 Free root space %s' % ('on' if on else 'off'))

    def ftp_SITE_FREEROOTSPACEDISABLE(self, arg):
        self.ftp_SITE_FREEROOTSPACEENABLE(arg, False)

    def ftp_SITE_TITLEIMAGES(self, arg):
        tdata = os.path.join(self.fs.root, 'E:', 'TDATA')
        zdir = os.path.join(self.fs.root, 'Z:')
        os.makedirs(zdir, exist_ok=True)
        count = 0
        with zipfile.ZipFile(os.path.join(zdir, 'titleimage.zip'), 'w',
                             zipfile.ZIP_DEFLATED) as z:
            if os.path.isdir(tdata):
                for tid in sorted(os.listdir(tdata)):
                    bmp = os.path.join(tdata, tid, 'TitleImage.bmp')
                    if os.path.isfile(bmp):
                        z.write(bmp, tid + '.bmp')
                        count += 1
        self.respond('200 %d title images in Z:/titleimage.zip' % count)

    def ftp_SITE_DELTREE(self, arg):
        path = self.xpath(arg.rstrip(' /\\'))
        if path is None or path == os.path.normpath(self.fs.root) or \
                not os.path.lexists(path):
            return self.respond('550 No such file or directory')
        try:
            if os.path.isdir(path) and not os.path.islink(path):
                shutil.rmtree(path)
            else:
                os.remove(path)
        except OSError as e:
            return self.respond('550 %s' % e.strerror)
        self.respond('200 Deleted')

    def ftp_SITE_XBERENAME(self, arg):
        m = re.match(r'\s*"([^"]+)"\s*(.*)$', arg)
        if not m or not m.group(2).strip():
            return self.respond('501 Syntax: SITE XBERENAME "<xbe>" <name>')
        path = self.xpath(m.group(1))
        if path is None or not os.path.isfile(path):
            return self.respond('550 No such file')
        name = m.group(2).strip()[:40].encode('utf-16-le').ljust(80, b'\0')
        try:
            cert = read_cert(path)[0]
            with open(path, 'r+b') as f:
                f.seek(cert + 0x0C)
                f.write(name)
        except (OSError, struct.error) as e:
            return self.respond('550 Cannot rename: %s' % e)
        self.respond('200 Title renamed')

    def ftp_SITE_BOOST(self, arg):
        word = arg.split(' ')[0].upper()
        rest = arg[len(word) + 1:]
        if word == 'SUPPORTED':
            return self.respond('200 Boost supported')
        if word == 'START' and rest.upper().startswith('UPLOAD '):
            try:
                n = int(rest[7:].strip())
            except ValueError:
                return self.respond('501 Bad entry count')
            self.boost = {'n': n, 'count': 0, 'dir': None, 'files': []}
            return self.respond('200 Boost upload of %d entries' % n)
        b = self.boost
        if word in ('ENTRY', 'GO') and b is None:
            return self.respond('503 SITE BOOST START UPLOAD first')
        if word == 'ENTRY':
            if b['count'] >= b['n']:
                return self.respond('501 Too many entries')
            kind, _, value = rest.partition(',')
            if kind.upper() == 'D' and value:
                path = self.xpath(value)
                if path is None:
                    return self.respond('550 Bad folder')
                os.makedirs(path, exist_ok=True)
                b['dir'] = path
            elif kind.upper() == 'F' and b['dir'] and ',' in value:
                name, _, size = value.rpartition(',')
                if not size.isdigit() or name in ('', '.', '..') or \
                        re.search(r'[/\\]', name):
                    return self.respond('501 Bad file entry')
                b['files'].append((os.path.join(b['dir'], name), int(size)))
            else:
                return self.respond('501 Bad entry')
            b['count'] += 1
            return self.respond('200 Entry %d of %d' % (b['count'], b['n']))
        if word == 'GO':
            if b['count'] < b['n']:
                return self.respond('501 Only %d of %d entries' %
                                    (b['count'], b['n']))
            self.boost = None
            lsock = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
            lsock.bind((self.socket.getsockname()[0], 0))
            lsock.listen(1)
            threading.Thread(target=boost_receive, args=(lsock, b['files']),
                             daemon=True).start()
            return self.respond('200 %d' % lsock.getsockname()[1])
        self.respond('501 Unknown SITE BOOST command')

    # --- launching and power (all or some dashboards)
    def launch(self, action, arg):
        path = self.xpath(arg)
        if path is None or not os.path.isfile(path):
            return self.respond('550 No such file')
        say('%s %s' % (action, arg))
        self.respond('200 %s %s' % (action, arg))

    def ftp_SITE_LAUNCH(self, arg):
        self.launch('LAUNCH', arg)

    def ftp_SITE_RUNXBE(self, arg):
        self.launch('RUNXBE', arg)

    def ftp_SITE_RUNSCRIPT(self, arg):
        self.launch('RUNSCRIPT', arg)

    def ftp_SITE_SHUTDOWN(self, arg):
        say('SHUTDOWN')
        self.respond('200 SHUTDOWN')

    def ftp_SITE_REBOOT(self, arg):
        say('REBOOT')
        self.respond('200 REBOOT')

    def ftp_SITE_REFRESH(self, arg):
        say('REFRESH')
        self.respond('200 REFRESH')

    # --- free space (UnleashX, XBMC)
    def ftp_SITE_FREESPACE(self, arg):
        drive = arg.strip().rstrip(':/\\').upper() + ':'
        if not re.match(r'^[A-Z]:$', drive) or not os.path.isdir(
                os.path.join(self.fs.root, drive)):
            return self.respond('550 No such drive')
        self.respond('200 %d' % self.free(drive))

    def ftp_SITE_DIRFREESPACE(self, arg):
        mb = [self.free(d) // MB for d in ('C:', 'E:', 'F:', 'G:')]
        self.respond('200 Free space on C: %d MB, E: %d MB, F: %d MB, '
                     'G: %d MB.' % tuple(mb))


def boost_receive(lsock, files):
    """Accept one connection carrying the files back to back, then QUIT."""
    done = 0
    try:
        lsock.settimeout(120)
        conn, _ = lsock.accept()
        with conn:
            conn.settimeout(120)
            for path, size in files:
                with open(path, 'wb') as f:
                    left = size
                    while left:
                        chunk = conn.recv(min(left, 65536))
                        if not chunk:
                            raise EOFError('connection closed early')
                        f.write(chunk)
                        left -= len(chunk)
                done += 1
            tail = b''
            while len(tail) < 4:
                chunk = conn.recv(4 - len(tail))
                if not chunk:
                    break
                tail += chunk
        say('BOOST %d files' % done)
    except (OSError, EOFError) as e:
        say('BOOST failed after %d files: %s' % (done, e))
    finally:
        lsock.close()


def main():
    ap = argparse.ArgumentParser(description='Stand-in Xbox FTP server')
    ap.add_argument('--root', required=True)
    ap.add_argument('--host', default='127.0.0.1')
    ap.add_argument('--port', type=int, default=21)
    ap.add_argument('--user', default='xbox')
    ap.add_argument('--password', default='xbox')
    ap.add_argument('--dashboard', default='avalaunch', choices=sorted(SYST))
    opts = ap.parse_args()

    logging.basicConfig(level=logging.WARNING)
    root = os.path.abspath(opts.root)
    for drive in CAPACITY:
        os.makedirs(os.path.join(root, drive), exist_ok=True)

    authorizer = DummyAuthorizer()
    authorizer.add_user(opts.user, opts.password, root, perm='elradfmwMT')
    cmds = dict(FTPHandler.proto_cmds)
    letter = opts.dashboard[0]
    for name, (boards, arg) in SITE_CMDS.items():
        if letter in boards:
            cmds['SITE ' + name] = dict(
                perm=None, auth=True, arg=arg,
                help='Syntax: SITE %s%s' % (name, ' <arg>' if arg else ''))
    XboxHandler.proto_cmds = cmds
    XboxHandler.dashboard = opts.dashboard
    XboxHandler.authorizer = authorizer
    XboxHandler.banner = 'Xbox stand-in (%s) ready.' % opts.dashboard

    server = FTPServer((opts.host, opts.port), XboxHandler)
    say('listening on %s:%d' % server.address[:2])
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    server.serve_forever(handle_exit=True)


if __name__ == '__main__':
    main()
