#!/usr/bin/env python3
"""Stand-in for the health-monitoring web server's admin.php, which can't be had here.

Serves GET /health_monitoring/admin.php?action=... on 127.0.0.1 and answers each action as
DataBaseObject parses it: a bare number, or rows each ending in '$' with columns split by '|'.
It serves one client: the last successful sign-in is the user, and what needs a user answers -100
before one. Users and experiments come from the seed file, read at start.

    python3 admin_server.py --port 18080 --db admin.db [--seed admin_seed.json]
"""
import argparse
import json
import os
import re
import sqlite3
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse

SCHEMA = """
create table if not exists users (id integer primary key, username text unique, password text);
create table if not exists experiments (id integer primary key, name text, description text);
create table if not exists servers (id integer primary key, name text, description text, url text,
    ip_address text, mac_address text);
create table if not exists sessions (id integer primary key, name text, description text,
    start_date text, stop_date text, id_experiment text, id_server text, id_subject text, note text);
create table if not exists records (id integer primary key, id_session integer, kind text, fs_timestamp text,
    fs_ms text, global_timestamp text, global_ms text, value_text text, value_double text);
create table if not exists events (id integer primary key, id_session integer, kind text, description text,
    time_stamp text, parameters text);
"""

RECORD_KINDS = {"Add_Zephyr_RR_Interval": "rr", "Add_Zephyr_Acc_Data": "acc", "Add_Zephyr_General_Data": "gen"}
EVENT_KINDS = {"Add_BaseLine_Event": "baseline", "Add_Event": "event"}


def rows(cursor):
    return "".join("|".join("" if v is None else str(v) for v in row) + "$" for row in cursor)


def seconds_of_day(stamp):
    found = re.search(r"(\d{1,2}):(\d{2}):(\d{2})", stamp or "")
    return int(found.group(1)) * 3600 + int(found.group(2)) * 60 + int(found.group(3)) if found else ""


class Admin:
    def __init__(self, db, seed):
        self.db = sqlite3.connect(db)
        self.db.executescript(SCHEMA)
        for user in seed["users"]:
            self.db.execute("insert or replace into users values (?, ?, ?)",
                            (user["id"], user["username"], user["password"]))
        for experiment in seed["experiments"]:
            self.db.execute("insert or replace into experiments values (?, ?, ?)",
                            (experiment["id"], experiment["name"], experiment["description"]))
        self.db.commit()
        self.user = None

    def insert(self, sql, values):
        cursor = self.db.execute(sql, values)
        self.db.commit()
        return cursor.lastrowid

    def answer(self, action, p):
        if action == "authentication":
            row = self.db.execute("select id from users where username=? and password=?",
                                  (p.get("username"), p.get("password"))).fetchone()
            if not row:
                return -100
            self.user = row[0]
            return self.user
        if action == "Get_ID_Server_For_MAC":
            row = self.db.execute("select id from servers where mac_address=?", (p.get("MAC_Address"),)).fetchone()
            return row[0] if row else -1
        if action == "Add_Server":
            return self.insert("insert into servers (name, description, url, ip_address, mac_address) values (?, ?, ?, ?, ?)",
                               (p.get("Name"), p.get("Description"), p.get("URL"), p.get("IP_Address"), p.get("MAC_Address")))
        if action == "Get_Experimets_TXT":
            return rows(self.db.execute("select id, name, description from experiments order by id"))
        if self.user is None:
            return -100
        if action == "Create_Old_Session":
            return self.insert("insert into sessions (name, description, start_date, stop_date, id_experiment, id_server, id_subject, note)"
                               " values (?, ?, ?, ?, ?, ?, ?, ?)",
                               (p.get("Name"), p.get("Description"), p.get("Start_Date"), p.get("Stop_Date"),
                                p.get("ID_Experiment"), p.get("ID_Server"), p.get("ID_Subject"), p.get("Note")))
        if action == "Close_Session":
            changed = self.db.execute("update sessions set stop_date=? where id=?", (p.get("Stop_Date"), p.get("ID_Session"))).rowcount
            self.db.commit()
            return p.get("ID_Session") if changed else -1
        if action in RECORD_KINDS:
            return self.insert("insert into records (id_session, kind, fs_timestamp, fs_ms, global_timestamp, global_ms, value_text, value_double)"
                               " values (?, ?, ?, ?, ?, ?, ?, ?)",
                               (p.get("ID_Session"), RECORD_KINDS[action], p.get("FS_Timestamp"), p.get("FS_ms"),
                                p.get("Global_Timestamp"), p.get("Gloal_ms"), p.get("RR_intervals"), p.get("Average_HR")))
        if action in EVENT_KINDS:
            return self.insert("insert into events (id_session, kind, description, time_stamp, parameters) values (?, ?, ?, ?, ?)",
                               (p.get("ID_Session"), EVENT_KINDS[action], p.get("Description"), p.get("Time_stamp"), p.get("Parameters")))
        if action == "Get_User_Sessions_TXT":
            return rows(self.db.execute("select id, name, description, start_date, stop_date, note from sessions where id_subject=? order by id",
                                        (str(self.user),)))
        if action == "Get_Session_RR_Intervals_TXT":
            return rows(self.db.execute("select fs_timestamp, fs_ms, global_timestamp, global_ms, value_text, value_double from records"
                                        " where id_session=? and kind='rr' order by id", (p.get("ID_Session"),)))
        if action == "Get_Session_Events_TXT":
            found = self.db.execute("select time_stamp, description from events where id_session=? order by id", (p.get("ID_Session"),))
            return rows((stamp, description, seconds_of_day(stamp)) for stamp, description in found)
        return None


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=18080)
    parser.add_argument("--db", default="admin.db")
    parser.add_argument("--seed", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "admin_seed.json"))
    args = parser.parse_args()
    with open(args.seed) as seed:
        admin = Admin(args.db, json.load(seed))

    class Handler(BaseHTTPRequestHandler):
        def do_GET(self):
            url = urlparse(self.path)
            params = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
            body = admin.answer(params.get("action"), params) if url.path == "/health_monitoring/admin.php" else None
            self.send_response(404 if body is None else 200)
            self.send_header("Content-Type", "text/plain; charset=utf-8")
            self.end_headers()
            self.wfile.write(str("Not found" if body is None else body).encode("utf-8"))

        def log_message(self, *args):
            pass

    HTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
