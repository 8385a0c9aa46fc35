-- Patient medications (ClientMedsDAO): a prescription (cClientMeds) with its lines, each a catalogue
-- product and strength (cClientMedItems), and each line's dispensing history (cClientMedItemHists).
-- A prescription marked isFav is a favourite; one without a user (user_id NULL) is a favourite of the
-- whole organisation.
CREATE TABLE IF NOT EXISTS cclientmeds (
    id serial PRIMARY KEY,
    client_id integer,
    user_id integer,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp,
    status smallint NOT NULL DEFAULT 1,
    org_id integer NOT NULL DEFAULT 0,
    isfav smallint NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS cclientmeditems (
    id serial PRIMARY KEY,
    cmed_id integer NOT NULL,
    prod_id integer,
    typ integer NOT NULL DEFAULT 0,
    route integer NOT NULL DEFAULT 0,
    strength integer,
    qua integer NOT NULL DEFAULT 0,
    freq integer NOT NULL DEFAULT 0,
    how integer NOT NULL DEFAULT 0,
    note text DEFAULT '',
    sug_phar_id integer
);

CREATE TABLE IF NOT EXISTS cclientmeditemhists (
    id serial PRIMARY KEY,
    meditem_id integer NOT NULL,
    islock boolean NOT NULL DEFAULT false,
    locktime timestamp,
    disptime timestamp,
    phar_id integer,
    taken integer NOT NULL DEFAULT 0,
    note text DEFAULT ''
);

-- An id below 1 inserts a prescription and returns its new id; any other id updates it. A user id of
-- -1 is kept as no user; no timestamp means now.
CREATE OR REPLACE FUNCTION clientmedsave(client_id integer, user_id integer, ttimestamp timestamp, status integer, org_id integer, isfav boolean, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientmeds (client_id, user_id, ttimestamp, status, org_id, isfav)
        VALUES (client_id, nullif(user_id, -1), coalesce(ttimestamp, localtimestamp), status, org_id, isfav::integer)
        RETURNING cclientmeds.id INTO id;
    ELSE
        UPDATE cclientmeds m SET client_id = client_id, user_id = nullif(user_id, -1), ttimestamp = coalesce(ttimestamp, m.ttimestamp),
            status = status, org_id = org_id, isfav = isfav::integer
        WHERE m.id = id;
    END IF;
END $$;

-- The client and user ids the code sends along are those of the prescription, which holds them.
CREATE OR REPLACE FUNCTION clientmeditemsave(cmed_id integer, prod_id integer, typ integer, route integer, strength integer, qua integer, freq integer,
    how integer, note text, sug_phar_id integer, user_id integer, client_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientmeditems (cmed_id, prod_id, typ, route, strength, qua, freq, how, note, sug_phar_id)
        VALUES (cmed_id, prod_id, typ, route, strength, qua, freq, how, note, sug_phar_id)
        RETURNING cclientmeditems.id INTO id;
    ELSE
        UPDATE cclientmeditems i SET cmed_id = cmed_id, prod_id = prod_id, typ = typ, route = route, strength = strength, qua = qua,
            freq = freq, how = how, note = note, sug_phar_id = sug_phar_id
        WHERE i.id = id;
    END IF;
END $$;

-- A history row of a prescription line: locking it (isLock) stamps locktime, once; ItemHistDispense
-- later stamps disptime.
CREATE OR REPLACE FUNCTION clientmeditemhistsave(meditem_id integer, islock boolean, phar_id integer, taken integer, note text, client_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientmeditemhists (meditem_id, islock, locktime, phar_id, taken, note)
        VALUES (meditem_id, islock, CASE WHEN islock THEN localtimestamp END, phar_id, taken, note)
        RETURNING cclientmeditemhists.id INTO id;
    ELSE
        UPDATE cclientmeditemhists h SET meditem_id = meditem_id, islock = islock,
            locktime = CASE WHEN islock THEN coalesce(h.locktime, localtimestamp) END, phar_id = phar_id, taken = taken, note = note
        WHERE h.id = id;
    END IF;
END $$;
