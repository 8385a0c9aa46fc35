-- Splash screens (SplashScreenDAO): what val shows, for an organisation (org_id 0: every one), and
-- within it for one office, terminal or user (0 or below: any), until edate when that is set.
CREATE TABLE IF NOT EXISTS splashscreens (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    ter_id integer NOT NULL DEFAULT 0,
    user_id integer NOT NULL DEFAULT -1,
    typ integer NOT NULL DEFAULT 0,
    val text NOT NULL DEFAULT '',
    by_id integer NOT NULL DEFAULT -1,
    status integer NOT NULL DEFAULT 1,
    edate timestamp
);

-- An id below 1 adds a screen and returns its new id; any other id updates that screen.
CREATE OR REPLACE FUNCTION splashscreensave(org_id integer, off_id integer, ter_id integer, user_id integer, typ integer, val text, by_id integer, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO splashscreens (org_id, off_id, ter_id, user_id, typ, val, by_id, status)
        VALUES (org_id, off_id, ter_id, user_id, typ, val, by_id, status)
        RETURNING splashscreens.id INTO id;
    ELSE
        UPDATE splashscreens s SET org_id = org_id, off_id = off_id, ter_id = ter_id, user_id = user_id, typ = typ,
            val = val, by_id = by_id, status = status
        WHERE s.id = id;
    END IF;
END $$;

-- The unexpired screens that show at the office, terminal and for the user given (-1: any), best
-- match first: a user's, then a terminal's, an office's, the organisation's, then those for all;
-- the newest first among equals. -1 in typ or status disables that filter.
CREATE OR REPLACE FUNCTION splashscreensget(org_id integer, off_id integer, ter_id integer, user_id integer, typ integer, status integer)
RETURNS SETOF splashscreens LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT s.* FROM splashscreens s
    WHERE s.org_id IN (0, org_id)
      AND (off_id = -1 OR s.off_id < 1 OR s.off_id = off_id)
      AND (ter_id = -1 OR s.ter_id < 1 OR s.ter_id = ter_id)
      AND (user_id = -1 OR s.user_id < 1 OR s.user_id = user_id)
      AND (typ = -1 OR s.typ = typ)
      AND (status = -1 OR s.status = status)
      AND (s.edate IS NULL OR s.edate > localtimestamp)
    ORDER BY s.user_id > 0 DESC, s.ter_id > 0 DESC, s.off_id > 0 DESC, s.org_id > 0 DESC, s.id DESC;
END $$;
