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

-- An id below 1 registers a workstation and returns its new id; any other id updates it (the
-- room, rights, signature, settings and name have calls of their own).
CREATE OR REPLACE FUNCTION terminalsave(hwk_id integer, org_id integer, office_id integer, value text, serialnumber text, status integer,
    lastip text, lastlogged timestamp, isserver boolean, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO terminals (hwk_id, org_id, office_id, value, serialnumber, status, lastip, lastlogged, isserver)
        VALUES (hwk_id, org_id, office_id, value, serialnumber, status, lastip, lastlogged, isserver::integer)
        RETURNING terminals.id INTO id;
    ELSE
        UPDATE terminals t SET hwk_id = hwk_id, org_id = org_id, office_id = office_id, value = value, serialnumber = serialnumber,
            status = status, lastip = lastip, lastlogged = lastlogged, isserver = isserver::integer
        WHERE t.id = id;
    END IF;
END $$;
