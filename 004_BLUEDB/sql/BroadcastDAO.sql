-- Internal messages and broadcasts (BroadcastDAO). A broadcast is a notice shown from fromDate to toDate
-- to one user (user_id) or, with no user, to the users of a type (userType, 0 all) in an organisation and
-- office (0 all). A broadcast item is one message: in a patient's thread (client_id) or, with no patient,
-- between two users (userTX_id sends, userRX_id receives); status is the code's MessageStatus
-- (1 not alerted yet, 2 unread, 3 read) and userOwner_id the user who last set it.
CREATE TABLE IF NOT EXISTS broadcasts (
    id serial PRIMARY KEY,
    usertype integer NOT NULL DEFAULT 0,
    user_id integer,
    type integer NOT NULL DEFAULT 0,
    disttype integer NOT NULL DEFAULT 0,
    filename text,
    msg text,
    fromdate timestamp NOT NULL DEFAULT localtimestamp,
    todate timestamp NOT NULL DEFAULT localtimestamp,
    status integer NOT NULL DEFAULT 1,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp,
    fromuser_id integer NOT NULL
);

CREATE TABLE IF NOT EXISTS broadcastitems (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    client_id integer,
    usertx_id integer,
    userrx_id integer,
    userrx_typ smallint,
    orgrx_id integer NOT NULL DEFAULT 0,
    userowner_id integer,
    priority smallint NOT NULL DEFAULT 1,
    tsent timestamp NOT NULL DEFAULT localtimestamp,
    tlaststatus timestamp NOT NULL DEFAULT localtimestamp,
    status smallint NOT NULL DEFAULT 1,
    filenames text,
    content text,
    typ smallint NOT NULL DEFAULT 0
);

-- The number an office's texts go out from: internal for the texts to its staff, otherwise to patients.
-- No DAO saves it.
CREATE TABLE IF NOT EXISTS broadcastnumbers (
    off_id integer NOT NULL,
    internal boolean NOT NULL DEFAULT false,
    number text NOT NULL,
    PRIMARY KEY (off_id, internal)
);

