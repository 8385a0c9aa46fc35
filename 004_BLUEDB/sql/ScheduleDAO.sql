-- Scheduling (ScheduleDAO): calendars and the working hours on them (user schedules), appointments,
-- recall advice (next appointments) with its reasons, and the pick lists (iLists).

-- provider_typ 1 is a user (Users.id in provider_id).
CREATE TABLE IF NOT EXISTS calendars (
    id serial PRIMARY KEY,
    off_id integer NOT NULL DEFAULT 0,
    name text NOT NULL DEFAULT '',
    provider_id integer NOT NULL DEFAULT 0,
    provider_typ smallint NOT NULL DEFAULT 0,
    typ smallint NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1,
    do_show boolean NOT NULL DEFAULT true
);

-- A block of working hours (or other user status, typ) on a calendar. rep_typ repeats it from the day
-- of tfrom: 1 weekly, 3 every two weeks, 4 every four weeks; any other value holds for that day only.
CREATE TABLE IF NOT EXISTS userschedules (
    id serial PRIMARY KEY,
    off_id integer NOT NULL DEFAULT 0,
    tfrom timestamp NOT NULL,
    tto timestamp NOT NULL,
    typ smallint NOT NULL DEFAULT 0,
    rep_typ integer NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1,
    cal_id integer NOT NULL,
    group_id integer
);

-- status is the code's AppStatusType (4 cancelled). The flags the code's inline SQL sets to 1 or 0
-- (isConfirmed, isPreConfirmed, iseConsult) are smallint and read back as boolean; isPreConfirmed is
-- the third of the four flags in options. client_seated: the patient is seated for this appointment.
CREATE TABLE IF NOT EXISTS appointments (
    id serial PRIMARY KEY,
    office_id integer NOT NULL DEFAULT 0,
    client_id integer,
    appfrom timestamp NOT NULL,
    appto timestamp NOT NULL,
    reason text NOT NULL DEFAULT '',
    detail text NOT NULL DEFAULT '',
    forcast numeric(19,4) NOT NULL DEFAULT 0,
    alertminprior integer NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1,
    options text NOT NULL DEFAULT '',
    notes text NOT NULL DEFAULT '',
    followup integer,
    appplaced timestamp NOT NULL DEFAULT localtimestamp,
    isconfirmed smallint NOT NULL DEFAULT 0,
    ispreconfirmed smallint NOT NULL DEFAULT 0,
    cal_id integer NOT NULL DEFAULT -1,
    placedby_id integer,
    lastmodified timestamp,
    user_id integer,
    drcompleted smallint NOT NULL DEFAULT 0,
    whycancel text,
    rescheduled boolean NOT NULL DEFAULT false,
    client_seated boolean NOT NULL DEFAULT false,
    tpresent timestamp,
    tconfsent timestamp,
    tquestionnaire timestamp,
    iseconsult smallint NOT NULL DEFAULT 0,
    question_typ integer,
    treattyp text NOT NULL DEFAULT ''
);

-- Recall advice: book the patient again in book_in units of unit_typ (1 day, 2 week, 3 month, 4 year,
-- 5 as soon as possible) from the day it was advised; tdue is that day. Once booked, app_id is the
-- appointment.
CREATE TABLE IF NOT EXISTS appointmentsnext (
    id serial PRIMARY KEY,
    client_id integer,
    user_id integer,
    pref_time integer NOT NULL DEFAULT 0,
    pref_from integer NOT NULL DEFAULT -1,
    pref_to integer NOT NULL DEFAULT -1,
    tadvised timestamp NOT NULL DEFAULT localtimestamp,
    book_in integer NOT NULL DEFAULT 0,
    unit_typ integer NOT NULL DEFAULT 0,
    dur_min integer NOT NULL DEFAULT 0,
    on_side boolean NOT NULL DEFAULT false,
    off_id integer,
    booked_by integer,
    app_id integer,
    tapp timestamp,
    tbooked timestamp,
    noapp_reason text NOT NULL DEFAULT '',
    status integer NOT NULL DEFAULT 1,
    org_id integer NOT NULL DEFAULT 0,
    isfav boolean NOT NULL DEFAULT false,
    unit_dur integer NOT NULL DEFAULT 15,
    tdue timestamp NOT NULL,
    advised_by integer
);

