-- Patient images and documents (ClientImageDAO): the entries of a patient's e-file and e-portfolio,
-- with the marks drawn on them (ImageItems), and the object items of the image library (ObjectItem).
-- The bytes are files, kept by FileDAO under their names (filename, '|'-separated); ref_id, "type|id",
-- names what an entry was made from, as "img|42" for a copy of image 42.
CREATE TABLE IF NOT EXISTS cclientimages (
    id serial PRIMARY KEY,
    client_id integer,
    name text NOT NULL DEFAULT '',
    datetaken timestamp,
    visdata text NOT NULL DEFAULT '',
    icat_id integer,
    filename text NOT NULL DEFAULT '',
    status smallint NOT NULL DEFAULT 1,
    user_id integer,
    doctyp smallint NOT NULL DEFAULT 0,
    org_id integer NOT NULL DEFAULT 0,
    doc_id integer,
    doc_name text NOT NULL DEFAULT '',
    dsc text NOT NULL DEFAULT '',
    parent_id integer,
    retake boolean NOT NULL DEFAULT false,
    retake_reason text NOT NULL DEFAULT '',
    offobj_id integer,
    claim_id integer,
    foruser_id integer,
    off_id integer,
    modby_id integer,
    ref_id text,
    tcreated timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE IF NOT EXISTS imageitems (
    id serial PRIMARY KEY,
    image_id integer NOT NULL,
    tmedia_id smallint NOT NULL DEFAULT 0,
    value1 text NOT NULL DEFAULT '',
    value2 text NOT NULL DEFAULT '',
    value3 text NOT NULL DEFAULT '',
    depth smallint NOT NULL DEFAULT 0,
    user_id integer NOT NULL DEFAULT -1,
    tcreated timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE IF NOT EXISTS objectitem (
    id serial PRIMARY KEY,
    cat_id integer NOT NULL DEFAULT -1,
    title text NOT NULL DEFAULT '',
    subtitle text NOT NULL DEFAULT '',
    filename text NOT NULL DEFAULT '',
    visdata text NOT NULL DEFAULT ''
);

-- An id below 1 inserts an entry and returns its new id; any other id updates that entry.
CREATE OR REPLACE FUNCTION clientimagessave_211130(client_id integer, name text, datetaken timestamp, visdata text, icat_id integer, filename text, status integer, user_id integer, doctyp integer, org_id integer, doc_id integer, doc_name text, dsc text, parent_id integer, retake boolean, retake_reason text, offobj_id integer, claim_id integer, foruser_id integer, off_id integer, modby_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientimages (client_id, name, datetaken, visdata, icat_id, filename, status, user_id, doctyp, org_id, doc_id, doc_name,
            dsc, parent_id, retake, retake_reason, offobj_id, claim_id, foruser_id, off_id, modby_id)
        VALUES (client_id, name, datetaken, visdata, icat_id, filename, status, user_id, doctyp, org_id, doc_id, doc_name,
            dsc, parent_id, retake, retake_reason, offobj_id, claim_id, foruser_id, off_id, modby_id)
        RETURNING cclientimages.id INTO id;
    ELSE
        UPDATE cclientimages c SET client_id = client_id, name = name, datetaken = datetaken, visdata = visdata, icat_id = icat_id,
            filename = filename, status = status, user_id = user_id, doctyp = doctyp, org_id = org_id, doc_id = doc_id, doc_name = doc_name,
            dsc = dsc, parent_id = parent_id, retake = retake, retake_reason = retake_reason, offobj_id = offobj_id, claim_id = claim_id,
            foruser_id = foruser_id, off_id = off_id, modby_id = modby_id
        WHERE c.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION clientimageupddatetkn(id integer, taken timestamp)
RETURNS void LANGUAGE sql AS $$
    UPDATE cclientimages c SET datetaken = $2 WHERE c.id = $1 $$;

-- An org_id of -1 finds the entry of any organisation.
CREATE OR REPLACE FUNCTION clientimagesgetbyid(image_id integer, org_id integer)
RETURNS SETOF cclientimages LANGUAGE sql STABLE AS $$
    SELECT c.* FROM cclientimages c WHERE c.id = $1 AND ($2 = -1 OR c.org_id IN (0, $2)) $$;

-- The filter the listings of entries share: cats NULL takes every category; -1 in client_id,
-- status, org_id, off_id or foruser_id leaves that filter out (an office also takes the entries of
-- no office, 0); templateitemsonly keeps the entries made from a template or another record, those
-- with a reference (ref_id).
CREATE OR REPLACE FUNCTION clientimages_filtered(client_id integer, cats integer[], status integer, org_id integer, off_id integer, foruser_id integer, templateitemsonly boolean)
RETURNS SETOF cclientimages LANGUAGE sql STABLE AS $$
    SELECT c.* FROM cclientimages c
    WHERE ($1 = -1 OR c.client_id = $1) AND ($2 IS NULL OR c.icat_id = ANY ($2)) AND ($3 = -1 OR c.status = $3)
      AND ($4 = -1 OR c.org_id = $4) AND ($5 = -1 OR c.off_id IN (0, $5)) AND ($6 = -1 OR c.foruser_id = $6)
      AND (NOT $7 OR c.ref_id IS NOT NULL)
    ORDER BY c.id $$;

-- A patient's entries in a category (iCat_id below 1: in any), with bRecursive those of the
-- categories below it too.
CREATE OR REPLACE FUNCTION clientimagesgetbyclient_210218(client_id integer, icat_id integer, brecursive boolean, status smallint, org_id integer, off_id integer)
RETURNS SETOF cclientimages LANGUAGE sql STABLE AS $$
    SELECT * FROM clientimages_filtered($1, icategory_ids($2, $3), $4, $5, $6, -1, false) $$;

-- The same, limited to the entries for a student (forUser_id; -1: any) and, with templateItemsOnly,
-- to those made from a template.
CREATE OR REPLACE FUNCTION clientimagesgetbyclient_byfiltertemplatepurposes(client_id integer, icat_id integer, brecursive boolean, status smallint, org_id integer, off_id integer, student_id integer, templateitemsonly boolean)
RETURNS SETOF cclientimages LANGUAGE sql STABLE AS $$
    SELECT * FROM clientimages_filtered($1, icategory_ids($2, $3), $4, $5, $6, $7, $8) $$;

-- The results submitted for a patient: its entries made from a template.
CREATE OR REPLACE FUNCTION getallfmssubmittedresultsbyclientid(client_id integer, icat_id integer, brecursive boolean, status smallint, org_id integer, off_id integer)
RETURNS SETOF cclientimages LANGUAGE sql STABLE AS $$
    SELECT * FROM clientimages_filtered($1, icategory_ids($2, $3), $4, $5, $6, -1, true) $$;

-- A patient's entries in the categories of a group (cg_id below 1: in any).
CREATE OR REPLACE FUNCTION clientimagesgetbycategorygroup_210218(client_id integer, cg_id integer, brecursive boolean, status smallint, org_id integer, off_id integer)
RETURNS SETOF cclientimages LANGUAGE sql STABLE AS $$
    SELECT * FROM clientimages_filtered($1, icategorygroup_ids($2, $3), $4, $5, $6, -1, false) $$;

CREATE OR REPLACE FUNCTION clientimagesgetbycategorygroup_byfiltertemplatepurposes(client_id integer, cg_id integer, brecursive boolean, status smallint, org_id integer, off_id integer, student_id integer, templateitemsonly boolean)
RETURNS SETOF cclientimages LANGUAGE sql STABLE AS $$
    SELECT * FROM clientimages_filtered($1, icategorygroup_ids($2, $3), $4, $5, $6, $7, $8) $$;

-- The entries filed for a user (forUser_id), of any patient, in a category (below 1: in any).
CREATE OR REPLACE FUNCTION clientimagesgetforuser(org_id integer, off_id integer, user_id integer, cat_id integer, status integer)
RETURNS SETOF cclientimages LANGUAGE sql STABLE AS $$
    SELECT * FROM clientimages_filtered(-1, icategory_ids($4, false), $5, $1, $2, $3, false) $$;

-- The images taken (dateTaken, else the time they were saved) from tFrom to tTo (NULL: no bound) in
-- an office by a user at an office object (room or device); -1 in off_id, user_id or offobj_id leaves
-- that filter out.
CREATE OR REPLACE FUNCTION clientimages_taken(org_id integer, off_id integer, user_id integer, offobj_id integer, tfrom timestamp, tto timestamp)
RETURNS SETOF cclientimages LANGUAGE sql STABLE AS $$
    SELECT c.* FROM cclientimages c
    WHERE c.org_id = $1 AND ($2 = -1 OR c.off_id = $2) AND ($3 = -1 OR c.user_id = $3) AND ($4 = -1 OR c.offobj_id = $4)
      AND coalesce(c.datetaken, c.tcreated) BETWEEN coalesce($5, '-infinity') AND coalesce($6, 'infinity')
    ORDER BY c.id $$;

-- Those images, with bRetaken only the retakes.
CREATE OR REPLACE FUNCTION clientimagesgetbyoffobj(org_id integer, off_id integer, user_id integer, offobj_id integer, tfrom timestamp, tto timestamp, bretaken boolean)
RETURNS SETOF cclientimages LANGUAGE sql STABLE AS $$
    SELECT * FROM clientimages_taken($1, $2, $3, $4, $5, $6) c WHERE c.retake OR NOT $7 $$;

-- The row of the count, a type of its own as a column takes the name of a parameter.
DO $$
BEGIN
    CREATE TYPE offobjtakecount AS (offobj_id integer, cnt integer, retake_cnt integer, offobj_val text);
EXCEPTION WHEN duplicate_object THEN NULL;
END $$;

-- How many of those images each office object took, how many were retakes, and the object's name.
CREATE OR REPLACE FUNCTION clientimagesgetcountbyoffobj(org_id integer, off_id integer, user_id integer, offobj_id integer, tfrom timestamp, tto timestamp)
RETURNS SETOF offobjtakecount LANGUAGE sql STABLE AS $$
    SELECT c.offobj_id, count(*)::integer, count(*) FILTER (WHERE c.retake)::integer, min(r.name)
    FROM clientimages_taken($1, $2, $3, $4, $5, $6) c LEFT JOIN officerooms r ON r.id = c.offobj_id
    GROUP BY c.offobj_id ORDER BY c.offobj_id $$;

CREATE OR REPLACE FUNCTION imageitemssave(image_id integer, tmedia_id smallint, value1 text, value2 text, value3 text, depth smallint, user_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO imageitems (image_id, tmedia_id, value1, value2, value3, depth, user_id)
        VALUES (image_id, tmedia_id, value1, value2, value3, depth, user_id)
        RETURNING imageitems.id INTO id;
    ELSE
        UPDATE imageitems i SET image_id = image_id, tmedia_id = tmedia_id, value1 = value1, value2 = value2, value3 = value3,
            depth = depth, user_id = user_id
        WHERE i.id = id;
    END IF;
END $$;

-- The marks on an entry, with the name of the user who drew each ("title|first|last"); its row is a
-- type of its own, as a column takes the name of the parameter.
DO $$
BEGIN
    CREATE TYPE imageitemrow AS (id integer, image_id integer, tmedia_id smallint, value1 text, value2 text, value3 text, depth smallint,
        user_id integer, user_name text, tcreated timestamp);
EXCEPTION WHEN duplicate_object THEN NULL;
END $$;
CREATE OR REPLACE FUNCTION imageitemsget(image_id integer)
RETURNS SETOF imageitemrow LANGUAGE sql STABLE AS $$
    SELECT i.id, i.image_id, i.tmedia_id, i.value1, i.value2, i.value3, i.depth, i.user_id,
        coalesce(u.ttitle_id || '|' || u.firstname || '|' || u.lastname, ''), i.tcreated
    FROM imageitems i LEFT JOIN users u ON u.id = i.user_id
    WHERE i.image_id = $1 ORDER BY i.id $$;

CREATE OR REPLACE FUNCTION objectitemssave(category_id integer, title text, subtitle text, filename text, visdata text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO objectitem (cat_id, title, subtitle, filename, visdata) VALUES (category_id, title, subtitle, filename, visdata)
        RETURNING objectitem.id INTO id;
    ELSE
        UPDATE objectitem o SET cat_id = category_id, title = title, subtitle = subtitle, filename = filename, visdata = visdata
        WHERE o.id = id;
    END IF;
END $$;
