-- The media transfer queue (QueueDAO): files waiting to go to or come from a terminal.
CREATE TABLE IF NOT EXISTS queue (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    profile_id integer NOT NULL DEFAULT 0,
    terminal_id integer NOT NULL DEFAULT 0,
    ref_id integer NOT NULL DEFAULT 0,
    res_typ integer NOT NULL DEFAULT 0,
    filename text NOT NULL DEFAULT '',
    added timestamp NOT NULL DEFAULT localtimestamp,
    updated timestamp,
    status integer NOT NULL DEFAULT 1,
    priority integer NOT NULL DEFAULT 0,
    lastter_id integer
);

-- An id below 1 adds an entry and returns its id; any other id updates that entry and stamps it.
CREATE OR REPLACE FUNCTION queuesave(org_id integer, off_id integer, profile_id integer, terminal_id integer, ref_id integer, res_typ integer, filename text, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO queue (org_id, off_id, profile_id, terminal_id, ref_id, res_typ, filename, status)
        VALUES (org_id, off_id, profile_id, terminal_id, ref_id, res_typ, filename, status)
        RETURNING queue.id INTO id;
    ELSE
        UPDATE queue q SET org_id = org_id, off_id = off_id, profile_id = profile_id, terminal_id = terminal_id,
            ref_id = ref_id, res_typ = res_typ, filename = filename, status = status, updated = localtimestamp
        WHERE q.id = id;
    END IF;
END $$;

-- Gives an entry a new priority; the queue lists higher priorities first.
CREATE OR REPLACE FUNCTION mediaqueueupdatepriority(id integer, priority integer)
RETURNS void LANGUAGE sql AS $$
    UPDATE queue SET priority = mediaqueueupdatepriority.priority, updated = localtimestamp
    WHERE queue.id = mediaqueueupdatepriority.id;
$$;
