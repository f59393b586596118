#!/usr/bin/env python3
# Stand-in file server ("fserve") for trying Spider's file-server part by hand. Not part of the
# program: a peer that cannot be had from a package registry. Written from FServeBrowser.cs and the
# ad formats of FServeManager.Types.cs, not from any published file server.
#
# It connects to an IRC server, joins a channel and advertises itself there in one of the ad
# formats the program parses. Its trigger (a CTCP for the "bracketed" and "parenthesized"
# formats, "!<nick>" said in the channel for the "channel" format) is answered with a DCC CHAT
# offer. Over that chat it serves a real directory with the commands FServeBrowser sends:
#   dir      "[\path\*.*]", one line per folder, "name  size" per file, "End of list ..."
#            (with --page N, N lines at a time, each page but the last ending in the prompt
#            "['C' for more, 'S' to stop]"; "c" sends the next page, "s" drops the rest)
#   cd X     "[\path]" on arrival, "Invalid folder." otherwise (names match ignoring case)
#   cd ..    one folder up, "[\path]"
#   get F    "Sending F." and a DCC SEND, or "Queuing F. ... queue slot #N, ..." when all
#            send slots are busy (the file follows when a slot is free)
#   quit     ends the chat
# Chat lines end in "\n" alone. DCC RESUME is answered with DCC ACCEPT.
#
#   python3 stubs/fserve_standin.py --server 127.0.0.1 --port 16667 --channel '#files' \
#       --nick FileStash --root /some/dir [--format bracketed|parenthesized|channel]

import argparse
import os
import socket
import struct
import sys
import threading
import time


def long_ip(ip):
    return struct.unpack("!I", socket.inet_aton(ip))[0]


