-- Links between people (PeopleLinkDAO): up to three parties (id1, id2, id3, each of a PeopleTypes
-- type, with the name shown for it) and the offices of the first two, of a link type (LinkTypes), for
-- a time (tfrom, tto; NULL: open). Only links of status 1 are listed.
CREATE TABLE IF NOT EXISTS peoplelinks (
    id serial PRIMARY KEY,
    id1 integer,
    id1_typ smallint NOT NULL DEFAULT 0,
    id1_val text NOT NULL DEFAULT '',
    off1_id integer,
    off1_val text,
    id2 integer,
    id2_typ smallint NOT NULL DEFAULT 0,
    id2_val text NOT NULL DEFAULT '',
    off2_id integer,
    off2_val text,
    id3 integer,
    id3_typ smallint,
    id3_val text,
    link_typ smallint NOT NULL DEFAULT 0,
    tfrom timestamp,
    tto timestamp,
    status smallint NOT NULL DEFAULT 1,
    note text NOT NULL DEFAULT '',
    user_id integer,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp
);

-- An id below 1 inserts a link and returns its new id, any other id updates it. With unlink the link
-- (the one of that id, or else the one between the same first two parties of that type) is set to
-- Deleted (4) instead.
CREATE OR REPLACE FUNCTION peoplelinksave(id1 integer, id1_typ integer, id1_val text, off1_id integer, off1_val text, id2 integer, id2_typ integer, id2_val text, off2_id integer, off2_val text,
    id3 integer, id3_typ integer, id3_val text, link_typ integer, tfrom timestamp, tto timestamp, status integer, note text, unlink boolean, user_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF unlink THEN
        UPDATE peoplelinks p SET status = 4, user_id = user_id
        WHERE CASE WHEN id > 0 THEN p.id = id
                   ELSE p.id1 = id1 AND p.id1_typ = id1_typ AND p.id2 = id2 AND p.id2_typ = id2_typ AND p.link_typ = link_typ END;
    ELSIF id IS NULL OR id < 1 THEN
        INSERT INTO peoplelinks (id1, id1_typ, id1_val, off1_id, off1_val, id2, id2_typ, id2_val, off2_id, off2_val, id3, id3_typ, id3_val, link_typ, tfrom, tto, status, note, user_id)
        VALUES (id1, id1_typ, id1_val, off1_id, off1_val, id2, id2_typ, id2_val, off2_id, off2_val, id3, id3_typ, id3_val, link_typ, tfrom, tto, status, note, user_id)
        RETURNING peoplelinks.id INTO id;
    ELSE
        UPDATE peoplelinks p SET id1 = id1, id1_typ = id1_typ, id1_val = id1_val, off1_id = off1_id, off1_val = off1_val, id2 = id2, id2_typ = id2_typ, id2_val = id2_val,
            off2_id = off2_id, off2_val = off2_val, id3 = id3, id3_typ = id3_typ, id3_val = id3_val, link_typ = link_typ, tfrom = tfrom, tto = tto, status = status,
            note = note, user_id = user_id
        WHERE p.id = id;
    END IF;
END $$;
