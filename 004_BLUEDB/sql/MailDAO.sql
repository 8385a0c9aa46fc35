-- E-mails to patients and the send queue (MailDAO): one row per e-mail, with its status
-- (a StatusType), when it is to be sent, was sent and its content expires (NULL: not sent, never
-- expires), the views it allows and has had, and the notes of its errors.
CREATE TABLE IF NOT EXISTS emailtrax (
    id bigserial PRIMARY KEY,
    person_id integer,
    person_typ integer NOT NULL DEFAULT 0,
    person_name text NOT NULL DEFAULT '',
    org_id integer NOT NULL,
    typ integer NOT NULL DEFAULT 0,
    email text NOT NULL DEFAULT '',
    status integer NOT NULL DEFAULT 0,
    ttimestamp timestamp NOT NULL DEFAULT localtimestamp,
    ttimesend timestamp NOT NULL DEFAULT localtimestamp,
    ttimesent timestamp,
    ttimeexpires timestamp,
    objdata text NOT NULL DEFAULT '',
    ref_id integer,
    ref_typ integer NOT NULL DEFAULT 0,
    user_id integer,
    user_name text NOT NULL DEFAULT '',
    net_typ smallint NOT NULL DEFAULT 0,
    max_views smallint NOT NULL DEFAULT 0,
    num_viewed smallint NOT NULL DEFAULT 0,
    body text NOT NULL DEFAULT '',
    filenames text NOT NULL DEFAULT '',
    ref_name text NOT NULL DEFAULT '',
    user_email text NOT NULL DEFAULT '',
    notes text NOT NULL DEFAULT '',
    replybackto smallint NOT NULL DEFAULT 0
);

-- An id below 1 adds an e-mail and returns its id; any other id updates that e-mail (its views
-- and notes stay).
CREATE OR REPLACE FUNCTION emailtraxsave2(person_id integer, person_typ integer, person_name text, org_id integer, typ integer, email text,
    status integer, ttimesend timestamp, ttimesent timestamp, ttimeexpires timestamp, objdata text, ref_id integer, ref_typ integer,
    user_id integer, user_name text, net_typ integer, max_views integer, body text, filenames text, ref_name text, user_email text,
    replybackto integer, INOUT id bigint)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO emailtrax (person_id, person_typ, person_name, org_id, typ, email, status, ttimesend, ttimesent, ttimeexpires, objdata,
            ref_id, ref_typ, user_id, user_name, net_typ, max_views, body, filenames, ref_name, user_email, replybackto)
        VALUES (person_id, person_typ, coalesce(person_name, ''), org_id, typ, coalesce(email, ''), status, ttimesend, ttimesent, ttimeexpires,
            coalesce(objdata, ''), ref_id, ref_typ, user_id, coalesce(user_name, ''), net_typ, max_views, coalesce(body, ''),
            coalesce(filenames, ''), coalesce(ref_name, ''), coalesce(user_email, ''), replybackto)
        RETURNING emailtrax.id INTO id;
    ELSE
        UPDATE emailtrax e SET person_id = person_id, person_typ = person_typ, person_name = coalesce(person_name, ''), org_id = org_id,
            typ = typ, email = coalesce(email, ''), status = status, ttimesend = ttimesend, ttimesent = ttimesent,
            ttimeexpires = ttimeexpires, objdata = coalesce(objdata, ''), ref_id = ref_id, ref_typ = ref_typ, user_id = user_id,
            user_name = coalesce(user_name, ''), net_typ = net_typ, max_views = max_views, body = coalesce(body, ''),
            filenames = coalesce(filenames, ''), ref_name = coalesce(ref_name, ''), user_email = coalesce(user_email, ''),
            replybackto = replybackto
        WHERE e.id = id;
    END IF;
END $$;

-- Sets the three times of one e-mail of the organisation.
CREATE OR REPLACE FUNCTION emailtraxupdtimes(id integer, org_id integer, tsend timestamp, tsent timestamp, texpires timestamp)
RETURNS void LANGUAGE sql AS $$
    UPDATE emailtrax e SET ttimesend = tsend, ttimesent = tsent, ttimeexpires = texpires
    WHERE e.id = emailtraxupdtimes.id AND e.org_id = emailtraxupdtimes.org_id
$$;
