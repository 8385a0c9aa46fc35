-- The e-mail accounts of the mail client (EmailAccountSettingDAO): the address, the incoming (IMAP)
-- and outgoing (SMTP) servers with their logins, the sent folder and the folder settings; status
-- is an EmailAccountStatus, tlastmod the time of the last save.
CREATE TABLE IF NOT EXISTS mailaccounts (
    id serial PRIMARY KEY,
    org_id integer NOT NULL,
    off_id integer NOT NULL DEFAULT -1,
    user_id integer NOT NULL DEFAULT -1,
    status smallint NOT NULL DEFAULT 0,
    acc_typ smallint NOT NULL DEFAULT 0,
    email text NOT NULL DEFAULT '',
    display text NOT NULL DEFAULT '',
    in_typ smallint NOT NULL DEFAULT 1,
    in_server text NOT NULL DEFAULT '',
    in_port integer NOT NULL DEFAULT 0,
    in_ssl boolean NOT NULL DEFAULT false,
    out_typ smallint NOT NULL DEFAULT 2,
    out_server text NOT NULL DEFAULT '',
    out_port integer NOT NULL DEFAULT 0,
    out_ssl boolean NOT NULL DEFAULT false,
    in_user text NOT NULL DEFAULT '',
    in_pass text NOT NULL DEFAULT '',
    out_user text NOT NULL DEFAULT '',
    out_pass text NOT NULL DEFAULT '',
    sent_folder text NOT NULL DEFAULT '',
    folder_value text NOT NULL DEFAULT '',
    tlastmod timestamp NOT NULL DEFAULT localtimestamp
);

-- An id below 1 adds an account and returns its id; any other id updates that account. Either
-- stamps tlastmod.
CREATE OR REPLACE FUNCTION mailaccountsave(org_id integer, off_id integer, user_id integer, status integer, acc_typ integer, email text,
    display text, in_typ integer, in_server text, in_port integer, in_ssl boolean, out_typ integer, out_server text, out_port integer,
    out_ssl boolean, in_user text, in_pass text, out_user text, out_pass text, sent_folder text, folder_value text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO mailaccounts (org_id, off_id, user_id, status, acc_typ, email, display, in_typ, in_server, in_port, in_ssl, out_typ,
            out_server, out_port, out_ssl, in_user, in_pass, out_user, out_pass, sent_folder, folder_value)
        VALUES (org_id, off_id, user_id, status, acc_typ, coalesce(email, ''), coalesce(display, ''), in_typ, coalesce(in_server, ''), in_port,
            in_ssl, out_typ, coalesce(out_server, ''), out_port, out_ssl, coalesce(in_user, ''), coalesce(in_pass, ''), coalesce(out_user, ''),
            coalesce(out_pass, ''), coalesce(sent_folder, ''), coalesce(folder_value, ''))
        RETURNING mailaccounts.id INTO id;
    ELSE
        UPDATE mailaccounts a SET org_id = org_id, off_id = off_id, user_id = user_id, status = status, acc_typ = acc_typ,
            email = coalesce(email, ''), display = coalesce(display, ''), in_typ = in_typ, in_server = coalesce(in_server, ''),
            in_port = in_port, in_ssl = in_ssl, out_typ = out_typ, out_server = coalesce(out_server, ''), out_port = out_port,
            out_ssl = out_ssl, in_user = coalesce(in_user, ''), in_pass = coalesce(in_pass, ''), out_user = coalesce(out_user, ''),
            out_pass = coalesce(out_pass, ''), sent_folder = coalesce(sent_folder, ''), folder_value = coalesce(folder_value, ''),
            tlastmod = localtimestamp
        WHERE a.id = id;
    END IF;
END $$;

-- The accounts of an organisation saved after tlastmod; -1 in off_id, user_id, status or typ (the
-- account type) and an empty filter disable that filter. The filter is part of the address or the
-- display name.
CREATE OR REPLACE FUNCTION mailaccountsget(org_id integer, off_id integer, user_id integer, status integer, typ integer, filter text, tlastmod timestamp)
RETURNS SETOF mailaccounts LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT a.* FROM mailaccounts a
    WHERE a.org_id = org_id
      AND (off_id = -1 OR a.off_id = off_id)
      AND (user_id = -1 OR a.user_id = user_id)
      AND (status = -1 OR a.status = status)
      AND (typ = -1 OR a.acc_typ = typ)
      AND (coalesce(filter, '') = '' OR a.email LIKE '%' || filter || '%' OR a.display LIKE '%' || filter || '%')
      AND a.tlastmod > tlastmod
    ORDER BY a.id;
END $$;
