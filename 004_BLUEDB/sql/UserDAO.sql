-- Staff users (UserDAO) and the offices each is assigned to (UsersLUT). userName and password hold
-- the code's own encryption (Transform.Encrypt); the rest is plain.
CREATE TABLE IF NOT EXISTS users (
    id serial PRIMARY KEY,
    ttitle_id smallint NOT NULL DEFAULT 0,
    firstname text NOT NULL DEFAULT '',
    middlename text NOT NULL DEFAULT '',
    lastname text NOT NULL DEFAULT '',
    username text NOT NULL DEFAULT '',
    password text NOT NULL DEFAULT '',
    contactnum text NOT NULL DEFAULT '',
    email text NOT NULL DEFAULT '',
    imagefile text NOT NULL DEFAULT '',
    gender smallint NOT NULL DEFAULT 0,
    privilege text NOT NULL DEFAULT '',
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    usertype integer NOT NULL DEFAULT 0,
    userlevel integer NOT NULL DEFAULT 0,
    userstatus integer NOT NULL DEFAULT 0,
    lastin timestamp NOT NULL DEFAULT localtimestamp,
    since timestamp NOT NULL DEFAULT localtimestamp,
    isalways smallint NOT NULL DEFAULT 0,
    isprovider smallint NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    issuper boolean NOT NULL DEFAULT false,
    dap_id text,
    collegepriv text NOT NULL DEFAULT '',
    associatedusers text NOT NULL DEFAULT '',
    specialty smallint,
    us_ext text NOT NULL DEFAULT '',
    modby_id integer
);

CREATE TABLE IF NOT EXISTS userslut (
    user_id integer NOT NULL,
    office_id integer NOT NULL,
    PRIMARY KEY (user_id, office_id)
);

-- Practitioners of the outside directory that ProviderSearchThru searches; the program only reads it.
CREATE TABLE IF NOT EXISTS doctors (
    id serial PRIMARY KEY,
    fullname text NOT NULL DEFAULT '',
    tcert1 integer NOT NULL DEFAULT 0,
    tcert2 integer NOT NULL DEFAULT 0,
    address text NOT NULL DEFAULT '',
    contact text NOT NULL DEFAULT ''
);

-- Sign-in within an organisation: the active user of org_id with this (encrypted) user name and
-- password; an off_id above 0 must be one of the user's offices. The sign-in stamps lastIn.
CREATE OR REPLACE FUNCTION userauth(username text, password text, org_id integer, off_id integer)
RETURNS SETOF users LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    UPDATE users u SET lastin = localtimestamp
    WHERE u.username = username AND u.password = password AND u.org_id = org_id AND u.status = 1
      AND (off_id < 1 OR EXISTS (SELECT 1 FROM userslut l WHERE l.user_id = u.id AND l.office_id = off_id))
    RETURNING u.*;
END $$;

-- Sign-in by the organisation's code (its encrypted kilid) instead of its id; stamps lastIn.
CREATE OR REPLACE FUNCTION userauthweb2(username text, password text, org_code text)
RETURNS SETOF users LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    UPDATE users u SET lastin = localtimestamp
    FROM organizations o
    WHERE o.id = u.org_id AND o.kilid = org_code
      AND u.username = username AND u.password = password AND u.status = 1
    RETURNING u.*;
END $$;

-- How many users, in any organisation, already sign in with this user name and password.
CREATE OR REPLACE FUNCTION userdupweb(username text, password text)
RETURNS integer LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN (SELECT count(*)::integer FROM users u WHERE u.username = username AND u.password = password);
END $$;

