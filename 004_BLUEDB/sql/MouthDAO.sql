-- The dental chart (MouthDAO): a patient's mouth, its spots (a place in a quadrant) and the teeth on
-- each spot. objData holds the drawing data the chart keeps with each.
CREATE TABLE IF NOT EXISTS amouths (
    id serial PRIMARY KEY,
    client_id integer NOT NULL,
    org_id integer NOT NULL DEFAULT 0,
    uppersize integer NOT NULL DEFAULT 0,
    lowersize integer NOT NULL DEFAULT 0,
    objdata text DEFAULT ''
);

CREATE TABLE IF NOT EXISTS aspots (
    id serial PRIMARY KEY,
    mouth_id integer NOT NULL,
    client_id integer NOT NULL,
    qua integer NOT NULL DEFAULT 0,
    num integer NOT NULL DEFAULT 0,
    objdata text DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ateeth (
    id serial PRIMARY KEY,
    spot_id integer NOT NULL,
    num integer NOT NULL DEFAULT 0,
    stage integer NOT NULL DEFAULT 0,
    position integer NOT NULL DEFAULT 0,
    rotation integer NOT NULL DEFAULT 0,
    shift integer NOT NULL DEFAULT 0,
    bl integer NOT NULL DEFAULT 0,
    grp integer NOT NULL DEFAULT 0,
    typ integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    condition integer NOT NULL DEFAULT 0,
    objdata text DEFAULT ''
);

-- Each save: an id below 1 inserts and returns the new id; any other id updates that row.
CREATE OR REPLACE FUNCTION amouthsave(client_id integer, org_id integer, uppersize integer, lowersize integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO amouths (client_id, org_id, uppersize, lowersize) VALUES (client_id, org_id, uppersize, lowersize)
        RETURNING amouths.id INTO id;
    ELSE
        UPDATE amouths m SET client_id = client_id, org_id = org_id, uppersize = uppersize, lowersize = lowersize WHERE m.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION aspotsave(mouth_id integer, client_id integer, qua integer, num integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO aspots (mouth_id, client_id, qua, num) VALUES (mouth_id, client_id, qua, num)
        RETURNING aspots.id INTO id;
    ELSE
        UPDATE aspots s SET mouth_id = mouth_id, client_id = client_id, qua = qua, num = num WHERE s.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION atoothsave(spot_id integer, num integer, stage integer, "position" integer, rotation integer, shift integer, bl integer,
    grp integer, typ integer, status integer, condition integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO ateeth (spot_id, num, stage, position, rotation, shift, bl, grp, typ, status, condition)
        VALUES (spot_id, num, stage, "position", rotation, shift, bl, grp, typ, status, condition)
        RETURNING ateeth.id INTO id;
    ELSE
        UPDATE ateeth t SET spot_id = spot_id, num = num, stage = stage, position = "position", rotation = rotation, shift = shift,
            bl = bl, grp = grp, typ = typ, status = status, condition = condition
        WHERE t.id = id;
    END IF;
END $$;
