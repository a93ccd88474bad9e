#!/usr/bin/env python3
"""Stand-in for the game: writes the files the game leaves in its folder (config.dat, stat.dat and
replay/system/best_<name>.dat) for one player, so that the tool can be tried from its start.

usage: game.py FOLDER NAME SCORE   (NAME: up to 4 ASCII characters)
"""
import os, random, struct, sys

folder, name, score = sys.argv[1], sys.argv[2].encode("ascii"), int(sys.argv[3])
os.makedirs(os.path.join(folder, "replay", "system"), exist_ok=True)
key = random.getrandbits(31)

# config.dat, 264 bytes: the game's default settings.
config = struct.pack("<iI3sxi4si", 1, 0, b"\1\0\10", 256, name, 0) + name.ljust(16, b"\0") + bytes(64)
config += struct.pack("<5i", 0, 0, 0, 0, 1) + struct.pack("<7i", *range(7)) * 2
config += struct.pack("<14i", 200, 208, 203, 205, 44, 45, 46, 17, 31, 30, 32, 36, 37, 38)
config += struct.pack("<7i", 0, 1, 1, 1, 1, 0, 1)
# stat.dat, 76 bytes: key, best score, best replay name, counters, one-time pass, sent flag (0: not sent).
stat = struct.pack("<Ii16s3iI32si", key, score, name, 9, 3, 1, 600, b"", 0)
# The best replay's 44-byte header: mode 0, replay version 6, its key the score XOR the stat key.
replay = struct.pack("<4sI4sc3siIIiiii", b"RPLY", 6, name, b"\0", b"\1\0\10", score,
                     random.getrandbits(32), score ^ key, 9, 3, 5, 0)

for path, data in (("config.dat", config), ("stat.dat", stat),
                   (os.path.join("replay", "system", "best_%s.dat" % name.decode()), replay)):
    with open(os.path.join(folder, path), "wb") as f:
        f.write(data)
