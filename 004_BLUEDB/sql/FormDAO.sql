-- Smart forms (FormDAO): forms designed with their fields, forms completed for a patient with their
-- answers, and the forms kept in a patient's file (cClientForms). org_id 0 holds the forms shared by
-- every organisation. An office, user, patient or student id of -1 is kept as NULL, which the
-- readers give back as -1 and the listings read as "none" (a completed form of no patient, a smart
-- form of no office).
CREATE TABLE IF NOT EXISTS smartforms (
    id serial PRIMARY KEY,
    name text NOT NULL DEFAULT '',
    org_id integer NOT NULL DEFAULT 0,
    off_id integer,
    user_id integer,
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    by_id integer NOT NULL DEFAULT -1,
    cat_id integer NOT NULL DEFAULT -1,
    typ smallint NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1,
    filename text NOT NULL DEFAULT '',
    webcompatible smallint NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS smartformitems (
    id serial PRIMARY KEY,
    form_id integer NOT NULL REFERENCES smartforms (id),
    typ smallint NOT NULL DEFAULT 0,
    ismandatory smallint NOT NULL DEFAULT 0,
    tag text NOT NULL DEFAULT '',
    q text NOT NULL DEFAULT '',
    a text NOT NULL DEFAULT '',
    vis text NOT NULL DEFAULT '',
    val text NOT NULL DEFAULT '',
    webdata text
);

-- sequential_counter numbers the completed forms of a smart form that has a sequential counter
-- field; two saves that take the same number at once meet the unique key, and the code saves again.
CREATE TABLE IF NOT EXISTS completedforms (
    id serial PRIMARY KEY,
    form_id integer NOT NULL,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer,
    user_id integer,
    client_id integer,
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    name text NOT NULL DEFAULT '',
    status smallint NOT NULL DEFAULT 1,
    filename text NOT NULL DEFAULT '',
    student_id integer,
    sequential_counter integer,
    UNIQUE (org_id, form_id, sequential_counter)
);

CREATE TABLE IF NOT EXISTS completedformitems (
    id serial PRIMARY KEY,
    cf_id integer NOT NULL REFERENCES completedforms (id),
    sfi_id integer NOT NULL,
    val text NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS cclientforms (
    id serial PRIMARY KEY,
    smartform_id integer,
    client_id integer,
    user_id integer,
    org_id integer NOT NULL DEFAULT 0,
    status_id smallint NOT NULL DEFAULT 1,
    filename text NOT NULL DEFAULT '',
    visibletoall boolean NOT NULL DEFAULT false,
    timestamp timestamp NOT NULL DEFAULT localtimestamp
);

-- An id below 1 inserts a form and returns its new id; any other id updates that form.
CREATE OR REPLACE FUNCTION smartformsave(name text, org_id integer, off_id integer, user_id integer, by_id integer, cat_id integer, typ integer, status integer, filename text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO smartforms (name, org_id, off_id, user_id, by_id, cat_id, typ, status, filename)
        VALUES (name, org_id, nullif(off_id, -1), nullif(user_id, -1), by_id, cat_id, typ, status, filename)
        RETURNING smartforms.id INTO id;
    ELSE
        UPDATE smartforms f SET name = name, org_id = org_id, off_id = nullif(off_id, -1), user_id = nullif(user_id, -1),
            by_id = by_id, cat_id = cat_id, typ = typ, status = status, filename = filename
        WHERE f.id = id;
    END IF;
END $$;

-- isMandatory comes as the text 1 or 0.
CREATE OR REPLACE FUNCTION smartformitemsave_210719(form_id integer, typ smallint, ismandatory text, tag text, q text, a text, vis text, val text, webdata text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO smartformitems (form_id, typ, ismandatory, tag, q, a, vis, val, webdata)
        VALUES (form_id, typ, ismandatory::smallint, tag, q, a, vis, val, webdata)
        RETURNING smartformitems.id INTO id;
    ELSE
        UPDATE smartformitems i SET form_id = form_id, typ = typ, ismandatory = ismandatory::smallint, tag = tag, q = q, a = a,
            vis = vis, val = val, webdata = webdata
        WHERE i.id = id;
    END IF;
END $$;

-- The smart forms filed under the categories of a group (and those below them); -1 in off_id,
-- user_id or status leaves that filter out.
CREATE OR REPLACE FUNCTION smartformgetbycategorygroup(org_id integer, off_id integer, user_id integer, cg_id integer, status integer)
RETURNS SETOF smartforms LANGUAGE sql STABLE AS $$
    SELECT f.* FROM smartforms f
    WHERE f.org_id IN (0, $1) AND ($2 = -1 OR f.off_id IN (0, $2)) AND ($3 = -1 OR f.user_id = $3)
      AND ($5 = -1 OR f.status = $5) AND f.cat_id = ANY (coalesce(icategorygroup_ids($4, true), ARRAY[f.cat_id]))
    ORDER BY f.id $$;

-- An id below 1 inserts a completed form and returns its new id; any other id updates it, unless it
-- is locked (status 37): a locked form is not written over, the error (50000) has the code save the
-- answers again as a new form. With save_counter set, a form without a number takes the next number
-- of its smart form.
CREATE OR REPLACE FUNCTION completedformsave_290621(form_id integer, org_id integer, off_id integer, user_id integer, client_id integer, name text, status integer, filename text, student_id integer, save_counter boolean, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    next_counter integer := CASE WHEN save_counter THEN
        (SELECT coalesce(max(c.sequential_counter), 0) + 1 FROM completedforms c WHERE c.org_id = org_id AND c.form_id = form_id) END;
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO completedforms (form_id, org_id, off_id, user_id, client_id, name, status, filename, student_id, sequential_counter)
        VALUES (form_id, org_id, nullif(off_id, -1), nullif(user_id, -1), nullif(client_id, -1), name, status, filename,
            nullif(student_id, -1), next_counter)
        RETURNING completedforms.id INTO id;
    ELSIF EXISTS (SELECT 1 FROM completedforms c WHERE c.id = id AND c.status = 37) THEN
        RAISE EXCEPTION 'Completed form % is locked', id;
    ELSE
        UPDATE completedforms c SET form_id = form_id, org_id = org_id, off_id = nullif(off_id, -1), user_id = nullif(user_id, -1),
            client_id = nullif(client_id, -1), name = name, status = status, filename = filename, student_id = nullif(student_id, -1),
            sequential_counter = coalesce(c.sequential_counter, next_counter)
        WHERE c.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION completedformitemsave(cf_id integer, sfi_id integer, val text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO completedformitems (cf_id, sfi_id, val) VALUES (cf_id, sfi_id, val) RETURNING completedformitems.id INTO id;
    ELSE
        UPDATE completedformitems i SET cf_id = cf_id, sfi_id = sfi_id, val = val WHERE i.id = id;
    END IF;
END $$;

-- The completed forms of an organisation made from tfrom to tto; -1 in off_id, client_id or status
-- leaves that filter out.
CREATE OR REPLACE FUNCTION completedformgetbydate(org_id integer, off_id integer, client_id integer, status integer, tfrom timestamp, tto timestamp)
RETURNS SETOF completedforms LANGUAGE sql STABLE AS $$
    SELECT c.* FROM completedforms c
    WHERE c.org_id = $1 AND ($2 = -1 OR c.off_id IN (0, $2)) AND ($3 = -1 OR c.client_id = $3) AND ($4 = -1 OR c.status = $4)
      AND c.tcreated BETWEEN $5 AND $6
    ORDER BY c.tcreated, c.id $$;

-- As CompletedFormGet, with the categories of a group (and those below them) in place of a category:
-- the forms of the patient and the patients linked to it (a client_id of -1 takes the forms of no
-- patient); -1 in smartform_id, user_id, student_id, off_id, cg_id or status leaves that filter out.
CREATE OR REPLACE FUNCTION completedformgetbycategorygroup_210218(org_id integer, smartform_id integer, user_id integer, client_id integer, student_id integer, status integer, cg_id integer, off_id integer)
RETURNS SETOF completedforms LANGUAGE sql STABLE AS $$
    WITH xclients(id) AS (
        SELECT $4 UNION SELECT l.id_from FROM cclientlinks l WHERE l.id_to = $4 UNION SELECT l.id_to FROM cclientlinks l WHERE l.id_from = $4)
    SELECT a.* FROM completedforms a JOIN smartforms b ON a.form_id = b.id
    WHERE a.org_id = $1 AND ($2 = -1 OR a.form_id = $2) AND ($3 = -1 OR a.user_id = $3) AND ($8 = -1 OR a.off_id IN (0, $8))
      AND (a.student_id IS NULL OR $5 = -1 OR a.student_id = $5)
      AND b.cat_id = ANY (coalesce(icategorygroup_ids($7, true), ARRAY[b.cat_id]))
      AND CASE WHEN $4 = -1 THEN a.client_id IS NULL ELSE a.client_id IN (SELECT x.id FROM xclients x) END
      AND ($6 = -1 OR a.status = $6)
    ORDER BY a.id $$;

-- An id below 1 puts a form in the patient's file and returns its new id; any other id updates it.
CREATE OR REPLACE FUNCTION clientformsave(smartform_id integer, client_id integer, user_id integer, org_id integer, status_id smallint, filename text, visibletoall boolean, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientforms (smartform_id, client_id, user_id, org_id, status_id, filename, visibletoall)
        VALUES (smartform_id, client_id, user_id, org_id, status_id, filename, visibletoall)
        RETURNING cclientforms.id INTO id;
    ELSE
        UPDATE cclientforms f SET smartform_id = smartform_id, client_id = client_id, user_id = user_id, org_id = org_id,
            status_id = status_id, filename = filename, visibletoall = visibletoall
        WHERE f.id = id;
    END IF;
END $$;

-- Messaging and the dental school:
-- The forms a student has filled out (graded) from a smart form, oldest first.
CREATE OR REPLACE FUNCTION completedformgetbystudent(smartform_id integer, student_id integer)
RETURNS SETOF completedforms LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT f.* FROM completedforms f WHERE f.form_id = smartform_id AND f.student_id = student_id ORDER BY f.id;
END $$;
