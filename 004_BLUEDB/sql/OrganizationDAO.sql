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
    symm text NOT NULL DEFAULT '',
    asymm text NOT NULL DEFAULT '',
    web_access text NOT NULL DEFAULT '',
    edu_access text NOT NULL DEFAULT '',
    inst text NOT NULL DEFAULT ''
);

-- Rows of named tables that an organisation is excluded from (read by ExclusionOrgGet).
CREATE TABLE IF NOT EXISTS exclusionorgs (
    id serial PRIMARY KEY,
    org_id integer NOT NULL,
    typ integer NOT NULL DEFAULT 0,
    table_id integer NOT NULL DEFAULT 0,
    table_name text NOT NULL DEFAULT '',
    status smallint NOT NULL DEFAULT 1
);

-- An id below 1 inserts an organisation and returns the new id; any other id updates it. The
-- name, address, e-mail, contact and logo are stored encrypted with the pass-phrase ramz; kilid
-- comes encrypted by the code.
CREATE OR REPLACE FUNCTION orgsave(name text, address text, email text, contact text, logo text, ramz text, kilid text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO organizations (name, address, email, contact, logo, kilid)
        VALUES (encryptbypassphrase(ramz, name), encryptbypassphrase(ramz, address), encryptbypassphrase(ramz, email),
            encryptbypassphrase(ramz, contact), encryptbypassphrase(ramz, logo), kilid)
        RETURNING organizations.id INTO id;
    ELSE
        UPDATE organizations o SET name = encryptbypassphrase(ramz, name), address = encryptbypassphrase(ramz, address),
            email = encryptbypassphrase(ramz, email), contact = encryptbypassphrase(ramz, contact),
            logo = encryptbypassphrase(ramz, logo), kilid = kilid
        WHERE o.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION orggetinst(org_id integer)
RETURNS TABLE (inst text) LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT o.inst FROM organizations o WHERE o.id = org_id;
END $$;

-- The control panel's organisations and the IMS database are one database here, so the
-- organisation is already there to copy: a row when it exists.
CREATE OR REPLACE FUNCTION copyorgfromcptoims(org_id integer)
RETURNS SETOF integer LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT o.id FROM organizations o WHERE o.id = org_id;
END $$;

-- The organisation's exclusions from the rows of tableName; -1 in typ, tableId or status (and an
-- empty tableName) disables that filter.
CREATE OR REPLACE FUNCTION exclusionorgsget(orgid integer, typ integer, tableid integer, status integer, tablename text)
RETURNS SETOF exclusionorgs LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT e.* FROM exclusionorgs e
    WHERE e.org_id = orgid
      AND (typ = -1 OR e.typ = typ)
      AND (tableid = -1 OR e.table_id = tableid)
      AND (status = -1 OR e.status = status)
      AND (coalesce(tablename, '') = '' OR e.table_name = tablename)
    ORDER BY e.id;
END $$;
