-- The application log (LogDAO).
CREATE TABLE IF NOT EXISTS logs (
    id serial PRIMARY KEY,
    cus_id integer,
    org_id integer,
    off_id integer,
    ter_id integer,
    srvr_id integer,
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    typ integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    info text NOT NULL DEFAULT '',
    val text NOT NULL DEFAULT ''
);

-- An id below 1 adds an entry stamped with the current time and returns its id; any other id
-- updates that entry.
CREATE OR REPLACE FUNCTION logsave(cus_id integer, org_id integer, off_id integer, ter_id integer, srvr_id integer, typ integer, info text, val text, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO logs (cus_id, org_id, off_id, ter_id, srvr_id, typ, info, val, status)
        VALUES (cus_id, org_id, off_id, ter_id, srvr_id, typ, info, val, status)
        RETURNING logs.id INTO id;
    ELSE
        UPDATE logs l SET cus_id = cus_id, org_id = org_id, off_id = off_id, ter_id = ter_id, srvr_id = srvr_id,
            typ = typ, info = info, val = val, status = status
        WHERE l.id = id;
    END IF;
END $$;

-- Entries created from tfrom to tto; -1 in an id, status or logType disables that filter, and a
-- non-empty fHeader or fContent keeps the entries whose info or val contain it.
CREATE OR REPLACE FUNCTION logsget(cus_id integer, org_id integer, off_id integer, ter_id integer, srvr_id integer, tfrom timestamp, tto timestamp, fheader text, fcontent text, status integer, logtype integer)
RETURNS SETOF logs LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT l.* FROM logs l
    WHERE l.tcreated BETWEEN tfrom AND tto
      AND (cus_id = -1 OR l.cus_id = cus_id)
      AND (org_id = -1 OR l.org_id = org_id)
      AND (off_id = -1 OR l.off_id = off_id)
      AND (ter_id = -1 OR l.ter_id = ter_id)
      AND (srvr_id = -1 OR l.srvr_id = srvr_id)
      AND (coalesce(fheader, '') = '' OR l.info LIKE '%' || fheader || '%')
      AND (coalesce(fcontent, '') = '' OR l.val LIKE '%' || fcontent || '%')
      AND (status = -1 OR l.status = status)
      AND (logtype = -1 OR l.typ = logtype)
    ORDER BY l.id;
END $$;

-- The web activity log (LogDAO.WebActivitySave): the source, the caller's address and three free
-- fields, stamped with the time.
CREATE TABLE IF NOT EXISTS webactivity (
    id serial PRIMARY KEY,
    src_id integer NOT NULL,
    ip text,
    field_1 text,
    field_2 text,
    field_3 text,
    tcreated timestamp NOT NULL DEFAULT localtimestamp
);

-- An id below 1 adds an entry and returns its id; any other id updates that entry.
CREATE OR REPLACE FUNCTION webactivitysave(src_id integer, ip text, field_1 text, field_2 text, field_3 text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO webactivity (src_id, ip, field_1, field_2, field_3)
        VALUES (src_id, ip, field_1, field_2, field_3)
        RETURNING webactivity.id INTO id;
    ELSE
        UPDATE webactivity w SET src_id = src_id, ip = ip, field_1 = field_1, field_2 = field_2, field_3 = field_3
        WHERE w.id = id;
    END IF;
END $$;
