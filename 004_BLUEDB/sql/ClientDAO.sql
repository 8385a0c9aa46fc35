-- Patients (ClientDAO). Their names are kept encrypted in efn, emn and eln (EncryptByPassPhrase with the
-- pass-phrase the code passes); firstName, middleName and lastName are the plain columns that a read
-- falls back to.
CREATE TABLE IF NOT EXISTS cclient (
    id serial PRIMARY KEY,
    ttitle_id smallint NOT NULL DEFAULT 0,
    efn bytea,
    emn bytea,
    eln bytea,
    firstname text NOT NULL DEFAULT '',
    middlename text NOT NULL DEFAULT '',
    lastname text NOT NULL DEFAULT '',
    tclient_id smallint NOT NULL DEFAULT 0,
    tethnicity_id smallint NOT NULL DEFAULT 0,
    gender smallint NOT NULL DEFAULT 0,
    timebirthdate timestamp NOT NULL DEFAULT '1900-01-01',
    imagefile text NOT NULL DEFAULT '',
    nameemergency text NOT NULL DEFAULT '',
    contactemergency text NOT NULL DEFAULT '',
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1,
    group_id integer,
    placebirth text NOT NULL DEFAULT '',
    marital smallint NOT NULL DEFAULT 0,
    curstatus smallint NOT NULL DEFAULT 0,
    defuser_id integer,
    d_factor smallint NOT NULL DEFAULT 0,
    tcreated timestamp DEFAULT localtimestamp,
    tlast timestamp,
    onconnect boolean NOT NULL DEFAULT false,
    password text NOT NULL DEFAULT '',
    username text NOT NULL DEFAULT '',
    tpssset timestamp,
    connect_typ smallint NOT NULL DEFAULT 0,
    tlastverified timestamp,
    comm_typ smallint NOT NULL DEFAULT 0,
    extractteeth text NOT NULL DEFAULT '',
    user_ids text
);

-- The patients' history: what a user did for a patient (tAction_id; 1 is a presentation shown) and on
-- which record (_table1_id, _table2_id), within a visit (parent_id, a cclientsessions id) or none.
CREATE TABLE IF NOT EXISTS cclienthistory (
    id bigserial PRIMARY KEY,
    parent_id bigint,
    client_id integer NOT NULL,
    user_id integer NOT NULL,
    taction_id integer NOT NULL,
    _table1_id integer NOT NULL DEFAULT 0,
    _table2_id integer,
    timestamp timestamp NOT NULL DEFAULT localtimestamp,
    off_id integer,
    org_id integer NOT NULL DEFAULT 0
);

-- Links between two patients (cClientLinks, saved by ClientDAO.ClientsLink); the forms, layouts and
-- alerts of a patient are listed with those of the patients linked to it.
CREATE TABLE IF NOT EXISTS cclientlinks (
    id serial PRIMARY KEY,
    id_from integer NOT NULL,
    id_to integer NOT NULL,
    user_id integer
);

-- A patient's phone numbers and e-mail addresses. ev holds the value in the code's own encryption
-- (lower-cased), value the plain form older rows kept; val_refined the digits of a phone number.
CREATE TABLE IF NOT EXISTS cclientcontact (
    id serial PRIMARY KEY,
    cclient_id integer NOT NULL,
    tcontact_id smallint NOT NULL DEFAULT 0,
    value text NOT NULL DEFAULT '',
    ev text,
    val_refined text NOT NULL DEFAULT '',
    bpreferred boolean NOT NULL DEFAULT false,
    isverified boolean NOT NULL DEFAULT false,
    tverified timestamp,
    code text,
    user_id integer
);