-- An id below 1 inserts a user and returns the new id; any other id updates that user (its
-- status, user status, lastIn and super flag have calls of their own).
CREATE OR REPLACE FUNCTION usersave_210826(ttitle_id smallint, firstname text, middlename text, lastname text, username text, password text,
    contactnum text, email text, imagefile text, gender smallint, privilege text, org_id integer, off_id integer, usertype integer,
    userlevel integer, isalways boolean, since timestamp, isprovider boolean, associatedusers text, dap_id text, specialty integer,
    collegepriv text, us_ext text, modby_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO users (ttitle_id, firstname, middlename, lastname, username, password, contactnum, email, imagefile, gender,
            privilege, org_id, off_id, usertype, userlevel, isalways, since, isprovider, associatedusers, dap_id, specialty,
            collegepriv, us_ext, modby_id)
        VALUES (ttitle_id, firstname, middlename, lastname, username, password, contactnum, email, imagefile, gender,
            privilege, org_id, off_id, usertype, userlevel, isalways::integer, since, isprovider::integer, associatedusers, dap_id, specialty,
            collegepriv, us_ext, modby_id)
        RETURNING users.id INTO id;
    ELSE
        UPDATE users u SET ttitle_id = ttitle_id, firstname = firstname, middlename = middlename, lastname = lastname,
            username = username, password = password, contactnum = contactnum, email = email, imagefile = imagefile,
            gender = gender, privilege = privilege, org_id = org_id, off_id = off_id, usertype = usertype, userlevel = userlevel,
            isalways = isalways::integer, since = since, isprovider = isprovider::integer, associatedusers = associatedusers,
            dap_id = dap_id, specialty = specialty, collegepriv = collegepriv, us_ext = us_ext, modby_id = modby_id
        WHERE u.id = id;
    END IF;
END $$;

-- Assigns a user to an office (doAssign) or takes the office away; setDef makes it the user's
-- default office.
CREATE OR REPLACE FUNCTION userlutsave(office_id integer, user_id integer, doassign boolean, setdef boolean)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF doassign THEN
        INSERT INTO userslut (user_id, office_id) VALUES (user_id, office_id) ON CONFLICT DO NOTHING;
    ELSE
        DELETE FROM userslut l WHERE l.user_id = user_id AND l.office_id = office_id;
    END IF;
    IF setdef THEN
        UPDATE users u SET off_id = office_id WHERE u.id = user_id;
    END IF;
END $$;

-- The ten active users of an office who signed in last; onlyFixed keeps those who are always in
-- the office (isAlways), onlyToday those who signed in today.
CREATE OR REPLACE FUNCTION usersgetlatesttopten(off_id integer, org_id integer, onlyfixed boolean, onlytoday boolean)
RETURNS SETOF users LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT u.* FROM users u
    WHERE u.org_id = org_id AND u.status = 1
      AND u.id IN (SELECT l.user_id FROM userslut l WHERE l.office_id = off_id)
      AND (NOT onlyfixed OR u.isalways = 1)
      AND (NOT onlytoday OR u.lastin >= current_date)
    ORDER BY u.lastin DESC
    LIMIT 10;
END $$;

-- Users of an organisation by a contact: typ 1 the contact number, 2 the e-mail, 3 the handle
-- (the encrypted user name the caller passes), -1 any of them.
CREATE OR REPLACE FUNCTION userssearchbycontact(org_id integer, contact text, typ integer)
RETURNS SETOF users LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT u.* FROM users u
    WHERE u.org_id = org_id
      AND ((typ IN (-1, 1) AND u.contactnum = contact)
        OR (typ IN (-1, 2) AND u.email = contact)
        OR (typ IN (-1, 3) AND u.username = contact))
    ORDER BY u.lastname, u.firstname;
END $$;

-- A row of the punch-clock search: the user and the punches in the range.
DO $$
BEGIN
    CREATE TYPE punchclockuser AS (id integer, ttitle_id smallint, firstname text, middlename text, lastname text, username text,
        password text, contactnum text, email text, imagefile text, gender smallint, privilege text, org_id integer, off_id integer,
        usertype integer, userlevel integer, userstatus integer, lastin timestamp, since timestamp, isalways smallint,
        isprovider smallint, status integer, issuper boolean, dap_id text, collegepriv text, associatedusers text, specialty smallint,
        us_ext text, modby_id integer, tfrom timestamp, tto timestamp, pi_typ smallint, tot double precision, attn integer,
        edits integer, office_id integer);
EXCEPTION WHEN duplicate_object THEN NULL;
END $$;

-- The users of an organisation in the offices off_ids (empty or -1: all), of the user types typ_f
-- and statuses status_f (comma lists, empty: all) whose first or last name starts with name_f, each
-- with the active punches of type pi_typ (-1: all) opened from tfrom to tto in those offices: tot
-- the minutes, attn the punches left open on an earlier day, edits the punches saved again. With
-- combine a user comes once, otherwise once for each office punched in (office_id); incZeros keeps
-- the users who punched nothing.
CREATE OR REPLACE FUNCTION userssearch4punchclock_300914(off_ids text, org_id integer, typ_f text, status_f text, name_f text,
    tfrom timestamp, tto timestamp, pi_typ integer, combine boolean, inczeros boolean)
RETURNS SETOF punchclockuser LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
DECLARE
    offices integer[] := string_to_array(nullif(off_ids, ''), ',')::integer[];
    anyoffice boolean := offices IS NULL OR -1 = ANY (offices);
BEGIN
    RETURN QUERY
    WITH p AS (
        SELECT pu.user_id, CASE WHEN combine THEN NULL ELSE pu.off_id END AS office_id, sum(pu.durtime) AS tot,
            count(*) FILTER (WHERE pu.clstime IS NULL AND pu.opntime < current_date)::integer AS attn,
            count(*) FILTER (WHERE pu.edited)::integer AS edits
        FROM upunchins pu
        WHERE pu.org_id = org_id AND pu.status = 1 AND pu.opntime BETWEEN tfrom AND tto
          AND (pi_typ = -1 OR pu.opntyp = pi_typ) AND (anyoffice OR pu.off_id = ANY (offices))
        GROUP BY 1, 2)
    SELECT u.id, u.ttitle_id, u.firstname, u.middlename, u.lastname, u.username, u.password, u.contactnum, u.email, u.imagefile,
        u.gender, u.privilege, u.org_id, u.off_id, u.usertype, u.userlevel, u.userstatus, u.lastin, u.since, u.isalways,
        u.isprovider, u.status, u.issuper, u.dap_id, u.collegepriv, u.associatedusers, u.specialty, u.us_ext, u.modby_id,
        tfrom, tto, pi_typ::smallint, p.tot, p.attn, p.edits, coalesce(p.office_id, u.off_id)
    FROM users u LEFT JOIN p ON p.user_id = u.id
    WHERE u.org_id = org_id
      AND (anyoffice OR EXISTS (SELECT 1 FROM userslut l WHERE l.user_id = u.id AND l.office_id = ANY (offices)))
      AND (coalesce(typ_f, '') = '' OR u.usertype = ANY (string_to_array(typ_f, ',')::integer[]))
      AND (coalesce(status_f, '') = '' OR u.status = ANY (string_to_array(status_f, ',')::integer[]))
      AND (u.firstname LIKE coalesce(name_f, '') || '%' OR u.lastname LIKE coalesce(name_f, '') || '%')
      AND (inczeros OR p.tot > 0)
    ORDER BY u.lastname, u.firstname, u.id, 36;
END $$;

-- Patients:
-- A user's history entries (cclienthistory, ClientDAO.sql) from "from" to "to" of the actions in the
-- comma-separated filter (empty or -1: any), oldest first, and the days they fall on.
CREATE OR REPLACE FUNCTION userhistoryget(user_id integer, "from" timestamp, "to" timestamp, filter text)
RETURNS SETOF cclienthistory LANGUAGE sql STABLE AS $$
SELECT * FROM cclienthistory h WHERE h.user_id = $1 AND h.timestamp >= $2 AND h.timestamp <= $3 AND inlist($4, h.taction_id) ORDER BY h.timestamp, h.id $$;

CREATE OR REPLACE FUNCTION userhistorygetdates(user_id integer, tfrom timestamp, tto timestamp)
RETURNS TABLE (hist_date timestamp) LANGUAGE sql STABLE AS $$
SELECT DISTINCT date_trunc('day', h.timestamp) FROM cclienthistory h WHERE h.user_id = $1 AND h.timestamp >= $2 AND h.timestamp <= $3 ORDER BY 1 $$;

-- Messaging and the dental school:
-- The dental school's students: a user (user_id) with a student number, class (group_id), program
-- (typ), progress and status (sstatus). No DAO saves them.
CREATE TABLE IF NOT EXISTS sstudents (
    user_id integer PRIMARY KEY,
    typ integer NOT NULL DEFAULT 0,
    num text NOT NULL DEFAULT '',
    group_id integer,
    subgroup_id integer,
    emergencynum text NOT NULL DEFAULT '',
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    progress integer NOT NULL DEFAULT 0,
    checklist text NOT NULL DEFAULT '',
    tbirthdate timestamp,
    tgraduated timestamp,
    extendedinfo text,
    paddress text,
    laddress text,
    iscoursereg boolean NOT NULL DEFAULT false,
    sstatus integer NOT NULL DEFAULT 0,
    intstd boolean
);

-- A student's place in a course (typ 42, a class) and the bits of its sections. No DAO saves them.
CREATE TABLE IF NOT EXISTS sstudentcourseslut (
    id serial PRIMARY KEY,
    student_id integer NOT NULL,
    course_id integer NOT NULL,
    section integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    typ integer NOT NULL DEFAULT 0
);
