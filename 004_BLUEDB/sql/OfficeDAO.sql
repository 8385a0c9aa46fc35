-- Offices (OfficeDAO). name is stored encrypted with the pass-phrase the code passes (EncryptByPassPhrase).
CREATE TABLE IF NOT EXISTS offices (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    name bytea,
    address text NOT NULL DEFAULT '',
    email text NOT NULL DEFAULT '',
    contact text NOT NULL DEFAULT '',
    fax text NOT NULL DEFAULT '',
    other text NOT NULL DEFAULT '',
    weburl text NOT NULL DEFAULT '',
    logo text NOT NULL DEFAULT '',
    latlng text NOT NULL DEFAULT '',
    tz text NOT NULL DEFAULT '',
    upd_ll boolean NOT NULL DEFAULT false,
    dao_id text,
    invoice_no integer,
    web_access text NOT NULL DEFAULT '',
    us_ext text NOT NULL DEFAULT '',
    rating_url text NOT NULL DEFAULT '',
    media text NOT NULL DEFAULT ''
);

-- The rooms and devices of an office (office objects, OfficeRooms; OfficeDAO.OfficeObjectSave saves
-- them); the images taken are counted by them.
CREATE TABLE IF NOT EXISTS officerooms (
    id serial PRIMARY KEY,
    off_id integer NOT NULL,
    name text NOT NULL DEFAULT '',
    dsc text NOT NULL DEFAULT '',
    status integer NOT NULL DEFAULT 1,
    value text NOT NULL DEFAULT '',
    typ integer NOT NULL DEFAULT 0
);
