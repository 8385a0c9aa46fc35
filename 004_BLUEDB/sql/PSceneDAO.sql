-- The scenes of the chairside presentations (PSceneDAO). A scene's title is in languagelut
-- (MediaItemDAO.sql) under tlanguagelut_id 3, and the last one saved in pscene. Templates are
-- scenes marked istemplate, kept under presentation 10000.
CREATE TABLE IF NOT EXISTS pscene (
    id serial PRIMARY KEY,
    ppresentation_id integer NOT NULL,
    scenenum smallint NOT NULL DEFAULT 0,
    secwait smallint NOT NULL DEFAULT 0,
    istemplate boolean NOT NULL DEFAULT false,
    visdata text NOT NULL DEFAULT '',
    title text,
    filename text NOT NULL DEFAULT ''
);

CREATE OR REPLACE FUNCTION sceneinsert(presentationid integer, scenenum smallint, secwait smallint, istemplate boolean, title text, visdata text,
    languageid integer, OUT oitemid integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO pscene (ppresentation_id, scenenum, secwait, istemplate, visdata, title)
    VALUES (presentationid, scenenum, secwait, istemplate, coalesce(visdata, ''), title)
    RETURNING pscene.id INTO oitemid;
    PERFORM languagelutsave(3, oitemid, languageid, title, NULL, NULL, NULL);
END $$;

CREATE OR REPLACE FUNCTION sceneupdate(id integer, presid integer, scenenum smallint, secwait smallint, istemplate boolean, title text, visdata text,
    languageid integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE pscene s SET ppresentation_id = presid, scenenum = scenenum, secwait = secwait, istemplate = istemplate, visdata = coalesce(visdata, ''),
        title = title
    WHERE s.id = id;
    PERFORM languagelutsave(3, id, languageid, title, NULL, NULL, NULL);
END $$;

-- A scene loses its text, and its media items theirs, in the language given; with language -1 it
-- goes altogether with its media items.
CREATE OR REPLACE FUNCTION scenedelete(id integer, languageid integer)
RETURNS void LANGUAGE sql AS $$
    SELECT mediaitemdeletebysceneid(scenedelete.id, languageid);
    SELECT languagelutdelete(3, ARRAY[scenedelete.id], languageid);
    DELETE FROM pscene s WHERE languageid = -1 AND s.id = scenedelete.id;
$$;

-- The scenes of a presentation in order, or with getTemplates the templates kept under it.
CREATE OR REPLACE FUNCTION sceneget(languageid integer, presentationid integer, gettemplates boolean)
RETURNS TABLE (id integer, scenenum smallint, secwait smallint, visdata text, title text) LANGUAGE sql STABLE AS $$
    SELECT s.id, s.scenenum, s.secwait, s.visdata, l.value1
    FROM pscene s JOIN languagelut l ON l.tlanguagelut_id = 3 AND l._id = s.id AND l.tlanguage_id = languageid
    WHERE s.ppresentation_id = presentationid AND s.istemplate = gettemplates
    ORDER BY s.scenenum, s.id;
$$;
