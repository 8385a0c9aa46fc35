-- Series of chairside presentations (PSeriesDAO): one row per presentation of a series, in the order
-- of seq, all under the series' id; a series without presentations keeps one row with none. The title
-- is in languagelut (MediaItemDAO.sql) under tlanguagelut_id 5.
CREATE SEQUENCE IF NOT EXISTS pseries_id_seq;
CREATE TABLE IF NOT EXISTS pseries (
    id integer NOT NULL,
    ppresentation_id integer,
    seq integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    user_id integer NOT NULL DEFAULT 0,
    pcategory_id integer NOT NULL DEFAULT 0,
    visibletoall boolean NOT NULL DEFAULT false,
    org_id integer NOT NULL DEFAULT 0,
    PRIMARY KEY (id, seq)
);

-- Adds one presentation (none when presentationId is below 1) to a series. An oItemId below 1 starts
-- a new series and returns its id; saving an existing series again starts over at seq 0.
CREATE OR REPLACE FUNCTION seriesinsert(title text, languageid integer, presentationid integer, categoryid integer, seq integer, status integer, userid integer,
    visibletoall boolean, org_id integer, INOUT oitemid integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF oitemid IS NULL OR oitemid < 1 THEN
        oitemid := nextval('pseries_id_seq');
    ELSIF seq = 0 THEN
        DELETE FROM pseries s WHERE s.id = oitemid;
    END IF;
    INSERT INTO pseries (id, ppresentation_id, seq, status, user_id, pcategory_id, visibletoall, org_id)
    VALUES (oitemid, CASE WHEN presentationid > 0 THEN presentationid END, seq, status, userid, categoryid, visibletoall, org_id);
    PERFORM languagelutsave(5, oitemid, languageid, title, NULL, NULL, NULL);
END $$;

CREATE OR REPLACE FUNCTION seriesupdatestatus(id integer, status integer)
RETURNS void LANGUAGE sql AS $$
    UPDATE pseries s SET status = seriesupdatestatus.status WHERE s.id = seriesupdatestatus.id;
$$;

-- The series of an organisation, one row each, with their titles in the language.
CREATE OR REPLACE FUNCTION seriesheads(languageid integer, org_id integer)
RETURNS TABLE (id integer, title text, status integer, user_id integer, pcategory_id integer, visibletoall boolean) LANGUAGE sql STABLE AS $$
    SELECT DISTINCT ON (s.id) s.id, l.value1, s.status, s.user_id, s.pcategory_id, s.visibletoall
    FROM pseries s LEFT JOIN languagelut l ON l.tlanguagelut_id = 5 AND l._id = s.id AND l.tlanguage_id = languageid
    WHERE s.org_id = seriesheads.org_id
    ORDER BY s.id, s.seq;
$$;

CREATE OR REPLACE FUNCTION seriesget(seriesid integer, languageid integer, org_id integer)
RETURNS TABLE (id integer, title text, status integer, user_id integer, pcategory_id integer, visibletoall boolean) LANGUAGE sql STABLE AS $$
    SELECT * FROM seriesheads(languageid, org_id) h WHERE h.id = seriesid;
$$;

-- The series a user may see (the ones visible to all and the user's own); -1 in categoryId or
-- status lists them all.
CREATE OR REPLACE FUNCTION seriesgetall(userid integer, categoryid integer, languageid integer, status integer, org_id integer)
RETURNS TABLE (id integer, title text, status integer, user_id integer, pcategory_id integer, visibletoall boolean) LANGUAGE sql STABLE AS $$
    SELECT * FROM seriesheads(languageid, org_id) h
    WHERE (h.visibletoall OR h.user_id = userid) AND categoryid IN (-1, h.pcategory_id) AND seriesgetall.status IN (-1, h.status)
    ORDER BY h.id;
$$;

-- The presentations of a series in order; a series without presentations gives one null.
CREATE OR REPLACE FUNCTION seriesgetpresentations_170726(languageid integer, seriesid integer, orgid integer)
RETURNS TABLE (ppresentation_id integer) LANGUAGE sql STABLE AS $$
    SELECT s.ppresentation_id FROM pseries s WHERE s.id = seriesid AND s.org_id = orgid ORDER BY s.seq;
$$;
