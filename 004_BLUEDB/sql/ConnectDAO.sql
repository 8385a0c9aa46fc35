-- Patient portal (Connect) items and the dental school's items (ConnectDAO), one table, cLUT: typ is the
-- code's ConnectItemTypes (9 referral, 23 assignment, 24 announcement, 31 attendance, 36 HTML page,
-- 39 referrer, ...). user_id is the user (or student) the item is for, by_id the user who added it,
-- client_id the patient, ref_id what the item belongs to (an appointment, a course, another item),
-- prv_status the status before the last change. tVal is the item's date and tVal2 the date it expires.
-- section holds bits of the class sections an item goes to; for an HTML page, the role it is for. An
-- announcement keeps its audience (AnnouncementGroupType) in val3 and a graded item its rubric in val4.
-- Attendance: user_id the student, ref_id the course, tVal the day, val the AttendanceStatus number.
CREATE TABLE IF NOT EXISTS clut (
    id serial PRIMARY KEY,
    org_id integer,
    off_id integer,
    user_id integer,
    client_id integer,
    typ integer NOT NULL DEFAULT 0,
    val text,
    ref_id integer,
    lang_id integer,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp,
    by_id integer,
    status integer NOT NULL DEFAULT 1,
    prv_status integer NOT NULL DEFAULT 0,
    val2 text,
    tval timestamp,
    tval2 timestamp,
    val3 text,
    section integer,
    val4 text,
    blob text,
    modby_id integer
);

-- Whether an item goes to a section (-1: any): the item's bits and the section's share one.
CREATE OR REPLACE FUNCTION clutinsection(item_section integer, section integer)
RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
SELECT $2 = -1 OR coalesce($1, 0) & $2 > 0 $$;

