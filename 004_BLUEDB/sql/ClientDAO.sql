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
-- which record (_table1_id, _table2_id).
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

-- Messaging and dental school jobs (J60–J68):
-- A patient's phone numbers and e-mail addresses (tContact_id is the code's ContactType: 15 phone,
-- 16 text messages, 4 e-mail); ev holds the value in the code's own encryption, value the plain form.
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
    code text
);

-- A patient's addresses; the e* columns hold them in the code's own encryption.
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
    ez text
);

-- The row the patient lists give back: a patient with its names decrypted (fn, mn, ln).
CREATE OR REPLACE VIEW cclientnamed AS SELECT c.*, ''::text AS fn, ''::text AS mn, ''::text AS ln FROM cclient c WHERE false;

CREATE OR REPLACE FUNCTION clientnamed(ramz text) RETURNS SETOF cclientnamed LANGUAGE sql STABLE AS $$
SELECT c.*, decryptbypassphrase($1, c.efn), decryptbypassphrase($1, c.emn), decryptbypassphrase($1, c.eln) FROM cclient c $$;
