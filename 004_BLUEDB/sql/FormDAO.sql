-- Messaging and dental school jobs (J60–J68):
-- Smart forms (typ is the code's SmartFormType, 3 a clinical grading form) with their items, and the
-- forms filled out from them, for a patient or, graded, for a student (student_id), with their answers.
CREATE TABLE IF NOT EXISTS smartforms (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer,
    user_id integer,
    cat_id integer NOT NULL DEFAULT 0,
    name text NOT NULL DEFAULT '',
    typ smallint NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1,
    filename text NOT NULL DEFAULT '',
    by_id integer NOT NULL DEFAULT 0,
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    webcompatible boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS smartformitems (
    id serial PRIMARY KEY,
    form_id integer NOT NULL,
    typ smallint NOT NULL DEFAULT 0,
    q text NOT NULL DEFAULT '',
    a text NOT NULL DEFAULT '',
    tag text NOT NULL DEFAULT '',
    val text NOT NULL DEFAULT '',
    vis text NOT NULL DEFAULT '',
    ismandatory smallint NOT NULL DEFAULT 0,
    webdata text
);

CREATE TABLE IF NOT EXISTS completedforms (
    id serial PRIMARY KEY,
    form_id integer NOT NULL,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer,
    user_id integer,
    client_id integer,
    student_id integer,
    name text NOT NULL DEFAULT '',
    status smallint NOT NULL DEFAULT 1,
    filename text NOT NULL DEFAULT '',
    sequential_counter integer,
    tcreated timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE IF NOT EXISTS completedformitems (
    id serial PRIMARY KEY,
    cf_id integer NOT NULL,
    sfi_id integer NOT NULL,
    val text NOT NULL DEFAULT ''
);

-- The forms a student has filled out (graded) from a smart form, oldest first.
CREATE OR REPLACE FUNCTION completedformgetbystudent(smartform_id integer, student_id integer)
RETURNS SETOF completedforms LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT f.* FROM completedforms f WHERE f.form_id = smartform_id AND f.student_id = student_id ORDER BY f.id;
END $$;
