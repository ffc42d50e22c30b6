CREATE TABLE IF NOT EXISTS user (
    userid INTEGER,
    email TEXT,
    pwd TEXT,
    macaddress TEXT,
    sort TEXT,
    improve_time TEXT
);
CREATE TABLE IF NOT EXISTS wr_sucai_local (
    sc_id INTEGER PRIMARY KEY AUTOINCREMENT,
    content TEXT,
    creater_id INTEGER DEFAULT 0,
    create_time TEXT,
    sort_name TEXT,
    total_like INTEGER DEFAULT 0
);
CREATE TABLE IF NOT EXISTS wr_fanwen_local (
    fw_id INTEGER PRIMARY KEY AUTOINCREMENT,
    title TEXT,
    content TEXT,
    content_rtf TEXT,
    md5 TEXT,
    creater_id INTEGER DEFAULT 0,
    create_time TEXT
);
CREATE TABLE IF NOT EXISTS wr_worklist (
    list_id INTEGER PRIMARY KEY AUTOINCREMENT,
    title TEXT,
    content TEXT,
    is_done INTEGER DEFAULT 0,
    is_save INTEGER DEFAULT 0,
    done_time TEXT
);
