-- The media items of the chairside scenes (MediaItemDAO), and the text of every chairside item in each
-- language, which MediaItemDAO reads and writes directly. languagelut holds one row per item and language;
-- tlanguagelut_id says what the item is: 1 a category, 2 a presentation, 3 a scene, 4 a media item, 5 a
-- series. An item is shown in a language when it has a row in it. A media item's value is value1, its
-- visual data value2 and its value2 value3.
CREATE TABLE IF NOT EXISTS languagelut (
    tlanguagelut_id smallint NOT NULL,
    _id integer NOT NULL,
    tlanguage_id integer NOT NULL,
    value1 text NOT NULL DEFAULT '',
    value2 text,
    value3 text,
    timerevision timestamp NOT NULL DEFAULT localtimestamp,
    PRIMARY KEY (tlanguagelut_id, _id, tlanguage_id)
);

-- The text of an item in a language: added, or replaced where it is there; language -1 replaces it
-- in every language the item has. A null time of revision stamps it now.
CREATE OR REPLACE FUNCTION languagelutsave(typ integer, item_id integer, language_id integer, v1 text, v2 text, v3 text, timerev timestamp)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO languagelut (tlanguagelut_id, _id, tlanguage_id, value1, value2, value3, timerevision)
    SELECT typ, item_id, language_id, coalesce(v1, ''), v2, v3, coalesce(timerev, localtimestamp) WHERE language_id <> -1
    ON CONFLICT (tlanguagelut_id, _id, tlanguage_id) DO UPDATE
    SET value1 = excluded.value1, value2 = excluded.value2, value3 = excluded.value3, timerevision = excluded.timerevision;
    UPDATE languagelut l SET value1 = coalesce(v1, ''), value2 = v2, value3 = v3, timerevision = coalesce(timerev, localtimestamp)
    WHERE language_id = -1 AND l.tlanguagelut_id = typ AND l._id = item_id;
$$;

-- Removes the text of the items in a language, or in every language with -1.
CREATE OR REPLACE FUNCTION languagelutdelete(typ integer, item_ids integer[], language_id integer)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM languagelut l WHERE l.tlanguagelut_id = typ AND l._id = ANY (item_ids) AND language_id IN (-1, l.tlanguage_id);
$$;

CREATE TABLE IF NOT EXISTS mediaitem (
    id serial PRIMARY KEY,
    scene_id integer NOT NULL,
    tmedia_id smallint NOT NULL DEFAULT 0,
    depth smallint NOT NULL DEFAULT 0
);

-- A media item in one language, as MediaItem reads it.
CREATE OR REPLACE VIEW mediaitemview AS
SELECT m.id, m.scene_id, m.tmedia_id, m.depth, l.value2 AS visdata, l.value1 AS value, l.value3 AS value2, l.timerevision, l.tlanguage_id
FROM mediaitem m JOIN languagelut l ON l.tlanguagelut_id = 4 AND l._id = m.id;

CREATE OR REPLACE FUNCTION mediaiteminsert(sceneid integer, mediatype smallint, depth smallint, languageid integer, visdata text, value text, value2 text,
    timerev timestamp, OUT oitemid integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO mediaitem (scene_id, tmedia_id, depth) VALUES (sceneid, mediatype, depth) RETURNING mediaitem.id INTO oitemid;
    PERFORM languagelutsave(4, oitemid, languageid, value, visdata, value2, timerev);
END $$;

CREATE OR REPLACE FUNCTION mediaitemupdate(id integer, sceneid integer, depth smallint, mediatype smallint, visdata text, value text, value2 text,
    timerev timestamp, languageid integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE mediaitem m SET scene_id = sceneid, depth = depth, tmedia_id = mediatype WHERE m.id = id;
    PERFORM languagelutsave(4, id, languageid, value, visdata, value2, timerev);
END $$;

-- Only the value, in the one language.
CREATE OR REPLACE FUNCTION mediaitemupdatevalue(id integer, value text, languageid integer)
RETURNS void LANGUAGE sql AS $$
    UPDATE languagelut l SET value1 = coalesce(value, '') WHERE l.tlanguagelut_id = 4 AND l._id = mediaitemupdatevalue.id AND l.tlanguage_id = languageid;
$$;

-- An item loses its text in the language given; with language -1 it goes altogether.
CREATE OR REPLACE FUNCTION mediaitemdelete(id integer, languageid integer)
RETURNS void LANGUAGE sql AS $$
    SELECT languagelutdelete(4, ARRAY[mediaitemdelete.id], languageid);
    DELETE FROM mediaitem m WHERE languageid = -1 AND m.id = mediaitemdelete.id;
$$;

CREATE OR REPLACE FUNCTION mediaitemdeletebysceneid(sceneid integer, languageid integer)
RETURNS void LANGUAGE sql AS $$
    SELECT languagelutdelete(4, ARRAY(SELECT m.id FROM mediaitem m WHERE m.scene_id = sceneid), languageid);
    DELETE FROM mediaitem m WHERE languageid = -1 AND m.scene_id = sceneid;
$$;

CREATE OR REPLACE FUNCTION mediaitemget(languageid integer, sceneid integer)
RETURNS SETOF mediaitemview LANGUAGE sql STABLE AS $$
    SELECT * FROM mediaitemview v WHERE v.scene_id = sceneid AND v.tlanguage_id = languageid ORDER BY v.depth, v.id;
$$;

CREATE OR REPLACE FUNCTION mediaitemgetbyid(id integer, languageid integer)
RETURNS SETOF mediaitemview LANGUAGE sql STABLE AS $$
    SELECT * FROM mediaitemview v WHERE v.id = mediaitemgetbyid.id AND v.tlanguage_id = languageid;
$$;

CREATE OR REPLACE FUNCTION mediaitemgetall(languageid integer, mtype smallint)
RETURNS SETOF mediaitemview LANGUAGE sql STABLE AS $$
    SELECT * FROM mediaitemview v WHERE v.tmedia_id = mtype AND v.tlanguage_id = languageid ORDER BY v.id;
$$;

-- The media items of a presentation's scenes with their value in language 1 (value_e) and in the
-- language given (value_n, empty where it has none).
CREATE OR REPLACE FUNCTION mediaitemgetbypresid(languageid integer, presid integer)
RETURNS TABLE (id integer, scene_id integer, tmedia_id smallint, depth smallint, visdata text, value_e text, value_n text) LANGUAGE sql STABLE AS $$
    SELECT e.id, e.scene_id, e.tmedia_id, e.depth, e.visdata, e.value, coalesce(n.value1, '')
    FROM pscene s JOIN mediaitemview e ON e.scene_id = s.id AND e.tlanguage_id = 1
    LEFT JOIN languagelut n ON n.tlanguagelut_id = 4 AND n._id = e.id AND n.tlanguage_id = languageid
    WHERE s.ppresentation_id = presid
    ORDER BY s.scenenum, e.depth, e.id;
$$;
