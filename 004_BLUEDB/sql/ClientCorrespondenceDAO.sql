-- Client correspondence (ClientCorrespondenceDAO): a patient's e-mail to the practice, kept with the
-- patient's details and those of the user (main user, office and organisation) it is addressed to, and
-- of the person who wrote on the patient's behalf (user_*, signing in to the portal with user_email and
-- user_pass; user_name is "title|first|last"). status is the code's StatusType (52 replied, stamped in
-- treplied); tlastreminded is when the main user was last reminded of it.
CREATE TABLE IF NOT EXISTS cclientcorrespondences (
    id serial PRIMARY KEY,
    client_id integer,
    client_name text,
    client_zip text,
    client_contact text,
    client_email text,
    client_dob timestamp,
    mainuser_id integer,
    mainorg_id integer,
    mainoff_id integer,
    user_name text,
    user_email text,
    user_pass text,
    user_contacts text,
    user_website text,
    user_address text,
    user_id integer,
    useroff_id integer,
    userorg_id integer,
    obj1 text,
    obj2 text,
    attach1 text,
    attach2 text,
    notes1 text,
    notes2 text,
    status smallint NOT NULL DEFAULT 1,
    client_pref text,
    typ smallint NOT NULL DEFAULT 0,
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    treplied timestamp,
    tlastreminded timestamp
);

-- An id below 1 adds a correspondence (stamped now) and returns its new id; any other id updates it.
CREATE OR REPLACE FUNCTION clientcorrespondencesave_220513(client_id integer, client_name text, client_zip text, client_contact text,
    client_email text, client_dob timestamp, mainuser_id integer, mainorg_id integer, mainoff_id integer, user_name text, user_email text,
    user_pass text, user_contacts text, user_website text, user_address text, user_id integer, useroff_id integer, userorg_id integer,
    obj1 text, obj2 text, attach1 text, attach2 text, notes1 text, notes2 text, status integer, client_pref text, typ integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientcorrespondences (client_id, client_name, client_zip, client_contact, client_email, client_dob, mainuser_id, mainorg_id,
            mainoff_id, user_name, user_email, user_pass, user_contacts, user_website, user_address, user_id, useroff_id, userorg_id, obj1, obj2,
            attach1, attach2, notes1, notes2, status, client_pref, typ)
        VALUES (client_id, client_name, client_zip, client_contact, client_email, client_dob, mainuser_id, mainorg_id,
            mainoff_id, user_name, user_email, user_pass, user_contacts, user_website, user_address, user_id, useroff_id, userorg_id, obj1, obj2,
            attach1, attach2, notes1, notes2, status, client_pref, typ)
        RETURNING cclientcorrespondences.id INTO id;
    ELSE
        UPDATE cclientcorrespondences c SET client_id = client_id, client_name = client_name, client_zip = client_zip,
            client_contact = client_contact, client_email = client_email, client_dob = client_dob, mainuser_id = mainuser_id,
            mainorg_id = mainorg_id, mainoff_id = mainoff_id, user_name = user_name, user_email = user_email, user_pass = user_pass,
            user_contacts = user_contacts, user_website = user_website, user_address = user_address, user_id = user_id,
            useroff_id = useroff_id, userorg_id = userorg_id, obj1 = obj1, obj2 = obj2, attach1 = attach1, attach2 = attach2,
            notes1 = notes1, notes2 = notes2, status = status, client_pref = client_pref, typ = typ
        WHERE c.id = id;
    END IF;
END $$;

-- One correspondence of a main organisation.
CREATE OR REPLACE FUNCTION clientcorrespondencegetbyid(id integer, mainorg_id integer, ramz text)
RETURNS SETOF cclientcorrespondences LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT c.* FROM cclientcorrespondences c WHERE c.id = id AND c.mainorg_id = mainorg_id;
END $$;

-- The correspondences of a main organisation, newest first; -1 in the office or user is any, status and
-- types are lists ('-1' any), and a filter keeps those whose patient name, e-mail or message holds it.
CREATE OR REPLACE FUNCTION clientcorrespondenceget_220513(mainuser_id integer, mainoff_id integer, mainorg_id integer, status text, ramz text,
    types text, filter text)
RETURNS SETOF cclientcorrespondences LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT c.* FROM cclientcorrespondences c
    WHERE c.mainorg_id = mainorg_id AND (mainoff_id = -1 OR c.mainoff_id = mainoff_id) AND (mainuser_id = -1 OR c.mainuser_id = mainuser_id)
      AND inlist(status, c.status) AND inlist(types, c.typ)
      AND (coalesce(filter, '') = '' OR c.client_name LIKE '%' || filter || '%' OR c.client_email LIKE '%' || filter || '%'
           OR c.obj1 LIKE '%' || filter || '%')
    ORDER BY c.id DESC;
END $$;