-- The reasons (iLists ids) of a recall advice; typ 1 links them to appointmentsnext.id in app_id.
CREATE TABLE IF NOT EXISTS appreasons (
    app_id integer NOT NULL,
    reason_id integer NOT NULL,
    typ integer NOT NULL,
    PRIMARY KEY (app_id, reason_id, typ)
);

-- Pick lists: appointment reasons, treatment types, colour codings... (typ is the code's ListBaseTypes).
CREATE TABLE IF NOT EXISTS ilists (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    user_id integer NOT NULL DEFAULT 0,
    name text NOT NULL DEFAULT '',
    typ integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    value text NOT NULL DEFAULT ''
);

-- ---------------------------------------------------------------------------------------------------
-- Calendars and user schedules

CREATE OR REPLACE FUNCTION calendarsave(off_id integer, name text, provider_id integer, provider_typ integer, typ integer, status integer, do_show boolean, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO calendars (off_id, name, provider_id, provider_typ, typ, status, do_show)
        VALUES (off_id, name, provider_id, provider_typ, typ, status, do_show)
        RETURNING calendars.id INTO id;
    ELSE
        UPDATE calendars c SET off_id = off_id, name = name, provider_id = provider_id, provider_typ = provider_typ,
            typ = typ, status = status, do_show = do_show
        WHERE c.id = id;
    END IF;
END $$;

-- Whether a schedule starting at tfrom and repeating by rep_typ holds on day d.
CREATE OR REPLACE FUNCTION userscheduleholdson(tfrom timestamp, rep_typ integer, d date)
RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
SELECT d >= tfrom::date AND CASE rep_typ WHEN 1 THEN (d - tfrom::date) % 7 = 0 WHEN 3 THEN (d - tfrom::date) % 14 = 0
    WHEN 4 THEN (d - tfrom::date) % 28 = 0 ELSE d = tfrom::date END $$;

-- The active calendars (status 1) of an office, of one provider type and provider (-1 for any). ws keeps
-- those with a confirmed schedule (status 1, what the calendar reads ask for) on the day of tfrom; wa
-- those with an appointment that is not cancelled starting between tfrom and tto.
CREATE OR REPLACE FUNCTION calendarsgetfor(off_id integer, tfrom timestamp, tto timestamp, provider_typ integer, provider_id integer, ws boolean, wa boolean)
RETURNS TABLE (id integer, off_id integer, name text, provider_full text, provider_id integer, provider_typ smallint, typ smallint, status smallint, do_show boolean)
LANGUAGE sql STABLE AS $$
SELECT c.id, c.off_id, c.name, u.ttitle_id || '|' || u.firstname || '|' || u.lastname, c.provider_id, c.provider_typ, c.typ, c.status, c.do_show
FROM calendars c LEFT JOIN users u ON c.provider_typ = 1 AND u.id = c.provider_id
WHERE c.off_id = calendarsgetfor.off_id AND c.status = 1
  AND (calendarsgetfor.provider_typ = -1 OR c.provider_typ = calendarsgetfor.provider_typ)
  AND (calendarsgetfor.provider_id = -1 OR c.provider_id = calendarsgetfor.provider_id)
  AND (NOT ws OR EXISTS (SELECT 1 FROM userschedules s WHERE s.cal_id = c.id AND s.status = 1
      AND userscheduleholdson(s.tfrom, s.rep_typ, calendarsgetfor.tfrom::date)))
  AND (NOT wa OR EXISTS (SELECT 1 FROM appointments a WHERE a.cal_id = c.id AND a.status <> 4
      AND a.appfrom >= calendarsgetfor.tfrom AND a.appfrom < calendarsgetfor.tto))
ORDER BY c.id $$;

CREATE OR REPLACE FUNCTION userschedulesave(off_id integer, tfrom timestamp, tto timestamp, typ integer, rep_typ integer, status integer, cal_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO userschedules (off_id, tfrom, tto, typ, rep_typ, status, cal_id)
        VALUES (off_id, tfrom, tto, typ, rep_typ, status, cal_id)
        RETURNING userschedules.id INTO id;
    ELSE
        UPDATE userschedules s SET off_id = off_id, tfrom = tfrom, tto = tto, typ = typ, rep_typ = rep_typ,
            status = status, cal_id = cal_id
        WHERE s.id = id;
    END IF;
END $$;

-- The schedules of a calendar in one status (-1 for any) that hold on the day of tdate, by time of day.
CREATE OR REPLACE FUNCTION userschedulegetbycalendar(cal_id integer, status integer, tdate timestamp)
RETURNS SETOF userschedules LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT s.* FROM userschedules s
    WHERE s.cal_id = cal_id AND (status = -1 OR s.status = status) AND userscheduleholdson(s.tfrom, s.rep_typ, tdate::date)
    ORDER BY s.tfrom::time, s.id;
END $$;

-- With doFuture 1 the later copies of the schedule (same calendar, kind and hours, starting later, as
-- UserScheduleReproduce makes them) change too.
CREATE OR REPLACE FUNCTION userschedulechangestatus(id integer, status integer, dofuture integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE userschedules s SET status = status
    WHERE s.id = id
       OR (dofuture = 1 AND EXISTS (SELECT 1 FROM userschedules o WHERE o.id = id AND s.cal_id = o.cal_id AND s.typ = o.typ
           AND s.tfrom::time = o.tfrom::time AND s.tto::time = o.tto::time AND s.tfrom > o.tfrom));
END $$;

-- The schedules of an office that lie between tfrom and tto on the calendars of user user_id.
CREATE OR REPLACE FUNCTION userschedulechangestatusbyinterval(off_id integer, user_id integer, tfrom timestamp, tto timestamp, status integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE userschedules s SET status = status
    WHERE s.off_id = off_id AND s.tfrom >= tfrom AND s.tto <= tto
      AND s.cal_id IN (SELECT c.id FROM calendars c WHERE c.provider_typ = 1 AND c.provider_id = user_id);
END $$;

CREATE OR REPLACE FUNCTION userschedulechangetimes(id integer, tfrom timestamp, tto timestamp)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE userschedules s SET tfrom = tfrom, tto = tto WHERE s.id = id;
END $$;

-- ---------------------------------------------------------------------------------------------------
-- Appointments

-- An id below 1 books a new appointment (placed now); any other id updates it (modified now).
CREATE OR REPLACE FUNCTION appointmentsave_211119(office_id integer, client_id integer, appfrom timestamp, appto timestamp, reason text, detail text,
    forcast numeric, alertminprior integer, status integer, options text, notes text, followup integer, isconfirmed boolean, cal_id integer,
    placedby_id integer, user_id integer, drcompleted integer, whycancel text, iseconsult boolean, treattyp text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    preconfirmed integer := CASE WHEN split_part(options, ',', 3) IN ('', '0') THEN 0 ELSE 1 END;
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO appointments (office_id, client_id, appfrom, appto, reason, detail, forcast, alertminprior, status, options, notes, followup,
            isconfirmed, ispreconfirmed, cal_id, placedby_id, user_id, drcompleted, whycancel, iseconsult, treattyp)
        VALUES (office_id, client_id, appfrom, appto, reason, detail, forcast, alertminprior, status, options, notes, followup,
            isconfirmed::integer, preconfirmed, cal_id, placedby_id, user_id, drcompleted, whycancel, iseconsult::integer, treattyp)
        RETURNING appointments.id INTO id;
    ELSE
        UPDATE appointments a SET office_id = office_id, client_id = client_id, appfrom = appfrom, appto = appto, reason = reason,
            detail = detail, forcast = forcast, alertminprior = alertminprior, status = status, options = options, notes = notes,
            followup = followup, isconfirmed = isconfirmed::integer, ispreconfirmed = preconfirmed, cal_id = cal_id,
            placedby_id = placedby_id, user_id = user_id, drcompleted = drcompleted, whycancel = whycancel,
            iseconsult = iseconsult::integer, treattyp = treattyp, lastmodified = localtimestamp
        WHERE a.id = id;
    END IF;
END $$;

-- The row an Appointment is read from: the appointment with its patient's name ("title|first|last",
-- decrypted with the pass-phrase the code passes) and current status. numAlerts stays NULL (none):
-- the patient's alerts are ClientDAO's.
DROP TYPE IF EXISTS appointmentrow CASCADE;
CREATE TYPE appointmentrow AS (id integer, office_id integer, client_id integer, client_name text, appfrom timestamp, appto timestamp,
    reason text, detail text, forcast numeric, alertminprior integer, status integer, options text, notes text, followup integer,
    appplaced timestamp, isconfirmed boolean, cal_id integer, placedby_id integer, lastmodified timestamp, user_id integer,
    numalerts integer, cstatus integer, client_seated boolean, drcompleted integer, whycancel text, rescheduled boolean,
    tpresent timestamp, tconfsent timestamp, tquestionnaire timestamp, iseconsult boolean, question_typ integer, treattyp text);

CREATE OR REPLACE FUNCTION appointmentrows(ramz text)
RETURNS SETOF appointmentrow LANGUAGE sql STABLE AS $$
SELECT a.id, a.office_id, a.client_id,
       b.ttitle_id || '|' || coalesce(decryptbypassphrase(ramz, b.efn), b.firstname) || '|' || coalesce(decryptbypassphrase(ramz, b.eln), b.lastname),
       a.appfrom, a.appto, a.reason, a.detail, a.forcast, a.alertminprior, a.status::integer,
       CASE WHEN a.options = '' THEN '' ELSE concat_ws(',', split_part(a.options, ',', 1), split_part(a.options, ',', 2), a.ispreconfirmed, split_part(a.options, ',', 4)) END,
       a.notes, a.followup, a.appplaced, a.isconfirmed <> 0, a.cal_id, a.placedby_id, a.lastmodified, a.user_id,
       NULL::integer, b.curstatus::integer, a.client_seated, a.drcompleted::integer, a.whycancel, a.rescheduled,
       a.tpresent, a.tconfsent, a.tquestionnaire, a.iseconsult <> 0, a.question_typ, a.treattyp
FROM appointments a LEFT JOIN cclient b ON b.id = a.client_id $$;

-- The status a list asks for: 0 (AppStatusType.No) lists every appointment that is not cancelled.
CREATE OR REPLACE FUNCTION appointmentstatusmatches(appstatus integer, wanted integer)
RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
SELECT CASE WHEN wanted = 0 THEN appstatus <> 4 ELSE appstatus = wanted END $$;

-- The appointments starting between tfrom and tto, in time order; -1 in org_id, off_id, cal_id, user_id
-- or client_id leaves that filter out.
CREATE OR REPLACE FUNCTION appointmentsbetween(org_id integer, off_id integer, cal_id integer, user_id integer, client_id integer, status integer,
    tfrom timestamp, tto timestamp, ramz text)
RETURNS SETOF appointmentrow LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT a.* FROM appointmentrows(ramz) a
    WHERE a.appfrom >= tfrom AND a.appfrom < tto AND appointmentstatusmatches(a.status, status)
      AND (org_id = -1 OR a.office_id IN (SELECT o.id FROM offices o WHERE o.org_id = org_id))
      AND (off_id = -1 OR a.office_id = off_id)
      AND (cal_id = -1 OR a.cal_id = cal_id)
      AND (user_id = -1 OR a.user_id = user_id)
      AND (client_id = -1 OR a.client_id = client_id)
    ORDER BY a.appfrom, a.id;
END $$;

-- off_id -1 finds the appointment in any office.
CREATE OR REPLACE FUNCTION appointmentgetbyid(app_id integer, off_id integer, ramz text)
RETURNS SETOF appointmentrow LANGUAGE sql STABLE AS $$
SELECT a.* FROM appointmentrows(ramz) a WHERE a.id = app_id AND (off_id = -1 OR a.office_id = off_id) $$;

CREATE OR REPLACE FUNCTION appointmentget(off_id integer, user_id integer, client_id integer, status integer, tfrom timestamp, tto timestamp, ramz text)
RETURNS SETOF appointmentrow LANGUAGE sql STABLE AS $$
SELECT * FROM appointmentsbetween(-1, off_id, -1, user_id, client_id, status, tfrom, tto, ramz) $$;

-- howmany -1 (or below 1) lists them all.
CREATE OR REPLACE FUNCTION appointmentgetby_140807(org_id integer, off_id integer, client_id integer, status integer, tfrom timestamp, tto timestamp, ramz text, howmany integer)
RETURNS SETOF appointmentrow LANGUAGE sql STABLE AS $$
SELECT * FROM appointmentsbetween(org_id, off_id, -1, -1, client_id, status, tfrom, tto, ramz)
LIMIT CASE WHEN howmany > 0 THEN howmany END $$;

-- treatTyp holds the '|'-separated treatment types of an appointment; one of them is asked for.
CREATE OR REPLACE FUNCTION appointmentgetbytreatmenttype(org_id integer, off_id integer, client_id integer, status integer, tfrom timestamp, tto timestamp, ramz text, treattyp integer)
RETURNS SETOF appointmentrow LANGUAGE sql STABLE AS $$
SELECT a.* FROM appointmentsbetween(org_id, off_id, -1, -1, client_id, status, tfrom, tto, ramz) a
WHERE '|' || a.treattyp || '|' LIKE '%|' || appointmentgetbytreatmenttype.treattyp || '|%' $$;

CREATE OR REPLACE FUNCTION appointmentgetbycalendar_1(cal_id integer, status integer, tfrom timestamp, tto timestamp, ramz text)
RETURNS SETOF appointmentrow LANGUAGE sql STABLE AS $$
SELECT * FROM appointmentsbetween(-1, -1, cal_id, -1, -1, status, tfrom, tto, ramz) $$;

-- The next num appointments (below 1: all) from tfrom of the users in user_ids ("3,7"), not cancelled.
CREATE OR REPLACE FUNCTION appointmentgetnext(user_ids text, tfrom timestamp, num integer, ramz text)
RETURNS SETOF appointmentrow LANGUAGE sql STABLE AS $$
SELECT * FROM appointmentsbetween(-1, -1, -1, -1, -1, 0, tfrom, 'infinity', ramz) a
WHERE a.user_id = ANY (array_remove(string_to_array(replace(user_ids, ' ', ''), ','), '')::integer[])
LIMIT CASE WHEN num > 0 THEN num END $$;

-- A move: the new times, marked rescheduled.
CREATE OR REPLACE FUNCTION appointmentchangetimes(id integer, tfrom timestamp, tto timestamp)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE appointments a SET appfrom = tfrom, appto = tto, rescheduled = true, lastmodified = localtimestamp WHERE a.id = id;
END $$;

-- These two return the ids they changed: their callers count the rows changed.
CREATE OR REPLACE FUNCTION appointmentsetautoremindertimes(id integer, tpresent timestamp, tconfsent timestamp)
RETURNS SETOF integer LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY UPDATE appointments a SET tpresent = tpresent, tconfsent = tconfsent WHERE a.id = id RETURNING a.id;
END $$;

CREATE OR REPLACE FUNCTION appointmentsetquestionnairetimes(id integer, tquestionnaire timestamp)
RETURNS SETOF integer LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY UPDATE appointments a SET tquestionnaire = tquestionnaire WHERE a.id = id RETURNING a.id;
END $$;

-- ---------------------------------------------------------------------------------------------------
-- Recall advice (next appointments)

-- The day a recall is due: the day it was advised plus book_in units of unit_typ (ASAP: that day).
CREATE OR REPLACE FUNCTION appointmentnextdue(tadvised timestamp, book_in integer, unit_typ integer)
RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
SELECT date_trunc('day', tadvised) + book_in * CASE unit_typ WHEN 1 THEN interval '1 day' WHEN 2 THEN interval '7 days'
    WHEN 3 THEN interval '1 month' WHEN 4 THEN interval '1 year' ELSE interval '0' END $$;

-- An id below 1 records new advice (advised now); any other id updates it.
CREATE OR REPLACE FUNCTION appointmentnextsave_081112(client_id integer, user_id integer, pref_time integer, pref_from integer, pref_to integer,
    book_in integer, unit_typ integer, dur_min integer, on_side boolean, status integer, off_id integer, org_id integer, isfav boolean,
    unit_dur integer, advised_by integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO appointmentsnext (client_id, user_id, pref_time, pref_from, pref_to, book_in, unit_typ, dur_min, on_side, status, off_id,
            org_id, isfav, unit_dur, advised_by, tadvised, tdue)
        VALUES (client_id, user_id, pref_time, pref_from, pref_to, book_in, unit_typ, dur_min, on_side, status, off_id,
            org_id, isfav, unit_dur, advised_by, localtimestamp, appointmentnextdue(localtimestamp, book_in, unit_typ))
        RETURNING appointmentsnext.id INTO id;
    ELSE
        UPDATE appointmentsnext n SET client_id = client_id, user_id = user_id, pref_time = pref_time, pref_from = pref_from, pref_to = pref_to,
            book_in = book_in, unit_typ = unit_typ, dur_min = dur_min, on_side = on_side, status = status, off_id = off_id, org_id = org_id,
            isfav = isfav, unit_dur = unit_dur, advised_by = advised_by, tdue = appointmentnextdue(n.tadvised, book_in, unit_typ)
        WHERE n.id = id;
    END IF;
END $$;

-- Books the advice id (or, for an id below 1, records a booking without advice): the appointment
-- app_id, at its start time where it exists. An id that matches no advice comes back as -1.
CREATE OR REPLACE FUNCTION appointmentnextbook(client_id integer, booked_by integer, app_id integer, tapp timestamp, noapp_reason text, status integer, org_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    tapp := coalesce((SELECT a.appfrom FROM appointments a WHERE a.id = app_id), tapp);
    IF id IS NULL OR id < 1 THEN
        INSERT INTO appointmentsnext (client_id, booked_by, app_id, tapp, tbooked, noapp_reason, status, org_id, tdue)
        VALUES (client_id, booked_by, app_id, tapp, localtimestamp, noapp_reason, status, org_id, date_trunc('day', localtimestamp))
        RETURNING appointmentsnext.id INTO id;
    ELSE
        UPDATE appointmentsnext n SET booked_by = booked_by, app_id = app_id, tapp = tapp, tbooked = localtimestamp,
            noapp_reason = noapp_reason, status = status
        WHERE n.id = id;
        IF NOT FOUND THEN
            id := -1;
        END IF;
    END IF;
END $$;

-- Advice due between tfrom and tto (NULL: open), by due day; -1 in org_id, off_id, user_id, client_id or
-- status leaves that filter out. The columns are those NextAppointmentGetById reads.
CREATE OR REPLACE FUNCTION appointmentnextget(org_id integer, off_id integer, user_id integer, client_id integer, status integer, tfrom timestamp, tto timestamp, ramz text)
RETURNS TABLE (id integer, client_id integer, user_id integer, pref_time integer, pref_from integer, pref_to integer, tadvised timestamp,
    book_in integer, unit_typ integer, dur_min integer, on_side boolean, off_id integer, booked_by integer, app_id integer, tapp timestamp,
    tbooked timestamp, noapp_reason text, status integer, org_id integer, isfav boolean, unit_dur integer, tdue timestamp, advised_by integer,
    client_name text, client_dd smallint, user_name text, booked_by_name text, off_name text, client_age integer, client_gender smallint)
LANGUAGE sql STABLE AS $$
SELECT n.*,
    b.ttitle_id || '|' || coalesce(decryptbypassphrase(ramz, b.efn), b.firstname) || '|' || coalesce(decryptbypassphrase(ramz, b.eln), b.lastname),
    b.d_factor, c.ttitle_id || '|' || c.firstname || '|' || c.lastname, d.ttitle_id || '|' || d.firstname || '|' || d.lastname,
    decryptbypassphrase(ramz, e.name), datediff('yy', b.timebirthdate, getdate()), b.gender
FROM appointmentsnext n
JOIN cclient b ON n.client_id = b.id
JOIN users c ON n.user_id = c.id
LEFT JOIN users d ON n.booked_by = d.id
LEFT JOIN offices e ON n.off_id = e.id
WHERE (appointmentnextget.org_id = -1 OR n.org_id = appointmentnextget.org_id)
  AND (appointmentnextget.off_id = -1 OR n.off_id = appointmentnextget.off_id)
  AND (appointmentnextget.user_id = -1 OR n.user_id = appointmentnextget.user_id)
  AND (appointmentnextget.client_id = -1 OR n.client_id = appointmentnextget.client_id)
  AND (appointmentnextget.status = -1 OR n.status = appointmentnextget.status)
  AND (tfrom IS NULL OR n.tdue >= tfrom) AND (tto IS NULL OR n.tdue <= tto)
ORDER BY n.tdue, n.id $$;

CREATE OR REPLACE FUNCTION appreasonsave(app_id integer, reason_id integer, typ integer)
RETURNS void LANGUAGE sql AS $$
INSERT INTO appreasons (app_id, reason_id, typ) VALUES ($1, $2, $3) ON CONFLICT DO NOTHING $$;

-- ---------------------------------------------------------------------------------------------------
-- Pick lists

CREATE OR REPLACE FUNCTION listbasesave_210902(org_id integer, user_id integer, name text, typ integer, status integer, value text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO ilists (org_id, user_id, name, typ, status, value) VALUES (org_id, user_id, name, typ, status, value)
        RETURNING ilists.id INTO id;
    ELSE
        UPDATE ilists l SET org_id = org_id, user_id = user_id, name = name, typ = typ, status = status, value = value WHERE l.id = id;
    END IF;
END $$;

-- Patients:
-- Seats the patient for its appointment app_id (Seated, 2) and for none of its others; app_id -1
-- unseats it (back to Waiting, 1). Gives back the ids of the appointments and the patient changed; an
-- appointment that is not the patient's changes nothing.
CREATE OR REPLACE FUNCTION appointmentsetseated(client_id integer, app_id integer)
RETURNS SETOF integer LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF app_id > 0 AND NOT EXISTS (SELECT 1 FROM appointments a WHERE a.id = app_id AND a.client_id = client_id) THEN
        RETURN;
    END IF;
    RETURN QUERY UPDATE appointments a SET client_seated = (a.id = app_id) WHERE a.client_id = client_id AND (a.client_seated OR a.id = app_id) RETURNING a.id;
    RETURN QUERY UPDATE cclient c SET curstatus = CASE WHEN app_id > 0 THEN 2 ELSE 1 END WHERE c.id = client_id AND (app_id > 0 OR c.curstatus = 2) RETURNING c.id;
END $$;
