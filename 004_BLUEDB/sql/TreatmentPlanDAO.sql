-- Treatment plans of a patient (TreatmentPlanDAO): the plan itself in val, its files in filename;
-- by_id is the user who made it.
CREATE TABLE IF NOT EXISTS treatmentplans (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer,
    user_id integer,
    client_id integer,
    typ smallint NOT NULL DEFAULT 0,
    name text DEFAULT '',
    dsc text DEFAULT '',
    val text DEFAULT '',
    by_id integer,
    status smallint NOT NULL DEFAULT 1,
    filename text DEFAULT '',
    tcreated timestamp NOT NULL DEFAULT localtimestamp
);

-- An id below 1 inserts a plan and returns its new id; any other id updates that plan.
CREATE OR REPLACE FUNCTION treatmentplansave(org_id integer, off_id integer, user_id integer, client_id integer, typ integer, name text, dsc text,
    val text, by_id integer, status integer, filename text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO treatmentplans (org_id, off_id, user_id, client_id, typ, name, dsc, val, by_id, status, filename)
        VALUES (org_id, off_id, user_id, client_id, typ, name, dsc, val, by_id, status, filename)
        RETURNING treatmentplans.id INTO id;
    ELSE
        UPDATE treatmentplans p SET org_id = org_id, off_id = off_id, user_id = user_id, client_id = client_id, typ = typ, name = name,
            dsc = dsc, val = val, by_id = by_id, status = status, filename = filename
        WHERE p.id = id;
    END IF;
END $$;

-- The plans of an organisation (and the shared ones of org 0), oldest first, so the most recent comes
-- last; -1 in off_id, user_id, client_id, typ or status disables that filter.
CREATE OR REPLACE FUNCTION treatmentplansget(org_id integer, off_id integer, user_id integer, client_id integer, typ integer, status integer)
RETURNS SETOF treatmentplans LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT p.* FROM treatmentplans p
    WHERE p.org_id IN (0, org_id)
      AND (off_id = -1 OR p.off_id = off_id)
      AND (user_id = -1 OR p.user_id = user_id)
      AND (client_id = -1 OR p.client_id = client_id)
      AND (typ = -1 OR p.typ = typ)
      AND (status = -1 OR p.status = status)
    ORDER BY p.tcreated, p.id;
END $$;