-- A patient's addresses: ea1, ea2, eu, ec1, es, ec2 and ez hold address1, address2, unit, city,
-- state_province, country and zip_postal in the code's own encryption; the plain columns are what
-- older rows kept.
CREATE TABLE IF NOT EXISTS cclientlocation (
    id serial PRIMARY KEY,
    cclient_id integer NOT NULL,
    address1 text NOT NULL DEFAULT '',
    address2 text NOT NULL DEFAULT '',
    unit text NOT NULL DEFAULT '',
    city text NOT NULL DEFAULT '',
    state_province text NOT NULL DEFAULT '',
    country text NOT NULL DEFAULT '',
    zip_postal text NOT NULL DEFAULT '',
    ea1 text,
    ea2 text,
    eu text,
    ec1 text,
    es text,
    ec2 text,
    ez text,
    user_id integer
);

-- Medical, financial and other alerts on a patient; ev holds the text in the code's own encryption.
CREATE TABLE IF NOT EXISTS cclientalert (
    id serial PRIMARY KEY,
    cclient_id integer NOT NULL,
    talert_id smallint NOT NULL DEFAULT 0,
    tcolor_id smallint NOT NULL DEFAULT 0,
    value text NOT NULL DEFAULT '',
    ev text,
    user_id integer,
    ref_id integer,
    tfrom timestamp,
    tto timestamp,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp,
    status smallint NOT NULL DEFAULT 1
);

-- The offices a patient is assigned to, from tfrom to tto (NULL: open).
CREATE TABLE IF NOT EXISTS cclientlut (
    client_id integer NOT NULL,
    office_id integer NOT NULL,
    tfrom timestamp,
    tto timestamp,
    PRIMARY KEY (client_id, office_id)
);

-- Families and other groups of patients, with their default (guarantor) patient and user.
CREATE TABLE IF NOT EXISTS cclientgroups (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    name text NOT NULL DEFAULT '',
    defclient_id integer,
    defuser_id integer,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp
);

-- Revisions of history entries (cancelled, restored, time changed); prev keeps what was replaced.
CREATE TABLE IF NOT EXISTS chistoryrevs (
    id bigserial PRIMARY KEY,
    hist_id bigint NOT NULL,
    user_id integer NOT NULL,
    revaction integer NOT NULL,
    prev text,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp
);

-- Consent signatures: the image file of the signature and who signed (typ, SignatureTypes).
CREATE TABLE IF NOT EXISTS csigniture (
    id serial PRIMARY KEY,
    client_id integer,
    filename text NOT NULL DEFAULT '',
    user_id integer NOT NULL DEFAULT 0,
    typ integer NOT NULL DEFAULT 0,
    note text NOT NULL DEFAULT '',
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp
);

-- Notes on a patient; ev holds the text in the code's own encryption.
CREATE TABLE IF NOT EXISTS notes (
    id serial PRIMARY KEY,
    client_id integer,
    tnote_id smallint NOT NULL DEFAULT 0,
    value text NOT NULL DEFAULT '',
    ev text,
    user_id integer,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp,
    visibletoall boolean NOT NULL DEFAULT true,
    org_id integer NOT NULL DEFAULT 0,
    service_id integer,
    priority smallint NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1
);

-- Visits: a session opens (topened) and stays active while status is 1 and tclosed is NULL.
CREATE TABLE IF NOT EXISTS cclientsessions (
    id bigserial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer,
    user_id integer,
    client_id integer NOT NULL,
    typ integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    topened timestamp NOT NULL DEFAULT localtimestamp,
    tclosed timestamp
);

-- The phone-call log: calls to and from a patient, requested and returned.
CREATE TABLE IF NOT EXISTS cclientcalltrax (
    id bigserial PRIMARY KEY,
    client_id integer NOT NULL,
    org_id integer NOT NULL DEFAULT 0,
    typ integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    datecreated timestamp NOT NULL DEFAULT localtimestamp,
    daterequested timestamp NOT NULL DEFAULT localtimestamp,
    datereturned timestamp,
    objdata text NOT NULL DEFAULT '',
    ref_id integer NOT NULL DEFAULT 0,
    ref_typ integer NOT NULL DEFAULT 0,
    contactnum text NOT NULL DEFAULT ''
);

