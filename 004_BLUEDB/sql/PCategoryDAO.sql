-- The category tree of the chairside presentations and series (PCategoryDAO). A category's title is in
-- languagelut (MediaItemDAO.sql) under tlanguagelut_id 1. Categories added through the program
-- are the users' own (isusercreated).
CREATE TABLE IF NOT EXISTS pcategory (
    id serial PRIMARY KEY,
    parent_id integer NOT NULL DEFAULT 0,
    hashindex text NOT NULL DEFAULT '',
    isusercreated boolean NOT NULL DEFAULT true,
    filename text
);

CREATE OR REPLACE FUNCTION categoryinsert(parentid integer, title text, "index" text, languageid integer, OUT oitemid integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO pcategory (parent_id, hashindex) VALUES (parentid, coalesce("index", '')) RETURNING pcategory.id INTO oitemid;
    PERFORM languagelutsave(1, oitemid, languageid, title, NULL, NULL, NULL);
END $$;

-- A series category is kept in the same tree.
CREATE OR REPLACE FUNCTION seriescategoryinsert(parentid integer, title text, "index" text, languageid integer, OUT oitemid integer)
LANGUAGE sql AS $$
    SELECT categoryinsert(parentid, title, "index", languageid);
$$;

CREATE OR REPLACE FUNCTION categoryupdate(id integer, parentid integer, title text, "index" text, languageid integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE pcategory c SET parent_id = parentid, hashindex = coalesce("index", '') WHERE c.id = id;
    PERFORM languagelutsave(1, id, languageid, title, NULL, NULL, NULL);
END $$;

-- The categories right below a parent, with their titles in the language (null where they have none).
CREATE OR REPLACE FUNCTION categoryget(languageid integer, parentid integer)
RETURNS TABLE (id integer, parent_id integer, title text, hashindex text, isusercreated boolean, filename text) LANGUAGE sql STABLE AS $$
    SELECT c.id, c.parent_id, l.value1, c.hashindex, c.isusercreated, c.filename
    FROM pcategory c LEFT JOIN languagelut l ON l.tlanguagelut_id = 1 AND l._id = c.id AND l.tlanguage_id = languageid
    WHERE c.parent_id = parentid
    ORDER BY c.id;
$$;

CREATE OR REPLACE FUNCTION categorygetbyid(categoryid integer, languageid integer)
RETURNS TABLE (id integer, parent_id integer, title text, hashindex text, isusercreated boolean, filename text) LANGUAGE sql STABLE AS $$
    SELECT c.id, c.parent_id, l.value1, c.hashindex, c.isusercreated, c.filename
    FROM pcategory c LEFT JOIN languagelut l ON l.tlanguagelut_id = 1 AND l._id = c.id AND l.tlanguage_id = languageid
    WHERE c.id = categoryid;
$$;