def size_text(n):
    if n < 1024:
        return "%d b" % n
    if n < 1024 * 1024:
        return "%d kb" % (n // 1024)
    return "%.1f mb" % (n / (1024.0 * 1024.0))


class FServe:
    def __init__(self, a):
        self.a = a
        self.root = os.path.abspath(a.root)
        self.lock = threading.Lock()
        self.sock = None
        self.active_sends = 0
        self.queue = []          # (nick, path)
        self.offers = {}         # port -> [path, start offset]

    # ---- IRC ------------------------------------------------------------
    def send(self, line):
        with self.lock:
            self.sock.sendall((line + "\r\n").encode("utf-8"))

    def ad(self):
        a = self.a
        sends = "%d/%d" % (self.active_sends, a.sends)
        queues = "%d/%d" % (len(self.queue), a.queues)
        if a.format == "bracketed":
            return ("[Fserve Active] - Trigger:[/ctcp %s %s] - Users:[0/5] - Sends:[%s] - "
                    "Queues:[%s] - Note:[%s]" % (a.nick, a.trigger, sends, queues, a.note))
        if a.format == "parenthesized":
            return ("(FServe Online) Trigger:(/ctcp %s %s) Sends:(%s) Queues:(%s) Message:(%s)"
                    % (a.nick, a.trigger, sends, queues, a.note))
        return ("File Server Online Triggers:( !%s ) Sends:( %s ) Queues:( %s ) Note:( %s )"
                % (a.nick, sends, queues, a.note))

    def advertise(self):
        while True:
            self.send("PRIVMSG %s :%s" % (self.a.channel, self.ad()))
            time.sleep(self.a.interval)

    def run(self):
        a = self.a
        self.sock = socket.create_connection((a.server, a.port))
        self.send("NICK " + a.nick)
        self.send("USER %s 0 * :stand-in file server" % a.nick)
        buf = b""
        while True:
            data = self.sock.recv(4096)
            if not data:
                print("IRC connection closed")
                return
            buf += data
            while b"\n" in buf:
                raw, buf = buf.split(b"\n", 1)
                self.line(raw.decode("utf-8", "replace").rstrip("\r"))

    def line(self, line):
        print("<- " + line)
        parts = line.split(" ")
        if parts[0] == "PING":
            self.send("PONG " + " ".join(parts[1:]))
            return
        if len(parts) < 2:
            return
        if parts[1] == "001":
            self.send("JOIN " + self.a.channel)
        elif parts[1] == "433":
            self.a.nick += "_"
            self.send("NICK " + self.a.nick)
        elif parts[1] == "JOIN" and parts[0][1:].split("!")[0] == self.a.nick:
            t = threading.Thread(target=self.advertise)
            t.daemon = True
            t.start()
        elif parts[1] == "PRIVMSG" and len(parts) >= 4:
            nick = parts[0][1:].split("!")[0]
            target = parts[2]
            text = line.split(" :", 1)[1] if " :" in line else ""
            ctcp = text.startswith("\x01") and text.endswith("\x01") and len(text) > 1
            if ctcp:
                self.ctcp(nick, text.strip("\x01"))
            elif self.a.format == "channel" and target.lower() == self.a.channel.lower() \
                    and text.strip().lower() == ("!" + self.a.nick).lower():
                self.offer_chat(nick)

    def ctcp(self, nick, text):
        words = text.split(" ")
        if self.a.format != "channel" and text.strip().lower() == self.a.trigger.lower():
            self.offer_chat(nick)
        elif words[0] == "DCC" and len(words) >= 5 and words[1] == "RESUME":
            port = int(words[-2])
            pos = int(words[-1])
            offer = self.offers.get(port)
            if offer is not None:
                offer[1] = pos
                self.send("PRIVMSG %s :\x01DCC ACCEPT %s %d %d\x01" % (nick, " ".join(words[2:-2]), port, pos))

    def listener(self):
        ls = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
        ls.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        ls.bind((self.a.ip, 0))
        ls.listen(1)
        ls.settimeout(120)
        return ls, ls.getsockname()[1]

    # ---- DCC CHAT -------------------------------------------------------
    def offer_chat(self, nick):
        ls, port = self.listener()
        t = threading.Thread(target=self.chat, args=(nick, ls))
        t.daemon = True
        t.start()
        self.send("PRIVMSG %s :\x01DCC CHAT chat %d %d\x01" % (nick, long_ip(self.a.ip), port))

    def chat(self, nick, ls):
        try:
            c, _ = ls.accept()
        except socket.timeout:
            ls.close()
            return
        ls.close()
        session = Session(self, nick, c)
        session.run()

    # ---- DCC SEND -------------------------------------------------------
    def request(self, nick, path):
        """Returns the slot the file was queued in, or 0 when it is sent now."""
        with self.lock:
            if self.active_sends < self.a.sends:
                self.active_sends += 1
                slot = 0
            else:
                self.queue.append((nick, path))
                slot = len(self.queue)
        if slot == 0:
            self.offer_send(nick, path)
        return slot

    def offer_send(self, nick, path):
        ls, port = self.listener()
        self.offers[port] = [path, 0]
        t = threading.Thread(target=self.send_file, args=(ls, port))
        t.daemon = True
        t.start()
        name = os.path.basename(path).replace(" ", "_")
        self.send("PRIVMSG %s :\x01DCC SEND %s %d %d %d\x01"
                  % (nick, name, long_ip(self.a.ip), port, os.path.getsize(path)))

    def send_file(self, ls, port):
        try:
            c, _ = ls.accept()
            path, pos = self.offers.pop(port)
            with open(path, "rb") as f:
                f.seek(pos)
                while True:
                    block = f.read(8192)
                    if not block:
                        break
                    c.sendall(block)
                    time.sleep(self.a.delay)
            # the receiver acknowledges and closes once it has the whole file
            c.settimeout(30)
            try:
                while c.recv(4096):
                    pass
            except socket.timeout:
                pass
            c.close()
            print("sent " + path)
        except Exception as ex:
            print("send failed: %s" % ex)
        finally:
            ls.close()
            nxt = None
            with self.lock:
                self.active_sends -= 1
                if self.queue:
                    nxt = self.queue.pop(0)
                    self.active_sends += 1
            if nxt is not None:
                self.offer_send(nxt[0], nxt[1])


class Session:
    """One DCC CHAT browsing session over the served directory."""

    def __init__(self, fserve, nick, sock):
        self.fs = fserve
        self.nick = nick
        self.sock = sock
        self.parts = []          # folder names below the root, as on disk
        self.more = []           # listing lines not yet sent (--page)

    def say(self, text):
        self.sock.sendall((text + "\n").encode("utf-8"))

    def path(self):
        return os.path.join(self.fs.root, *self.parts)

    def shown(self):
        return "\\" + "\\".join(self.parts)

    def run(self):
        self.say("Welcome to %s's file server." % self.fs.a.nick)
        self.say("Commands: dir, cd <folder>, cd .., get <file>, quit")
        self.say("[%s]" % self.shown())
        buf = b""
        while True:
            try:
                data = self.sock.recv(4096)
            except OSError:
                break
            if not data:
                break
            buf += data
            while b"\n" in buf:
                raw, buf = buf.split(b"\n", 1)
                if not self.command(raw.decode("utf-8", "replace").strip("\r").strip()):
                    self.sock.close()
                    return
        self.sock.close()

    def entry(self, name, want_dir):
        for e in os.listdir(self.path()):
            full = os.path.join(self.path(), e)
            if e.lower() == name.lower() and os.path.isdir(full) == want_dir:
                return e
        return None

    def page(self):
        n = self.fs.a.page or len(self.more)
        out, self.more = self.more[:n], self.more[n:]
        if self.more:
            out.append("['C' for more, 'S' to stop]")
        if out:
            self.sock.sendall(("\n".join(out) + "\n").encode("utf-8"))

    def command(self, text):
        print("chat %s: %s" % (self.nick, text))
        low = text.lower()
        if low == "dir" or low == "ls":
            entries = sorted(os.listdir(self.path()), key=str.lower)
            dirs = [e for e in entries if os.path.isdir(os.path.join(self.path(), e))]
            files = [e for e in entries if os.path.isfile(os.path.join(self.path(), e))]
            lines = ["[%s\\*.*]" % ("" if not self.parts else self.shown())]
            lines += dirs
            lines += ["%s  %s" % (f, size_text(os.path.getsize(os.path.join(self.path(), f)))) for f in files]
            lines.append("End of list: %d folders, %d files." % (len(dirs), len(files)))
            self.more = lines
            self.page()
        elif low in ("c", "s") and self.more:
            if low == "s":
                self.more = []
            self.page()
        elif low == "cd .." or low == "cd..":
            if self.parts:
                self.parts.pop()
            self.say("[%s]" % self.shown())
        elif low.startswith("cd "):
            name = self.entry(text[3:].strip(), True)
            if name is None:
                self.say("Invalid folder.")
            else:
                self.parts.append(name)
                self.say("[%s]" % self.shown())
        elif low.startswith("get "):
            name = self.entry(text[4:].strip(), False)
            if name is None:
                self.say("No such file: %s" % text[4:].strip())
            else:
                slot = self.fs.request(self.nick, os.path.join(self.path(), name))
                if slot == 0:
                    self.say("Sending %s." % name)
                else:
                    self.say("Queuing %s. It has been placed in queue slot #%d, it will send when a send slot is free." % (name, slot))
        elif low in ("quit", "exit", "bye"):
            self.say("Goodbye.")
            return False
        elif text:
            self.say("Unknown command: %s" % text)
        return True


def main():
    p = argparse.ArgumentParser(description="Stand-in file server for trying Spider by hand.")
    p.add_argument("--server", default="127.0.0.1")
    p.add_argument("--port", type=int, default=6667)
    p.add_argument("--nick", default="FileStash")
    p.add_argument("--channel", default="#files")
    p.add_argument("--root", required=True, help="directory to serve")
    p.add_argument("--format", default="bracketed", choices=["bracketed", "parenthesized", "channel"])
    p.add_argument("--trigger", default="files", help="CTCP word of the trigger")
    p.add_argument("--note", default="stand-in file server")
    p.add_argument("--ip", default="127.0.0.1", help="address offered in DCC CHAT and SEND")
    p.add_argument("--sends", type=int, default=1)
    p.add_argument("--queues", type=int, default=5)
    p.add_argument("--interval", type=int, default=30, help="seconds between ads")
    p.add_argument("--page", type=int, default=0, help="listing lines per page (0: no pages)")
    p.add_argument("--delay", type=float, default=0, help="seconds between 8 KB blocks of a send (keeps its slot busy)")
    a = p.parse_args()
    if not os.path.isdir(a.root):
        sys.exit("no such directory: " + a.root)
    FServe(a).run()


if __name__ == "__main__":
    main()
