-- The per-user working set (InMemSessDAO): items a user keeps open for a patient (client_id) between
-- sessions, in a group (groupTyp) and order (idx); typ is the code's ClassTypes and value the item's XML.
CREATE TABLE IF NOT EXISTS uinmemsessions (
    id serial PRIMARY KEY,
    user_id integer NOT NULL,
    client_id integer,
    typ smallint NOT NULL DEFAULT 0,
    value text NOT NULL DEFAULT '',
    grouptyp smallint NOT NULL DEFAULT 0,
    idx integer NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp
);

-- An id below 1 adds an item and returns its new id; any other id updates that item. Either way the
-- item is stamped now.
CREATE OR REPLACE FUNCTION uinmemsessionsave(user_id integer, client_id integer, typ integer, value text, grp integer, idx integer, status integer,
    INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO uinmemsessions (user_id, client_id, typ, value, grouptyp, idx, status)
        VALUES (user_id, client_id, typ, value, grp, idx, status)
        RETURNING uinmemsessions.id INTO id;
    ELSE
        UPDATE uinmemsessions s SET user_id = user_id, client_id = client_id, typ = typ, value = value, grouptyp = grp, idx = idx,
            status = status, ttimestamp = localtimestamp
        WHERE s.id = id;
    END IF;
END $$;

-- Two items of a user trade places (idx).
CREATE OR REPLACE FUNCTION uinmemsessionswapidx(user_id integer, id1 integer, id2 integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE uinmemsessions s SET idx = o.idx
    FROM uinmemsessions o
    WHERE s.user_id = user_id AND o.user_id = user_id AND ((s.id = id1 AND o.id = id2) OR (s.id = id2 AND o.id = id1));
END $$;

-- The patients a user has items of (of a kind, group and status; -1 any), the most recently touched
-- first, howmany of them (0 all), with their names decrypted under the pass-phrase.
CREATE OR REPLACE FUNCTION uinmemsessionsget(howmany integer, user_id integer, typ integer, grouptyp integer, status integer, ramz text)
RETURNS SETOF cclientnamed LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT p.* FROM clientnamed(ramz) p
    JOIN (SELECT s.client_id, max(s.ttimestamp) AS tlatest FROM uinmemsessions s
          WHERE s.user_id = user_id AND (typ = -1 OR s.typ = typ) AND (grouptyp = -1 OR s.grouptyp = grouptyp)
            AND (status = -1 OR s.status = status)
          GROUP BY s.client_id) w ON w.client_id = p.id
    ORDER BY w.tlatest DESC, p.id
    LIMIT CASE WHEN howmany > 0 THEN howmany END;
END $$;
