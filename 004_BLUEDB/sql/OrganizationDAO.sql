-- Organisations (OrganizationDAO). name, address, email, contact and logo are stored encrypted with the
-- pass-phrase the code passes (EncryptByPassPhrase).
CREATE TABLE IF NOT EXISTS organizations (
    id serial PRIMARY KEY,
    cus_id integer NOT NULL DEFAULT 0,
    name bytea,
    address bytea,
    email bytea,
    contact bytea,
    logo bytea,
    kilid text NOT NULL DEFAULT '',
    asymm text NOT NULL DEFAULT '',
    web_access text NOT NULL DEFAULT '',
    edu_access text NOT NULL DEFAULT '',
    inst text NOT NULL DEFAULT ''
);
