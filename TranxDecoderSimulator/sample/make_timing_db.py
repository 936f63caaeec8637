#!/usr/bin/env python3
"""Makes the sample race database timing.db3 from timing.sql beside this script.

Usage: python3 make_timing_db.py [PATH]  (default: ~/.config/ObriNo/Sample/timing.db3, the folder
the race simulator searches on Mono; on Windows put it under %APPDATA%\\ObriNo\\).
"""
import os, sqlite3, sys

path = sys.argv[1] if len(sys.argv) > 1 else os.path.expanduser('~/.config/ObriNo/Sample/timing.db3')
os.makedirs(os.path.dirname(os.path.abspath(path)), exist_ok=True)
if os.path.exists(path):
    os.remove(path)
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'timing.sql')) as sql, sqlite3.connect(path) as db:
    db.executescript(sql.read())
print(path)
