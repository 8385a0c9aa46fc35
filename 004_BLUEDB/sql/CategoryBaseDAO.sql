-- The category tree (iCategory) that templates, forms and products are filed under.
CREATE TABLE IF NOT EXISTS icategory (
    id serial PRIMARY KEY,
    parent_id integer NOT NULL DEFAULT -1,
    title text NOT NULL DEFAULT '',
    user_id integer NOT NULL DEFAULT -1,
    visibletoall boolean NOT NULL DEFAULT false,
    org_id integer NOT NULL DEFAULT 0,
    typ smallint NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1
);

-- The categories a listing by category takes: none (every category) for an id below 1, else the
-- category itself and, with recursive set, every category below it.
CREATE OR REPLACE FUNCTION icategory_ids(cat_id integer, recursive boolean)
RETURNS integer[] LANGUAGE sql STABLE AS $$
    WITH RECURSIVE cats(id) AS (
        SELECT $1
        UNION
        SELECT c.id FROM icategory c JOIN cats ON c.parent_id = cats.id WHERE $2)
    SELECT CASE WHEN $1 < 1 THEN NULL ELSE array_agg(cats.id) END FROM cats $$;

-- An id below 1 inserts a category and returns its new id; any other id updates that category.
CREATE OR REPLACE FUNCTION basecategorysave(parent_id integer, title text, user_id integer, visibletoall boolean, org_id integer, typ smallint, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO icategory (parent_id, title, user_id, visibletoall, org_id, typ)
        VALUES (parent_id, title, user_id, visibletoall, org_id, typ)
        RETURNING icategory.id INTO id;
    ELSE
        UPDATE icategory c SET parent_id = parent_id, title = title, user_id = user_id, visibletoall = visibletoall,
            org_id = org_id, typ = typ
        WHERE c.id = id;
    END IF;
END $$;

-- Whether a category shows to a user: the organisation's own and the shared ones (org_id 0), of no
-- user (-1) or of this one, or of any user when visible to all is asked and set. A user id of -1
-- asks for every user's.
CREATE OR REPLACE FUNCTION icategory_shows(c icategory, org_id integer, user_id integer, visible_to_all boolean)
RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT c.org_id IN (0, $2) AND ($3 = -1 OR c.user_id IN (-1, $3) OR ($4 AND c.visibletoall)) $$;

-- The category (first row) and, with get_recursively, the categories below it that show to the
-- user; status is '' for any status or a list such as '1,44'.
CREATE OR REPLACE FUNCTION basecategorygetbyid(cat_id integer, org_id integer, user_id integer, get_recursively integer, get_visible_to_all integer, status text)
RETURNS SETOF icategory LANGUAGE sql STABLE AS $$
    WITH RECURSIVE tree(id, depth) AS (
        SELECT c.id, 0 FROM icategory c WHERE c.id = $1 AND c.org_id IN (0, $2)
        UNION ALL
        SELECT c.id, tree.depth + 1 FROM icategory c JOIN tree ON c.parent_id = tree.id
        WHERE $4 = 1 AND icategory_shows(c, $2, $3, $5 = 1)
          AND ($6 = '' OR c.status = ANY (string_to_array($6, ',')::integer[])))
    SELECT c.* FROM tree JOIN icategory c ON c.id = tree.id ORDER BY tree.depth, c.id $$;

-- The categories right under a parent that show to the user (visible-to-all ones included); a status
-- below 1 takes any status.
CREATE OR REPLACE FUNCTION basecategorygetbyparentid(parent_id integer, org_id integer, user_id integer, status integer)
RETURNS SETOF icategory LANGUAGE sql STABLE AS $$
    SELECT c.* FROM icategory c
    WHERE c.parent_id = $1 AND icategory_shows(c, $2, $3, true) AND ($4 < 1 OR c.status = $4)
    ORDER BY c.id $$;

CREATE OR REPLACE FUNCTION basecategorydeletebyid(id integer, org_id integer, user_id integer)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM icategory c WHERE c.id = $1 AND c.org_id = $2 $$;

-- The organisation's images, documents and smart forms filed right under the category.
CREATE OR REPLACE FUNCTION basecategoryitemcount(id integer, org_id integer, OUT count integer)
LANGUAGE sql STABLE AS $$
    SELECT ((SELECT count(*) FROM cclientimages i WHERE i.icat_id = $1 AND i.org_id = $2)
          + (SELECT count(*) FROM smartforms f WHERE f.cat_id = $1 AND f.org_id = $2))::integer $$;

CREATE OR REPLACE FUNCTION basecategoryupdatestatus(id integer, status integer, org_id integer)
RETURNS void LANGUAGE sql AS $$
    UPDATE icategory c SET status = $2 WHERE c.id = $1 AND c.org_id = $3 $$;
