-- Fillings of a patient (FillingDAO) and their items: the restorative product (prod_id) on a tooth and
-- the tooth's spots it covers. Saved inside the caller's transaction, a filling with all its items.
CREATE TABLE IF NOT EXISTS afillings (
    id serial PRIMARY KEY,
    client_id integer NOT NULL,
    user_id integer,
    org_id integer NOT NULL DEFAULT 0,
    objdata text DEFAULT '',
    status smallint NOT NULL DEFAULT 1,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE IF NOT EXISTS afillingitems (
    id serial PRIMARY KEY,
    filling_id integer NOT NULL,
    prod_id integer,
    color smallint NOT NULL DEFAULT 0,
    tooth integer NOT NULL DEFAULT 0,
    spots text DEFAULT '',
    status smallint NOT NULL DEFAULT 1,
    objdata text DEFAULT '',
    service_id integer NOT NULL DEFAULT -1
);

-- Each save: an id below 1 inserts and returns the new id; any other id updates that row.
CREATE OR REPLACE FUNCTION afillingsave(client_id integer, user_id integer, org_id integer, objdata text, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO afillings (client_id, user_id, org_id, objdata, status) VALUES (client_id, user_id, org_id, objdata, status)
        RETURNING afillings.id INTO id;
    ELSE
        UPDATE afillings f SET client_id = client_id, user_id = user_id, org_id = org_id, objdata = objdata, status = status WHERE f.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION afillingitemsave(filling_id integer, prod_id integer, color integer, tooth integer, spots text, status integer, objdata text,
    service_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO afillingitems (filling_id, prod_id, color, tooth, spots, status, objdata, service_id)
        VALUES (filling_id, prod_id, color, tooth, spots, status, objdata, service_id)
        RETURNING afillingitems.id INTO id;
    ELSE
        UPDATE afillingitems i SET filling_id = filling_id, prod_id = prod_id, color = color, tooth = tooth, spots = spots, status = status,
            objdata = objdata, service_id = service_id
        WHERE i.id = id;
    END IF;
END $$;
