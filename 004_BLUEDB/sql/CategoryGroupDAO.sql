-- Category groups (CategoryGroupDAO): a named, ordered set of image or document categories. org_id 0
-- holds the groups shared by every organisation; vta makes a group visible to every user.
CREATE TABLE IF NOT EXISTS icategorygroups (
    id serial PRIMARY KEY,
    name text NOT NULL DEFAULT '',
    user_id integer NOT NULL DEFAULT -1,
    org_id integer NOT NULL DEFAULT 0,
    vta boolean NOT NULL DEFAULT false,
    typ smallint NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS icategorygroupitems (
    id serial PRIMARY KEY,
    cg_id integer NOT NULL REFERENCES icategorygroups (id),
    indx integer NOT NULL DEFAULT 0,
    cat_id integer NOT NULL
);

-- An id below 1 inserts a group and returns its new id; any other id updates that group.
CREATE OR REPLACE FUNCTION categorygroupsave(name text, user_id integer, org_id integer, vta boolean, typ integer, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO icategorygroups (name, user_id, org_id, vta, typ, status)
        VALUES (name, user_id, org_id, vta, typ, status)
        RETURNING icategorygroups.id INTO id;
    ELSE
        UPDATE icategorygroups g SET name = name, user_id = user_id, org_id = org_id, vta = vta, typ = typ, status = status
        WHERE g.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION categorygroupitemsave(cg_id integer, indx integer, cat_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO icategorygroupitems (cg_id, indx, cat_id) VALUES (cg_id, indx, cat_id)
        RETURNING icategorygroupitems.id INTO id;
    ELSE
        UPDATE icategorygroupitems i SET cg_id = cg_id, indx = indx, cat_id = cat_id WHERE i.id = id;
    END IF;
END $$;

-- The categories of a group and, with recursive set, every category below them; none (every
-- category) for a group id below 1.
CREATE OR REPLACE FUNCTION icategorygroup_ids(cg_id integer, recursive boolean)
RETURNS integer[] LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN $1 < 1 THEN NULL ELSE
        coalesce((SELECT array_agg(DISTINCT c) FROM icategorygroupitems i, unnest(icategory_ids(i.cat_id, $2)) c WHERE i.cg_id = $1), '{}')
    END $$;