-- An id below 1 adds an item and returns its new id; any other id updates that item, keeping its former
-- status in prv_status when the status changes.
CREATE OR REPLACE FUNCTION clutsave_210827(org_id integer, off_id integer, user_id integer, client_id integer, typ integer, val text,
    ref_id integer, lang_id integer, by_id integer, status integer, val2 text, tval timestamp, tval2 timestamp, val3 text, section integer,
    val4 text, blob text, modby_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO clut (org_id, off_id, user_id, client_id, typ, val, ref_id, lang_id, by_id, status, val2, tval, tval2, val3, section, val4, blob, modby_id)
        VALUES (org_id, off_id, user_id, client_id, typ, val, ref_id, lang_id, by_id, status, val2, tval, tval2, val3, section, val4, blob, modby_id)
        RETURNING clut.id INTO id;
    ELSE
        UPDATE clut c SET org_id = org_id, off_id = off_id, user_id = user_id, client_id = client_id, typ = typ, val = val, ref_id = ref_id,
            lang_id = lang_id, by_id = by_id, prv_status = CASE WHEN c.status = status THEN c.prv_status ELSE c.status END, status = status,
            val2 = val2, tval = tval, tval2 = tval2, val3 = val3, section = section, val4 = val4, blob = blob, modby_id = modby_id
        WHERE c.id = id;
    END IF;
END $$;

-- A status change by a user, who is kept as the last to touch the item.
CREATE OR REPLACE FUNCTION clutupdatestatus(id integer, user_id integer, status integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE clut c SET prv_status = c.status, status = status, modby_id = user_id WHERE c.id = id;
END $$;

-- The items of an organisation; -1 in an office, user, patient or language is any, typs and status are
-- lists. With checkforuser the user is the one who added the item (by_id) rather than the one it is for.
CREATE OR REPLACE FUNCTION clutget_210719(org_id integer, off_id integer, user_id integer, client_id integer, typs text, status text,
    lang_id integer, checkforuser boolean)
RETURNS SETOF clut LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT c.* FROM clut c
    WHERE c.org_id = org_id AND (off_id = -1 OR c.off_id = off_id)
      AND (user_id = -1 OR CASE WHEN checkforuser THEN c.by_id ELSE c.user_id END = user_id)
      AND (client_id = -1 OR c.client_id = client_id) AND (lang_id = -1 OR c.lang_id = lang_id)
      AND inlist(typs, c.typ) AND inlist(status, c.status)
    ORDER BY c.id;
END $$;

-- The items that belong to ref_id; -1 in an office, patient, kind, ref_id, user or section is any and
-- status is a list. With chcDate only the items not expired yet; tfrom and tto bound their date, and
-- annTyp (a list, '-1' any) and val4 ('-1' any) their audience (val3) and val4. refTyp, forUser, forStudent, date, semId
-- and classId have no column here and leave the items as they are.
CREATE OR REPLACE FUNCTION clutgetbyrefid_210531(org_id integer, off_id integer, client_id integer, typ integer, status text, ref_id integer,
    user_id integer, reftyp integer, section integer, chcdate boolean, anntyp text, val4 text, tfrom timestamp, tto timestamp,
    foruser boolean, forstudent boolean, date timestamp, semid text, classid text)
RETURNS SETOF clut LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT c.* FROM clut c
    WHERE c.org_id = org_id AND (off_id = -1 OR c.off_id = off_id) AND (client_id = -1 OR c.client_id = client_id)
      AND (typ = -1 OR c.typ = typ) AND inlist(status, c.status) AND (ref_id = -1 OR c.ref_id = ref_id)
      AND (user_id = -1 OR c.user_id = user_id) AND clutinsection(c.section, section)
      AND (NOT chcdate OR c.tval2 >= localtimestamp) AND coalesce(c.tval, tfrom) BETWEEN tfrom AND tto
      AND (anntyp = '-1' OR c.val3 = ANY (string_to_array(replace(anntyp, ' ', ''), ','))) AND (val4 = '-1' OR c.val4 = val4)
    ORDER BY c.id;
END $$;

-- The assignments (typ 23) under ref_id (-1 any) for a student (user_id, -1 any); status is a list,
-- section and rub_id (the rubric, in val4) -1 any, and with chcDate only those not expired yet.
CREATE OR REPLACE FUNCTION clutgetgroupassignment(org_id integer, off_id integer, status text, ref_id integer, user_id integer,
    section integer, chcdate boolean, rub_id integer)
RETURNS SETOF clut LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT c.* FROM clut c
    WHERE c.typ = 23 AND c.org_id = org_id AND (off_id = -1 OR c.off_id = off_id) AND inlist(status, c.status)
      AND (ref_id = -1 OR c.ref_id = ref_id) AND (user_id = -1 OR c.user_id = user_id) AND clutinsection(c.section, section)
      AND (NOT chcdate OR c.tval2 >= localtimestamp) AND (rub_id = -1 OR c.val4 = rub_id::text)
    ORDER BY c.id;
END $$;

-- The announcements of a kind (typ, -1 any); -1 in an office, user, audience (annTyp, in val3), course
-- (ref_id), section or rubric (rubId, in val4) is any and status is a list. With chcDate only those
-- shown on the date: from their date (tVal) to their expiry (tVal2).
CREATE OR REPLACE FUNCTION clutgetannouncement(org_id integer, off_id integer, status text, user_id integer, chcdate boolean, anntyp integer,
    courseid integer, section integer, typ integer, rubid integer, date timestamp)
RETURNS SETOF clut LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT c.* FROM clut c
    WHERE c.org_id = org_id AND (off_id = -1 OR c.off_id = off_id) AND (typ = -1 OR c.typ = typ) AND inlist(status, c.status)
      AND (user_id = -1 OR c.user_id = user_id) AND (anntyp = -1 OR c.val3 = anntyp::text) AND (courseid = -1 OR c.ref_id = courseid)
      AND clutinsection(c.section, section) AND (rubid = -1 OR c.val4 = rubid::text)
      AND (NOT chcdate OR date BETWEEN c.tval AND c.tval2)
    ORDER BY c.tval DESC, c.id;
END $$;

-- The active pages of a kind of an organisation and office (-1 any) for a role (priv; 0 any).
CREATE OR REPLACE FUNCTION clutgethtmlpage_211014(org_id integer, off_id integer, typ integer, priv integer)
RETURNS TABLE (id integer, val text, val2 text) LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT c.id, c.val, c.val2 FROM clut c
    WHERE c.org_id = org_id AND (off_id = -1 OR c.off_id = off_id) AND c.typ = typ AND c.status = 1 AND (priv < 1 OR c.section = priv)
    ORDER BY c.id;
END $$;

-- Attendance (typ 31) taken from "from" to "to" for a course and a student (-1 any), status a list. One
-- row per record, or with sum one per student: count is the records, val1 to val4 those marked present,
-- absent, not applicable and late, tVal the last day.
DROP TYPE IF EXISTS clutattendancerow CASCADE;
CREATE TYPE clutattendancerow AS (id integer, user_id integer, firstname text, middlename text, lastname text, tval timestamp, count integer,
    val1 integer, val2 integer, val3 integer, val4 integer);

CREATE OR REPLACE FUNCTION clutgetattendance_211026(org_id integer, off_id integer, status text, user_id integer, course_id integer, sum boolean,
    "from" timestamp, "to" timestamp)
RETURNS SETOF clutattendancerow LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT CASE WHEN sum THEN c.user_id ELSE c.id END, c.user_id, u.firstname, u.middlename, u.lastname, max(c.tval), count(*)::integer,
        count(*) FILTER (WHERE c.val = '1')::integer, count(*) FILTER (WHERE c.val = '2')::integer,
        count(*) FILTER (WHERE c.val = '3')::integer, count(*) FILTER (WHERE c.val = '4')::integer
    FROM clut c LEFT JOIN users u ON u.id = c.user_id
    WHERE c.typ = 31 AND c.org_id = org_id AND (off_id = -1 OR c.off_id = off_id) AND inlist(status, c.status)
      AND (user_id = -1 OR c.user_id = user_id) AND (course_id = -1 OR c.ref_id = course_id) AND c.tval BETWEEN "from" AND "to"
    GROUP BY CASE WHEN sum THEN c.user_id ELSE c.id END, c.user_id, u.firstname, u.middlename, u.lastname
    ORDER BY u.lastname, u.firstname, 6;
END $$;

-- The patients who referred others (referrers, typ 39, client_id) with most referrals first, how_many of
-- them (0 all): cnt all their referrals, cnt1 those pending (status 15), cnt2 active (1), cnt3 completed (19).
CREATE OR REPLACE FUNCTION clutgetrefs(org_id integer, off_id integer, how_many integer)
RETURNS TABLE (client_id integer, cnt integer, cnt1 integer, cnt2 integer, cnt3 integer) LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT c.client_id, count(*)::integer, count(*) FILTER (WHERE c.status = 15)::integer,
        count(*) FILTER (WHERE c.status = 1)::integer, count(*) FILTER (WHERE c.status = 19)::integer
    FROM clut c
    WHERE c.typ = 39 AND c.org_id = org_id AND (off_id = -1 OR c.off_id = off_id) AND c.client_id IS NOT NULL
    GROUP BY c.client_id
    ORDER BY 2 DESC, 1
    LIMIT CASE WHEN how_many > 0 THEN how_many END;
END $$;

-- The patients of an organisation, office and default user (-1 any) by portal status (connect_typ):
-- c1 none, c2 active, c3 invited, c4 status 3, c5 password forgotten, c6 in progress.
CREATE OR REPLACE FUNCTION connectnumclientsget(org_id integer, off_id integer, user_id integer)
RETURNS TABLE (c1 integer, c2 integer, c3 integer, c4 integer, c5 integer, c6 integer) LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT count(*) FILTER (WHERE p.connect_typ = 0)::integer, count(*) FILTER (WHERE p.connect_typ = 1)::integer,
        count(*) FILTER (WHERE p.connect_typ = 2)::integer, count(*) FILTER (WHERE p.connect_typ = 3)::integer,
        count(*) FILTER (WHERE p.connect_typ = 4)::integer, count(*) FILTER (WHERE p.connect_typ = 5)::integer
    FROM cclient p
    WHERE p.org_id = org_id AND (off_id = -1 OR p.off_id = off_id) AND (user_id = -1 OR p.defuser_id = user_id);
END $$;

-- The patients with a portal status, added in the last "last" days (0 any), and their names.
CREATE OR REPLACE FUNCTION connectclientsget(org_id integer, off_id integer, user_id integer, last integer, ramz text)
RETURNS TABLE (client_id integer, connect_typ integer, client_name text) LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT p.id, p.connect_typ::integer,
        coalesce(decryptbypassphrase(ramz, p.efn), p.firstname) || ' ' || coalesce(decryptbypassphrase(ramz, p.eln), p.lastname)
    FROM cclient p
    WHERE p.org_id = org_id AND (off_id = -1 OR p.off_id = off_id) AND (user_id = -1 OR p.defuser_id = user_id) AND p.connect_typ <> 0
      AND (last < 1 OR p.tcreated >= localtimestamp - last * interval '1 day')
    ORDER BY p.id;
END $$;
