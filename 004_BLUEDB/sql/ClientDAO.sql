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

-- Links between two patients (cClientLinks, saved by ClientDAO.ClientsLink); the forms and layouts of
-- a patient are listed with those of the patients linked to it.
CREATE TABLE IF NOT EXISTS cclientlinks (
    id serial PRIMARY KEY,
    id_from integer NOT NULL,
    id_to integer NOT NULL,
    user_id integer
);