-- Vital signs and body measurements (recordtyp, BodyRecordType).
CREATE TABLE IF NOT EXISTS cclientbodyrecords (
    id serial PRIMARY KEY,
    client_id integer NOT NULL,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp,
    recordtyp smallint NOT NULL DEFAULT 0,
    value double precision NOT NULL DEFAULT 0,
    note text NOT NULL DEFAULT '',
    user_id integer
);

-- The row the patient lists give back: a patient with its names decrypted (fn, mn, ln).
CREATE OR REPLACE VIEW cclientnamed AS SELECT c.*, ''::text AS fn, ''::text AS mn, ''::text AS ln FROM cclient c WHERE false;

CREATE OR REPLACE FUNCTION clientnamed(ramz text) RETURNS SETOF cclientnamed LANGUAGE sql STABLE AS $$
SELECT c.*, decryptbypassphrase($1, c.efn), decryptbypassphrase($1, c.emn), decryptbypassphrase($1, c.eln) FROM cclient c $$;

-- True when the comma-separated list is empty or -1 (no filter) or holds the value.
CREATE OR REPLACE FUNCTION inlist(list text, value integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
SELECT coalesce($1, '') IN ('', '-1') OR $2::text = ANY (string_to_array(replace($1, ' ', ''), ',')) $$;

-- An id below 1 inserts a patient and returns its new id, any other id updates it. The names are
-- stored encrypted with the pass-phrase the code passes.
CREATE OR REPLACE FUNCTION clientsave(ttitle_id integer, firstname text, middlename text, lastname text, tclient_id integer, tethnicity_id integer, timebirthdate timestamp, nameemergency text, contactemergency text, imagefile text, gender integer, org_id integer, user_id integer, off_id integer, placebirth text, marital integer, ramz text, defuser_id integer, change_user_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclient (ttitle_id, efn, emn, eln, tclient_id, tethnicity_id, timebirthdate, nameemergency, contactemergency, imagefile, gender, org_id, off_id, placebirth, marital, defuser_id)
        VALUES (ttitle_id, encryptbypassphrase(ramz, firstname), encryptbypassphrase(ramz, middlename), encryptbypassphrase(ramz, lastname), tclient_id, tethnicity_id, timebirthdate,
                nameemergency, contactemergency, imagefile, gender, org_id, off_id, placebirth, marital, defuser_id)
        RETURNING cclient.id INTO id;
    ELSE
        UPDATE cclient c SET ttitle_id = ttitle_id, efn = encryptbypassphrase(ramz, firstname), emn = encryptbypassphrase(ramz, middlename), eln = encryptbypassphrase(ramz, lastname),
            tclient_id = tclient_id, tethnicity_id = tethnicity_id, timebirthdate = timebirthdate, nameemergency = nameemergency, contactemergency = contactemergency,
            imagefile = imagefile, gender = gender, org_id = org_id, placebirth = placebirth, marital = marital, defuser_id = defuser_id
        WHERE c.id = id;
    END IF;
END $$;

-- The patients of an organisation whose name holds the filter ("first last" or "last first"), with a
-- status in the comma-separated list (empty or -1: any), in the office (-1: any; the patient's
-- default office or one it is assigned to); a user not privy to all patients sees only those whose
-- default user is he.
CREATE OR REPLACE FUNCTION clientsearchbystatus(org_id integer, off_id integer, filter text, status text, ramz text, user_id integer, user_is_privy boolean)
RETURNS SETOF cclientnamed LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT n.* FROM clientnamed(ramz) n
    WHERE n.org_id = org_id AND inlist(status, n.status)
      AND (off_id = -1 OR n.off_id = off_id OR EXISTS (SELECT 1 FROM cclientlut l WHERE l.client_id = n.id AND l.office_id = off_id))
      AND (user_is_privy OR n.defuser_id = user_id)
      AND (coalesce(n.fn, '') || ' ' || coalesce(n.ln, '') LIKE '%' || coalesce(filter, '') || '%'
           OR coalesce(n.ln, '') || ' ' || coalesce(n.fn, '') LIKE '%' || coalesce(filter, '') || '%')
    ORDER BY n.ln, n.fn, n.id;
END $$;

-- As clientsearchbystatus, for one status (-1: any).
CREATE OR REPLACE FUNCTION clientsearch(org_id integer, off_id integer, filter text, status integer, ramz text, user_id integer, user_is_privy boolean)
RETURNS SETOF cclientnamed LANGUAGE sql STABLE AS $$
SELECT * FROM clientsearchbystatus($1, $2, $3, $4::text, $5, $6, $7) $$;

-- The patients of an organisation that no office lists: assigned to none, their default office
-- none or the given one (-1: any).
CREATE OR REPLACE FUNCTION clientsnotfound(org_id integer, off_id integer, ramz text)
RETURNS SETOF cclientnamed LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT n.* FROM clientnamed(ramz) n
    WHERE n.org_id = org_id AND (off_id = -1 OR n.off_id IN (0, off_id))
      AND NOT EXISTS (SELECT 1 FROM cclientlut l WHERE l.client_id = n.id)
    ORDER BY n.id;
END $$;

-- The patients of an organisation created from tfrom to tto, in the office (-1: any), whose default
-- user is in the comma-separated user list (empty or -1: any).
CREATE OR REPLACE FUNCTION clientget(org_id integer, off_id integer, user_id text, tfrom timestamp, tto timestamp, ramz text)
RETURNS SETOF cclientnamed LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT n.* FROM clientnamed(ramz) n
    WHERE n.org_id = org_id AND n.tcreated >= tfrom AND n.tcreated <= tto AND inlist(user_id, n.defuser_id)
      AND (off_id = -1 OR n.off_id = off_id OR EXISTS (SELECT 1 FROM cclientlut l WHERE l.client_id = n.id AND l.office_id = off_id))
    ORDER BY n.id;
END $$;

-- The patients of an organisation with history from tfrom to tto by a user of the list (empty or -1:
-- any) in the office (-1: any), of the action given (-1: any).
CREATE OR REPLACE FUNCTION clientswithhistory(org_id integer, off_id integer, user_ids text, tfrom timestamp, tto timestamp, ramz text, action_id integer)
RETURNS SETOF cclientnamed LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT n.* FROM clientnamed(ramz) n
    WHERE n.org_id = org_id AND EXISTS (
        SELECT 1 FROM cclienthistory h
        WHERE h.client_id = n.id AND h.timestamp >= tfrom AND h.timestamp <= tto AND inlist(user_ids, h.user_id)
          AND (action_id = -1 OR h.taction_id = action_id) AND (off_id = -1 OR h.off_id = off_id))
    ORDER BY n.id;
END $$;

-- The patients the users of the list viewed (VIEW = Patient_Viewed, 16) from tfrom to tto.
CREATE OR REPLACE FUNCTION userclientseen(org_id integer, off_id integer, user_id text, tfrom timestamp, tto timestamp, ramz text)
RETURNS SETOF cclientnamed LANGUAGE sql STABLE AS $$
SELECT * FROM clientswithhistory($1, $2, $3, $4, $5, $6, 16) $$;

CREATE OR REPLACE FUNCTION clientgetbyhistory(org_id integer, off_id integer, user_id text, tfrom timestamp, tto timestamp, ramz text)
RETURNS SETOF cclientnamed LANGUAGE sql STABLE AS $$
SELECT * FROM clientswithhistory($1, $2, $3, $4, $5, $6, -1) $$;

-- user_id -1: any user.
CREATE OR REPLACE FUNCTION clientswithhistoryget_2(org_id integer, off_id integer, user_id integer, "from" timestamp, "to" timestamp, ramz text)
RETURNS SETOF cclientnamed LANGUAGE sql STABLE AS $$
SELECT * FROM clientswithhistory($1, $2, $3::text, $4, $5, $6, -1) $$;

-- The patient whose portal user name and password these are.
CREATE OR REPLACE FUNCTION clientauth(username text, password text, ramz text)
RETURNS SETOF cclientnamed LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT n.* FROM clientnamed(ramz) n WHERE n.username <> '' AND n.username = username AND n.password = password ORDER BY n.id;
END $$;

-- The functions that change rows the code counts give back the ids of the rows changed.
-- Sets a patient's portal user name and password and puts the patient on the portal; a user name
-- another patient has changes nothing.
CREATE OR REPLACE FUNCTION clientupdusrpss(client_id integer, username text, password text)
RETURNS SETOF integer LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    UPDATE cclient c SET username = username, password = password, tpssset = localtimestamp, onconnect = true
    WHERE c.id = client_id AND NOT EXISTS (SELECT 1 FROM cclient o WHERE o.username = username AND o.id <> client_id)
    RETURNING c.id;
END $$;

CREATE OR REPLACE FUNCTION clientsetconnectcommstatus(client_id integer, connect_typ integer, comm_typ integer)
RETURNS SETOF integer LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY UPDATE cclient c SET connect_typ = connect_typ, comm_typ = comm_typ WHERE c.id = client_id RETURNING c.id;
END $$;

-- tverified NULL clears the date.
CREATE OR REPLACE FUNCTION clientsetinfolastverified(client_id integer, user_id integer, tverified timestamp)
RETURNS SETOF integer LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY UPDATE cclient c SET tlastverified = tverified WHERE c.id = client_id RETURNING c.id;
END $$;

-- Sets when the patient was last seen (tlast NULL: now); unless forced, only a later time replaces
-- the one kept.
CREATE OR REPLACE FUNCTION clientupdatelastseen(client_id integer, user_id integer, app_id integer, force boolean, tlast timestamp)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE cclient c SET tlast = coalesce(tlast, localtimestamp)
    WHERE c.id = client_id AND (force OR c.tlast IS NULL OR c.tlast < coalesce(tlast, localtimestamp));
END $$;

-- Assigns a patient to an office (and, with setdef, makes it the default one) or takes the
-- assignment away.
CREATE OR REPLACE FUNCTION clientlutsave(client_id integer, office_id integer, user_id integer, doassign boolean, setdef boolean, tfrom timestamp, tto timestamp)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF doassign THEN
        INSERT INTO cclientlut (client_id, office_id, tfrom, tto) VALUES (client_id, office_id, tfrom, tto)
        ON CONFLICT ON CONSTRAINT cclientlut_pkey DO UPDATE SET tfrom = excluded.tfrom, tto = excluded.tto;
        IF setdef THEN
            UPDATE cclient c SET off_id = office_id WHERE c.id = client_id;
        END IF;
    ELSE
        DELETE FROM cclientlut l WHERE l.client_id = client_id AND l.office_id = office_id;
    END IF;
END $$;

-- group_id below 1 takes the patient out of its group.
CREATE OR REPLACE FUNCTION clientsetgroup(client_id integer, group_id integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE cclient c SET group_id = CASE WHEN group_id > 0 THEN group_id END WHERE c.id = client_id;
END $$;

CREATE OR REPLACE FUNCTION clientslink(id_from integer, id_to integer, user_id integer, unlink boolean)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF unlink THEN
        DELETE FROM cclientlinks l WHERE (l.id_from = id_from AND l.id_to = id_to) OR (l.id_from = id_to AND l.id_to = id_from);
    ELSIF NOT EXISTS (SELECT 1 FROM cclientlinks l WHERE (l.id_from = id_from AND l.id_to = id_to) OR (l.id_from = id_to AND l.id_to = id_from)) THEN
        INSERT INTO cclientlinks (id_from, id_to, user_id) VALUES (id_from, id_to, user_id);
    END IF;
END $$;

-- defclient_id below 1: the group has no default patient.
CREATE OR REPLACE FUNCTION clientgroupsave(org_id integer, name text, defclient_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientgroups (org_id, name, defclient_id) VALUES (org_id, name, CASE WHEN defclient_id > 0 THEN defclient_id END)
        RETURNING cclientgroups.id INTO id;
    ELSE
        UPDATE cclientgroups g SET org_id = org_id, name = name, defclient_id = CASE WHEN defclient_id > 0 THEN defclient_id END WHERE g.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION clientcontactsave_161219(cclient_id integer, tcontact_id integer, value text, user_id integer, ev text, preferred boolean, val_refined text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientcontact (cclient_id, tcontact_id, value, ev, val_refined, bpreferred, user_id)
        VALUES (cclient_id, tcontact_id, value, ev, val_refined, preferred, user_id)
        RETURNING cclientcontact.id INTO id;
    ELSE
        UPDATE cclientcontact t SET cclient_id = cclient_id, tcontact_id = tcontact_id, value = value, ev = ev, val_refined = val_refined, bpreferred = preferred, user_id = user_id
        WHERE t.id = id;
    END IF;
END $$;

-- The code a patient signs up to the portal with, on one of its contacts.
CREATE OR REPLACE FUNCTION clientcontactsetcode(id integer, code text, client_id integer)
RETURNS SETOF integer LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY UPDATE cclientcontact t SET code = code WHERE t.id = id AND t.cclient_id = client_id RETURNING t.id;
END $$;

CREATE OR REPLACE FUNCTION clientcontactverify(id integer)
RETURNS SETOF integer LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY UPDATE cclientcontact t SET isverified = true, tverified = localtimestamp WHERE t.id = id RETURNING t.id;
END $$;

-- The address fields come encrypted by the code and go to the encrypted columns.
CREATE OR REPLACE FUNCTION clientlocationsave(cclient_id integer, address1 text, address2 text, unit text, city text, state_province text, country text, zip_postal text, user_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientlocation (cclient_id, ea1, ea2, eu, ec1, es, ec2, ez, user_id)
        VALUES (cclient_id, address1, address2, unit, city, state_province, country, zip_postal, user_id)
        RETURNING cclientlocation.id INTO id;
    ELSE
        UPDATE cclientlocation l SET cclient_id = cclient_id, ea1 = address1, ea2 = address2, eu = unit, ec1 = city, es = state_province, ec2 = country, ez = zip_postal, user_id = user_id
        WHERE l.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION clientalertsave(cclient_id integer, talert_id integer, tcolor_id integer, value text, user_id integer, ref_id integer, tfrom timestamp, tto timestamp, ev text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientalert (cclient_id, talert_id, tcolor_id, value, ev, user_id, ref_id, tfrom, tto)
        VALUES (cclient_id, talert_id, tcolor_id, value, ev, user_id, ref_id, tfrom, tto)
        RETURNING cclientalert.id INTO id;
    ELSE
        UPDATE cclientalert a SET cclient_id = cclient_id, talert_id = talert_id, tcolor_id = tcolor_id, value = value, ev = ev, user_id = user_id, ref_id = ref_id, tfrom = tfrom, tto = tto
        WHERE a.id = id;
    END IF;
END $$;

-- ttimestamp NULL: now; service_id below 1: no service.
CREATE OR REPLACE FUNCTION clientnotesave_160929(value text, tnote_id integer, user_id integer, client_id integer, ttimestamp timestamp, visibletoall boolean, org_id integer, service_id integer, ev text, priority integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO notes (value, tnote_id, user_id, client_id, ttimestamp, visibletoall, org_id, service_id, ev, priority)
        VALUES (value, tnote_id, user_id, client_id, coalesce(ttimestamp, localtimestamp), visibletoall, org_id, CASE WHEN service_id > 0 THEN service_id END, ev, priority)
        RETURNING notes.id INTO id;
    ELSE
        UPDATE notes n SET value = value, tnote_id = tnote_id, user_id = user_id, client_id = client_id, ttimestamp = coalesce(ttimestamp, n.ttimestamp), visibletoall = visibletoall,
            org_id = org_id, service_id = CASE WHEN service_id > 0 THEN service_id END, ev = ev, priority = priority
        WHERE n.id = id;
    END IF;
END $$;

-- Adds a history entry; its office and organisation are the patient's (the user's organisation for
-- no patient).
CREATE OR REPLACE FUNCTION clienthistorysave(client_id integer, user_id integer, taction_id integer, _table1_id integer, _table2_id integer, parent_id bigint, OUT id bigint)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO cclienthistory (parent_id, client_id, user_id, taction_id, _table1_id, _table2_id, off_id, org_id)
    SELECT parent_id, client_id, user_id, taction_id, _table1_id, _table2_id, c.off_id, coalesce(c.org_id, u.org_id, 0)
    FROM (SELECT 1) AS one LEFT JOIN cclient c ON c.id = client_id LEFT JOIN users u ON u.id = user_id
    RETURNING cclienthistory.id INTO id;
END $$;

-- Moves a history entry to another time and keeps the time it had as a revision (Time_Changed, 4);
-- new_time NULL changes nothing.
CREATE OR REPLACE FUNCTION clienthistoryupdtime(hist_id bigint, user_id integer, new_time timestamp)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO chistoryrevs (hist_id, user_id, revaction, prev)
    SELECT h.id, user_id, 4, h.timestamp::text FROM cclienthistory h WHERE h.id = hist_id AND new_time IS NOT NULL;
    UPDATE cclienthistory h SET timestamp = new_time WHERE h.id = hist_id AND new_time IS NOT NULL;
END $$;

-- A patient's history entries of the actions in the comma-separated filter (empty or -1: any), by
-- the user (-1: any), in the office (-1: any; entries of no office always count).
CREATE OR REPLACE FUNCTION clienthistoryof(client_id integer, filter text, user_id integer, off_id integer)
RETURNS SETOF cclienthistory LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT h.* FROM cclienthistory h
    WHERE h.client_id = client_id AND inlist(filter, h.taction_id) AND (user_id = -1 OR h.user_id = user_id)
      AND (off_id = -1 OR h.off_id IS NULL OR h.off_id IN (0, off_id));
END $$;

-- The entries from tfrom to tto later than timeidx, oldest first.
CREATE OR REPLACE FUNCTION clienthistoryget_220221(client_id integer, tfrom timestamp, tto timestamp, filter text, user_id integer, timeidx timestamp, off_id integer)
RETURNS SETOF cclienthistory LANGUAGE sql STABLE AS $$
SELECT * FROM clienthistoryof($1, $4, $5, $7) h WHERE h.timestamp >= $2 AND h.timestamp <= $3 AND h.timestamp > $6 ORDER BY h.timestamp, h.id $$;

-- A page around tsearch: the previous entries before it and the after entries from it on, oldest
-- first.
CREATE OR REPLACE FUNCTION clienthistorygetpage_220221(client_id integer, tsearch timestamp, filter text, user_id integer, previous integer, after integer, off_id integer)
RETURNS SETOF cclienthistory LANGUAGE sql STABLE AS $$
SELECT * FROM (
    (SELECT * FROM clienthistoryof($1, $3, $4, $7) h WHERE h.timestamp < $2 ORDER BY h.timestamp DESC, h.id DESC LIMIT greatest($5, 0))
    UNION ALL
    (SELECT * FROM clienthistoryof($1, $3, $4, $7) h WHERE h.timestamp >= $2 ORDER BY h.timestamp, h.id LIMIT greatest($6, 0))) page
ORDER BY page.timestamp, page.id $$;

-- The days from tfrom to tto on which the patient has history.
CREATE OR REPLACE FUNCTION clienthistorygetdates_220221(client_id integer, tfrom timestamp, tto timestamp, off_id integer)
RETURNS TABLE (hist_date timestamp) LANGUAGE sql STABLE AS $$
SELECT DISTINCT date_trunc('day', h.timestamp) FROM clienthistoryof($1, '', -1, $4) h WHERE h.timestamp >= $2 AND h.timestamp <= $3 ORDER BY 1 $$;

-- A new signature adds its history entry (Signature_Customer_Initial, 329, for an initial;
-- Signature_Supervisor, 330, otherwise), which the code then moves to the signature's time.
CREATE OR REPLACE FUNCTION signituresave(client_id integer, filename text, user_id integer, typ integer, note text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO csigniture (client_id, filename, user_id, typ, note) VALUES (client_id, filename, user_id, typ, note)
        RETURNING csigniture.id INTO id;
        PERFORM clienthistorysave(client_id, user_id, CASE WHEN typ = 2 THEN 329 ELSE 330 END, id, NULL, NULL);
    ELSE
        UPDATE csigniture s SET client_id = client_id, filename = filename, user_id = user_id, typ = typ, note = note WHERE s.id = id;
    END IF;
END $$;

-- An id below 1 opens a visit now.
CREATE OR REPLACE FUNCTION clientsessionsave(org_id integer, off_id integer, user_id integer, client_id integer, typ integer, status integer, INOUT id bigint)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientsessions (org_id, off_id, user_id, client_id, typ, status) VALUES (org_id, off_id, user_id, client_id, typ, status)
        RETURNING cclientsessions.id INTO id;
    ELSE
        UPDATE cclientsessions s SET org_id = org_id, off_id = off_id, user_id = user_id, client_id = client_id, typ = typ, status = status WHERE s.id = id;
    END IF;
END $$;

-- Closes the patient's open visit.
CREATE OR REPLACE FUNCTION clientsessionclose(id integer, client_id integer, user_id integer, org_id integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE cclientsessions s SET tclosed = localtimestamp WHERE s.id = id AND s.client_id = client_id AND s.org_id = org_id AND s.tclosed IS NULL;
END $$;

CREATE OR REPLACE FUNCTION clientcalltraxsave(client_id integer, org_id integer, typ integer, status integer, daterequested timestamp, datereturned timestamp, objdata text, ref_id integer, ref_typ integer, contactnum text, INOUT id bigint)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientcalltrax (client_id, org_id, typ, status, daterequested, datereturned, objdata, ref_id, ref_typ, contactnum)
        VALUES (client_id, org_id, typ, status, daterequested, datereturned, objdata, ref_id, ref_typ, contactnum)
        RETURNING cclientcalltrax.id INTO id;
    ELSE
        UPDATE cclientcalltrax t SET client_id = client_id, org_id = org_id, typ = typ, status = status, daterequested = daterequested, datereturned = datereturned,
            objdata = objdata, ref_id = ref_id, ref_typ = ref_typ, contactnum = contactnum
        WHERE t.id = id;
    END IF;
END $$;

-- ttimestamp NULL: now.
CREATE OR REPLACE FUNCTION clientbodyrecordsave(client_id integer, ttimestamp timestamp, recordtyp integer, value double precision, note text, user_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientbodyrecords (client_id, ttimestamp, recordtyp, value, note, user_id)
        VALUES (client_id, coalesce(ttimestamp, localtimestamp), recordtyp, value, note, user_id)
        RETURNING cclientbodyrecords.id INTO id;
    ELSE
        UPDATE cclientbodyrecords b SET client_id = client_id, ttimestamp = coalesce(ttimestamp, b.ttimestamp), recordtyp = recordtyp, value = value, note = note, user_id = user_id
        WHERE b.id = id;
    END IF;
END $$;
