-- Procedure templates (ProcedureDAO): a named list of items, each pointing at another record (a note
-- template, say) through ref_id and refTyp. org_id 0 holds the templates shared by every organisation.
CREATE TABLE IF NOT EXISTS proceduretemplates (
    id serial PRIMARY KEY,
    cat_id integer NOT NULL DEFAULT -1,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer,
    user_id integer,
    usertyp smallint NOT NULL DEFAULT -1,
    name text DEFAULT '',
    status smallint NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS proceduretemplateitems (
    id serial PRIMARY KEY,
    ptemplate_id integer NOT NULL,
    idx integer NOT NULL DEFAULT 0,
    ref_id integer NOT NULL DEFAULT -1,
    reftyp smallint NOT NULL DEFAULT 0
);

-- An id below 1 inserts a template and returns its new id; any other id updates that template.
CREATE OR REPLACE FUNCTION proceduretemplatesave(cat_id integer, org_id integer, off_id integer, user_id integer, usertyp integer, name text, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO proceduretemplates (cat_id, org_id, off_id, user_id, usertyp, name, status)
        VALUES (cat_id, org_id, off_id, user_id, usertyp, name, status)
        RETURNING proceduretemplates.id INTO id;
    ELSE
        UPDATE proceduretemplates p SET cat_id = cat_id, org_id = org_id, off_id = off_id, user_id = user_id,
            usertyp = usertyp, name = name, status = status
        WHERE p.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION proceduretemplateitemsave(ptemplate_id integer, idx integer, ref_id integer, reftyp integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO proceduretemplateitems (ptemplate_id, idx, ref_id, reftyp)
        VALUES (ptemplate_id, idx, ref_id, reftyp)
        RETURNING proceduretemplateitems.id INTO id;
    ELSE
        UPDATE proceduretemplateitems i SET ptemplate_id = ptemplate_id, idx = idx, ref_id = ref_id, reftyp = reftyp
        WHERE i.id = id;
    END IF;
END $$;
