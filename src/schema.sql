CREATE TABLE sessions (
    id_local INTEGER PRIMARY KEY,
    name TEXT,
    start_date TEXT,
    stop_date TEXT,
    experiment TEXT,
    server TEXT,
    subject TEXT,
    note TEXT,
    id_global INTEGER,
    uploaded INTEGER
);
CREATE TABLE records (
    id INTEGER PRIMARY KEY,
    TS_local TEXT,
    ms_local TEXT,
    TS_global TEXT,
    ms_global TEXT,
    Value_text TEXT,
    Value_double TEXT,
    id_session_local INTEGER,
    id_session_global INTEGER,
    uploaded INTEGER,
    id_signal INTEGER
);
CREATE TABLE events (
    id INTEGER PRIMARY KEY,
    IDSess_local INTEGER,
    IDSess_global INTEGER,
    Description TEXT,
    Timestamp TEXT,
    Parameters TEXT,
    uploaded INTEGER
);
