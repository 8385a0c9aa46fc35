-- Workstations (TerminalDAO) and their per-terminal settings (val2 … val5).
CREATE TABLE IF NOT EXISTS terminals (
    id serial PRIMARY KEY,
    hwk_id integer NOT NULL DEFAULT 0,
    org_id integer NOT NULL DEFAULT 0,
    office_id integer NOT NULL DEFAULT 0,
    room_id integer,
    value text NOT NULL DEFAULT '',
    serialnumber text NOT NULL DEFAULT '',
    status integer NOT NULL DEFAULT 1,
    lastip text NOT NULL DEFAULT '',
    lastlogged timestamp NOT NULL DEFAULT localtimestamp,
    isserver smallint NOT NULL DEFAULT 0,
    sigi text NOT NULL DEFAULT '',
    modrights text NOT NULL DEFAULT '',
    val2 text NOT NULL DEFAULT '',
    val3 text NOT NULL DEFAULT '',
    val4 text NOT NULL DEFAULT '',
    val5 text NOT NULL DEFAULT '',
    val6 text NOT NULL DEFAULT '',
    txlog boolean NOT NULL DEFAULT false
);
