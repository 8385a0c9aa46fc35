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

-- An office's rooms and other objects (OfficeDAO's office objects), and its chairs.
CREATE TABLE IF NOT EXISTS officerooms (
    id serial PRIMARY KEY,
    off_id integer NOT NULL,
    name text NOT NULL DEFAULT '',
    dsc text NOT NULL DEFAULT '',
    status integer NOT NULL DEFAULT 1,
    value text NOT NULL DEFAULT '',
    typ integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS chairs (
    id serial PRIMARY KEY,
    off_id integer NOT NULL,
    room_id integer NOT NULL DEFAULT -1,
    name text NOT NULL DEFAULT '',
    typ integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1
);

-- An id below 1 inserts an office and returns the new id; any other id updates that office. The
-- name is stored encrypted with the pass-phrase ramz; the coordinates, time zone, access and
-- media have calls of their own.
CREATE OR REPLACE FUNCTION officesave_210416(org_id integer, name text, address text, email text, contact text, fax text, other text,
    weburl text, logo text, ramz text, dao_id text, invoice_no integer, us_ext text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO offices (org_id, name, address, email, contact, fax, other, weburl, logo, dao_id, invoice_no, us_ext)
        VALUES (org_id, encryptbypassphrase(ramz, name), address, email, contact, fax, other, weburl, logo, dao_id, invoice_no, us_ext)
        RETURNING offices.id INTO id;
    ELSE
        UPDATE offices o SET org_id = org_id, name = encryptbypassphrase(ramz, name), address = address, email = email,
            contact = contact, fax = fax, other = other, weburl = weburl, logo = logo, dao_id = dao_id, invoice_no = invoice_no,
            us_ext = us_ext
        WHERE o.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION officeroomsave(off_id integer, name text, dsc text, status integer, value text, typ integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO officerooms (off_id, name, dsc, status, value, typ) VALUES (off_id, name, dsc, status, value, typ)
        RETURNING officerooms.id INTO id;
    ELSE
        UPDATE officerooms r SET off_id = off_id, name = name, dsc = dsc, status = status, value = value, typ = typ WHERE r.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION chairsave(off_id integer, room_id integer, name text, typ integer, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO chairs (off_id, room_id, name, typ, status) VALUES (off_id, room_id, name, typ, status) RETURNING chairs.id INTO id;
    ELSE
        UPDATE chairs c SET off_id = off_id, room_id = room_id, name = name, typ = typ, status = status WHERE c.id = id;
    END IF;
END $$;

-- The offices whose postal code (the last part of the address) is zip, or, when lat and lng are
-- given, whose coordinates (latlng "lat|lng") lie within dist metres of them; each comes once for
-- every active provider assigned to it (user_id), or once with no user. n is the name, decrypted
-- with ramz.
CREATE OR REPLACE FUNCTION officesgetbyzip(zip text, lat double precision, lng double precision, dist integer, ramz text)
RETURNS TABLE (id integer, org_id integer, n text, address text, email text, contact text, fax text, other text, weburl text,
    logo text, latlng text, tz text, upd_ll boolean, dao_id text, invoice_no integer, web_access text, us_ext text,
    rating_url text, user_id integer)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT o.id, o.org_id, decryptbypassphrase(ramz, o.name), o.address, o.email, o.contact, o.fax, o.other, o.weburl, o.logo,
        o.latlng, o.tz, o.upd_ll, o.dao_id, o.invoice_no, o.web_access, o.us_ext, o.rating_url, u.id
    FROM offices o
    LEFT JOIN users u ON u.status = 1 AND u.isprovider = 1
        AND u.id IN (SELECT l.user_id FROM userslut l WHERE l.office_id = o.id)
    WHERE replace(split_part(o.address, '|', 7), ' ', '') = replace(coalesce(zip, ''), ' ', '') AND coalesce(zip, '') <> ''
       OR ((lat <> 0 OR lng <> 0) AND o.latlng LIKE '%|%'
           AND 6371000 * acos(least(1, sin(radians(lat)) * sin(radians(split_part(o.latlng, '|', 1)::double precision))
               + cos(radians(lat)) * cos(radians(split_part(o.latlng, '|', 1)::double precision))
               * cos(radians(split_part(o.latlng, '|', 2)::double precision - lng)))) <= dist)
    ORDER BY o.id, u.id;
END $$;

-- Moves a trial office into the organisation org_id; a row for the office moved.
CREATE OR REPLACE FUNCTION trialofficemigration(org_id integer, off_id integer)
RETURNS SETOF integer LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY UPDATE offices o SET org_id = org_id WHERE o.id = off_id RETURNING o.id;
END $$;
