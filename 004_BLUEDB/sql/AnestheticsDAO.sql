-- Anaesthetic records of a patient (AnestheticsDAO) and their items: up to two products, the number of
-- carpules and where they were applied. Saved inside the caller's transaction, a record with all its items.
CREATE TABLE IF NOT EXISTS aanesthetics (
    id serial PRIMARY KEY,
    client_id integer NOT NULL,
    user_id integer,
    org_id integer NOT NULL DEFAULT 0,
    objdata text DEFAULT '',
    status smallint NOT NULL DEFAULT 1,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE IF NOT EXISTS aanestheticitems (
    id serial PRIMARY KEY,
    anesthetic_id integer NOT NULL,
    prod_id integer,
    prod2_id integer,
    applied_to integer NOT NULL DEFAULT 0,
    carpules double precision NOT NULL DEFAULT 0,
    objdata text DEFAULT '',
    status smallint NOT NULL DEFAULT 1
);

-- Each save: an id below 1 inserts and returns the new id; any other id updates that row.
CREATE OR REPLACE FUNCTION aanestheticsave(client_id integer, user_id integer, org_id integer, objdata text, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO aanesthetics (client_id, user_id, org_id, objdata, status) VALUES (client_id, user_id, org_id, objdata, status)
        RETURNING aanesthetics.id INTO id;
    ELSE
        UPDATE aanesthetics a SET client_id = client_id, user_id = user_id, org_id = org_id, objdata = objdata, status = status WHERE a.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION aanestheticitemsave(anesthetic_id integer, prod_id integer, applied_to integer, objdata text, carpules double precision,
    status integer, prod2_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO aanestheticitems (anesthetic_id, prod_id, applied_to, objdata, carpules, status, prod2_id)
        VALUES (anesthetic_id, prod_id, applied_to, objdata, carpules, status, prod2_id)
        RETURNING aanestheticitems.id INTO id;
    ELSE
        UPDATE aanestheticitems i SET anesthetic_id = anesthetic_id, prod_id = prod_id, applied_to = applied_to, objdata = objdata,
            carpules = carpules, status = status, prod2_id = prod2_id
        WHERE i.id = id;
    END IF;
END $$;