-- An id below 1 adds a broadcast and returns its new id; any other id updates that broadcast.
CREATE OR REPLACE FUNCTION broadcastsave(usertype integer, user_id integer, type integer, disttype integer, filename text, msg text,
    fromdate timestamp, todate timestamp, status integer, org_id integer, off_id integer, fromuser_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO broadcasts (usertype, user_id, type, disttype, filename, msg, fromdate, todate, status, org_id, off_id, fromuser_id)
        VALUES (usertype, user_id, type, disttype, filename, msg, fromdate, todate, status, org_id, off_id, fromuser_id)
        RETURNING broadcasts.id INTO id;
    ELSE
        UPDATE broadcasts b SET usertype = usertype, user_id = user_id, type = type, disttype = disttype, filename = filename, msg = msg,
            fromdate = fromdate, todate = todate, status = status, org_id = org_id, off_id = off_id, fromuser_id = fromuser_id
        WHERE b.id = id;
    END IF;
END $$;

-- An id below 1 sends an item (stamped now) and returns its new id; any other id updates that item, and a
-- change of status is stamped in tlaststatus. A patient, sender or receiver id below 1 is none.
CREATE OR REPLACE FUNCTION broadcastitemsave_150623(org_id integer, off_id integer, client_id integer, usertx_id integer, userrx_id integer,
    priority integer, userrx_typ integer, filenames text, content text, orgrx_id integer, status integer, typ integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    client_id := CASE WHEN client_id > 0 THEN client_id END;
    usertx_id := CASE WHEN usertx_id > 0 THEN usertx_id END;
    userrx_id := CASE WHEN userrx_id > 0 THEN userrx_id END;
    IF id IS NULL OR id < 1 THEN
        INSERT INTO broadcastitems (org_id, off_id, client_id, usertx_id, userrx_id, priority, userrx_typ, filenames, content, orgrx_id, status, typ)
        VALUES (org_id, off_id, client_id, usertx_id, userrx_id, priority, userrx_typ, filenames, content, orgrx_id, status, typ)
        RETURNING broadcastitems.id INTO id;
    ELSE
        UPDATE broadcastitems i SET org_id = org_id, off_id = off_id, client_id = client_id, usertx_id = usertx_id, userrx_id = userrx_id,
            priority = priority, userrx_typ = userrx_typ, filenames = filenames, content = content, orgrx_id = orgrx_id, typ = typ,
            tlaststatus = CASE WHEN i.status = status THEN i.tlaststatus ELSE localtimestamp END, status = status
        WHERE i.id = id;
    END IF;
END $$;

-- Whether an item belongs to an organisation (as sender or receiver) and an office (-1 all).
CREATE OR REPLACE FUNCTION broadcastitemin(i broadcastitems, org_id integer, off_id integer)
RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
SELECT (i.org_id = $2 OR i.orgrx_id = $2) AND ($3 = -1 OR i.off_id = $3) $$;

-- The thread an item is in: its patient's, or that of the two users it goes between.
CREATE OR REPLACE FUNCTION broadcastitemthread(i broadcastitems)
RETURNS text LANGUAGE sql IMMUTABLE AS $$
SELECT coalesce('c' || i.client_id, least(i.usertx_id, i.userrx_id) || '-' || greatest(i.usertx_id, i.userrx_id)) $$;

-- The list of conversations: the last item of each thread (a patient's, or two users') newest first,
-- of the patients' threads or, with internal, of the threads between users that user_id (-1 any) takes
-- part in or that go to no one user. A search keeps the threads whose last item holds it; idx_before
-- above 0 keeps those whose last item came before that id; delta above 0 is the most to return.
CREATE OR REPLACE FUNCTION broadcastitemsgetlist_140416(org_id integer, off_id integer, user_id integer, delta integer, search text,
    idx_before integer, internal boolean)
RETURNS SETOF broadcastitems LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT t.* FROM (
        SELECT DISTINCT ON (broadcastitemthread(i)) i.*
        FROM broadcastitems i
        WHERE broadcastitemin(i, org_id, off_id)
          AND CASE WHEN internal THEN i.client_id IS NULL
                   AND (user_id = -1 OR user_id IN (i.usertx_id, i.userrx_id) OR i.userrx_id IS NULL)
              ELSE i.client_id IS NOT NULL END
        ORDER BY broadcastitemthread(i), i.id DESC) t
    WHERE (coalesce(search, '') = '' OR t.content LIKE '%' || search || '%')
      AND (idx_before < 1 OR t.id < idx_before)
    ORDER BY t.id DESC
    LIMIT CASE WHEN delta > 0 THEN delta END;
END $$;

-- One thread, oldest first: a patient's (patient_id above 0), or else the items between user1_id and
-- user2_id (-1: any other user). from_id keeps the items after it; results_delta above 0 keeps only
-- that many of the latest; message_status -1 is any. updater_typ says whose status the items wait for:
-- 1 a user's (the items user1_id did not send), 2 the patient's (the items staff sent); 0 any.
CREATE OR REPLACE FUNCTION broadcastitemsget(org_id integer, off_id integer, user1_id integer, user2_id integer, patient_id integer,
    from_id integer, results_delta integer, message_status integer, updater_typ integer)
RETURNS SETOF broadcastitems LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT t.* FROM (
        SELECT i.* FROM broadcastitems i
        WHERE broadcastitemin(i, org_id, off_id)
          AND CASE WHEN patient_id > 0 THEN i.client_id = patient_id
              ELSE i.client_id IS NULL AND ((i.usertx_id = user1_id AND (user2_id = -1 OR i.userrx_id = user2_id))
                                         OR (i.userrx_id = user1_id AND (user2_id = -1 OR i.usertx_id = user2_id))) END
          AND i.id > from_id
          AND (message_status = -1 OR i.status = message_status)
          AND CASE updater_typ WHEN 1 THEN i.usertx_id IS DISTINCT FROM user1_id WHEN 2 THEN i.usertx_id IS NOT NULL ELSE true END
        ORDER BY i.id DESC
        LIMIT CASE WHEN results_delta > 0 THEN results_delta END) t
    ORDER BY t.id;
END $$;

-- The items a user has not been alerted to yet (status 1), oldest first: with internal, those sent to
-- the user or to no one user by someone else; otherwise the patients' own messages (no staff sender).
CREATE OR REPLACE FUNCTION broadcastitemsgetnew(org_id integer, off_id integer, user_id integer, internal boolean)
RETURNS SETOF broadcastitems LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT i.* FROM broadcastitems i
    WHERE broadcastitemin(i, org_id, off_id) AND i.status = 1
      AND CASE WHEN internal THEN i.client_id IS NULL AND i.usertx_id IS DISTINCT FROM user_id AND (i.userrx_id IS NULL OR i.userrx_id = user_id)
          ELSE i.client_id IS NOT NULL AND i.usertx_id IS NULL END
    ORDER BY i.id;
END $$;

-- A patient's items of one kind (typ, -1 all) and status (-1 all), oldest first.
CREATE OR REPLACE FUNCTION broadcastitemsgetbytype(org_id integer, off_id integer, client_id integer, status integer, typ integer)
RETURNS SETOF broadcastitems LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT i.* FROM broadcastitems i
    WHERE broadcastitemin(i, org_id, off_id) AND i.client_id = client_id
      AND (status = -1 OR i.status = status) AND (typ = -1 OR i.typ = typ)
    ORDER BY i.id;
END $$;

-- The last item of a kind sent to each patient on the days from "from" to "to".
CREATE OR REPLACE FUNCTION broadcastitemgetlastbytype(org_id integer, off_id integer, typ integer, "from" timestamp, "to" timestamp)
RETURNS SETOF broadcastitems LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT DISTINCT ON (i.client_id) i.* FROM broadcastitems i
    WHERE broadcastitemin(i, org_id, off_id) AND i.typ = typ AND i.client_id IS NOT NULL
      AND i.tsent::date BETWEEN "from"::date AND "to"::date
    ORDER BY i.client_id, i.id DESC;
END $$;

-- Sets the status of the items whose ids the comma-separated list holds, by user user_id; one row per item
-- changed.
CREATE OR REPLACE FUNCTION broadcastitemupdatestatus(item_ids text, user_id integer, message_status integer)
RETURNS SETOF integer LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    UPDATE broadcastitems i SET status = message_status, userowner_id = user_id, tlaststatus = localtimestamp
    WHERE i.id = ANY (string_to_array(replace(item_ids, ' ', ''), ',')::integer[])
    RETURNING i.id;
END $$;

-- The number an office texts from, to its staff (internal) or to patients.
CREATE OR REPLACE FUNCTION broadcastgetnumbyoff(off_id integer, internal boolean)
RETURNS TABLE (number text) LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT n.number FROM broadcastnumbers n WHERE n.off_id = off_id AND n.internal = internal;
END $$;
