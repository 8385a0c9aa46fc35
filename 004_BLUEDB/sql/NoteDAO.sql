-- Note templates (NoteDAO). org_id 0 holds the templates shared by every organisation.
CREATE TABLE IF NOT EXISTS notetemplates (
    id serial PRIMARY KEY,
    cat_id integer NOT NULL,
    value text NOT NULL DEFAULT '',
    ref_id integer,
    reftyp smallint NOT NULL DEFAULT 0,
    refcode text NOT NULL DEFAULT '',
    user_id integer,
    usertyp smallint NOT NULL DEFAULT -1,
    org_id integer NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1
);

-- -1 in cat_id (without recursion), user_tpy, user_id or status disables that filter; with
-- getRecursively = 1 the templates of every category below cat_id come too.
CREATE OR REPLACE FUNCTION notetemplateget(cat_id integer, org_id integer, user_tpy integer, user_id integer, status integer, getrecursively integer)
RETURNS SETOF notetemplates LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    WITH RECURSIVE cats(id) AS (
        SELECT cat_id
        UNION
        SELECT c.id FROM icategory c JOIN cats ON c.parent_id = cats.id)
    SELECT n.* FROM notetemplates n
    WHERE n.org_id IN (0, org_id)
      AND (CASE WHEN getrecursively = 1 THEN n.cat_id IN (SELECT cats.id FROM cats) ELSE (cat_id = -1 OR n.cat_id = cat_id) END)
      AND (user_tpy = -1 OR n.usertyp = user_tpy)
      AND (user_id = -1 OR n.user_id = user_id)
      AND (status = -1 OR n.status = status)
    ORDER BY n.id;
END $$;

-- An id below 1 inserts a template and returns its new id; any other id updates that template.
CREATE OR REPLACE FUNCTION notetemplatesave(cat_id integer, value text, ref_id integer, reftyp integer, refcode text, user_id integer, usertyp integer, org_id integer, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO notetemplates (cat_id, value, ref_id, reftyp, refcode, user_id, usertyp, org_id, status)
        VALUES (cat_id, value, ref_id, reftyp, refcode, user_id, usertyp, org_id, status)
        RETURNING notetemplates.id INTO id;
    ELSE
        UPDATE notetemplates n SET cat_id = cat_id, value = value, ref_id = ref_id, reftyp = reftyp, refcode = refcode,
            user_id = user_id, usertyp = usertyp, org_id = org_id, status = status
        WHERE n.id = id;
    END IF;
END $$;
