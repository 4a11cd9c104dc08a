-- Schema of the GDEOBI database (guest orders, extensions, call records, database version).
CREATE TABLE TabAuftraege (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Typ INTEGER,
    Nst INTEGER,
    GastName TEXT,
    W_Zeit TEXT,
    Para_1 TEXT,
    Para_2 TEXT,
    Para_3 TEXT,
    Para_4 TEXT
);
CREATE TABLE TabelleNst (
    Nst INTEGER PRIMARY KEY,
    Name TEXT,
    Kostenstelle INTEGER,
    Gast BOOLEAN,
    KostenPP DOUBLE,
    RufUntrdr INTEGER,
    GesKosten DOUBLE,
    Einheiten INTEGER,
    CheckIn TEXT,
    CheckOut TEXT,
    LastCheckOut TEXT,
    Eingecheckt BOOLEAN,
    Weckzeit TEXT,
    WR_Meldung TEXT,
    W_Aktuell BOOLEAN,
    Amtsberechtigung TEXT,
    DIDRTR TEXT,
    ZiZustand TEXT,
    TelZustand TEXT
);
CREATE TABLE TabelleGsp (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Nst INTEGER,
    Wann TEXT,
    Dauer TEXT,
    Rufnummer TEXT,
    Kosten TEXT,
    Typ INTEGER
);
CREATE TABLE Tab_Version (
    Version INTEGER,
    Datum TEXT
);
