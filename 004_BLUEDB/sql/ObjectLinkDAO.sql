-- Links between any two records (ObjectLinkDAO): each end an id with its object type (ObjectTypes),
-- and the links of a patient to an outside object (cClientObjLinks, as an image folder).
CREATE TABLE IF NOT EXISTS objectlinks (
    id serial PRIMARY KEY,
    id1 integer NOT NULL,
    id1_typ smallint NOT NULL,
    id2 integer NOT NULL,
    id2_typ smallint NOT NULL,
    link_typ smallint NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE IF NOT EXISTS cclientobjlinks (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    client_id integer NOT NULL,
    typ smallint NOT NULL DEFAULT 0,
    obj text NOT NULL DEFAULT ''
);

-- An id below 1 inserts a link and returns its new id; any other id updates that link.
CREATE OR REPLACE FUNCTION objectlinksave(id1 integer, id1_typ integer, id2 integer, id2_typ integer, link_typ integer, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO objectlinks (id1, id1_typ, id2, id2_typ, link_typ, status) VALUES (id1, id1_typ, id2, id2_typ, link_typ, status)
        RETURNING objectlinks.id INTO id;
    ELSE
        UPDATE objectlinks l SET id1 = id1, id1_typ = id1_typ, id2 = id2, id2_typ = id2_typ, link_typ = link_typ, status = status
        WHERE l.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION clientobjlinksave(org_id integer, client_id integer, typ integer, obj text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientobjlinks (org_id, client_id, typ, obj) VALUES (org_id, client_id, typ, obj) RETURNING cclientobjlinks.id INTO id;
    ELSE
        UPDATE cclientobjlinks l SET org_id = org_id, client_id = client_id, typ = typ, obj = obj WHERE l.id = id;
    END IF;
END $$;
