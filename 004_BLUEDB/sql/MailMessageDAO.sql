-- The messages the mail client keeps (MailMessageDAO): the account (email_address) and folder they
-- are in, their IMAP uid, message id (mid) and flags, the patients and users they went to
-- (comma-separated ids) or came from, and the addresses, the header values and body, the
-- attachments and the alternate views as the XML of MailMessage.
CREATE TABLE IF NOT EXISTS mailmessages (
    id serial PRIMARY KEY,
    org_id integer NOT NULL,
    sent_off_id integer NOT NULL DEFAULT -1,
    sent_user_id integer NOT NULL DEFAULT -1,
    to_client_id text NOT NULL DEFAULT '',
    to_user_id text NOT NULL DEFAULT '',
    from_client_id integer NOT NULL DEFAULT -1,
    from_user_id integer NOT NULL DEFAULT -1,
    seen boolean NOT NULL DEFAULT false,
    flagged boolean NOT NULL DEFAULT false,
    answered boolean NOT NULL DEFAULT false,
    deleted boolean NOT NULL DEFAULT false,
    draft boolean NOT NULL DEFAULT false,
    recent boolean NOT NULL DEFAULT false,
    email_address text NOT NULL DEFAULT '',
    folder text NOT NULL DEFAULT '',
    incoming boolean NOT NULL DEFAULT false,
    has_attachments boolean NOT NULL DEFAULT false,
    uid integer NOT NULL DEFAULT 0,
    mid text NOT NULL DEFAULT '',
    addressdb text NOT NULL DEFAULT '',
    valuedb text NOT NULL DEFAULT '',
    attachmentsdb text NOT NULL DEFAULT '',
    alternateviewdb text NOT NULL DEFAULT ''
);

-- The attachments whose bytes are kept in a file of their own (filenamedb).
CREATE TABLE IF NOT EXISTS mailattachments (
    id serial PRIMARY KEY,
    filenamedb text NOT NULL DEFAULT ''
);

-- Adds a message and returns its id.
CREATE OR REPLACE FUNCTION mailmessagesave(org_id integer, sent_off_id integer, sent_user_id integer, to_client_id text, to_user_id text,
    from_client_id integer, from_user_id integer, seen boolean, flagged boolean, answered boolean, deleted boolean, draft boolean,
    recent boolean, email_address text, folder text, incoming boolean, has_attachments boolean, uid integer, mid text, addressdb text,
    valuedb text, attachmentsdb text, alternateviewdb text, OUT id integer)
LANGUAGE sql AS $$
    INSERT INTO mailmessages (org_id, sent_off_id, sent_user_id, to_client_id, to_user_id, from_client_id, from_user_id, seen, flagged,
        answered, deleted, draft, recent, email_address, folder, incoming, has_attachments, uid, mid, addressdb, valuedb, attachmentsdb,
        alternateviewdb)
    VALUES (org_id, sent_off_id, sent_user_id, coalesce(to_client_id, ''), coalesce(to_user_id, ''), from_client_id, from_user_id, seen,
        flagged, answered, deleted, draft, recent, coalesce(email_address, ''), coalesce(folder, ''), incoming, has_attachments, uid,
        coalesce(mid, ''), coalesce(addressdb, ''), coalesce(valuedb, ''), coalesce(attachmentsdb, ''), coalesce(alternateviewdb, ''))
    RETURNING id
$$;

-- Adds an attachment's file name and returns its id.
CREATE OR REPLACE FUNCTION attachmentsave(filenamedb text, OUT id integer)
LANGUAGE sql AS $$
    INSERT INTO mailattachments (filenamedb) VALUES (coalesce(filenamedb, '')) RETURNING id
$$;

-- The ids of the messages of one account's folder, oldest first, as one comma-separated text; no
-- row for an empty folder.
CREATE OR REPLACE FUNCTION mailmessageget(email_address text, folder text)
RETURNS TABLE (message_ids text) LANGUAGE sql STABLE AS $$
    SELECT string_agg(m.id::text, ',' ORDER BY m.id) FROM mailmessages m
    WHERE m.email_address = mailmessageget.email_address AND m.folder = mailmessageget.folder
    HAVING count(*) > 0
$$;

-- The messages of the comma-separated ids, in that order, each as a result set of its own (see
-- tsql_result_set in helpers.sql); ids of no message are left out. A headers-only read gets the
-- stored message too.
CREATE OR REPLACE FUNCTION mailmessageget(message_ids text, headers_only boolean)
RETURNS SETOF refcursor LANGUAGE sql AS $$
    SELECT tsql_result_set('SELECT * FROM mailmessages WHERE id = $1', m.id)
    FROM unnest(string_to_array(message_ids, ',')::integer[]) WITH ORDINALITY AS i(id, n)
    JOIN mailmessages m ON m.id = i.id
    ORDER BY i.n
$$;

-- The ids of the messages from or to a patient, as one comma-separated text; no row for none.
CREATE OR REPLACE FUNCTION getmessageidsforclient(client_id integer)
RETURNS TABLE (message_ids text) LANGUAGE sql STABLE AS $$
    SELECT string_agg(m.id::text, ',' ORDER BY m.id) FROM mailmessages m
    WHERE m.from_client_id = getmessageidsforclient.client_id
       OR getmessageidsforclient.client_id::text = ANY (string_to_array(m.to_client_id, ','))
    HAVING count(*) > 0
$$;

-- The id of the message of an account with the message id (the Message-ID header) given.
CREATE OR REPLACE FUNCTION getmessageidformailmessageid(email_address text, mail_message_id text)
RETURNS TABLE (message_id integer) LANGUAGE sql STABLE AS $$
    SELECT m.id FROM mailmessages m
    WHERE m.email_address = getmessageidformailmessageid.email_address AND m.mid = getmessageidformailmessageid.mail_message_id
    ORDER BY m.id LIMIT 1
$$;

-- Moves a message to a folder under its uid there.
CREATE OR REPLACE FUNCTION updatefoldername(id integer, uid integer, folder text)
RETURNS void LANGUAGE sql AS $$
    UPDATE mailmessages m SET uid = updatefoldername.uid, folder = coalesce(updatefoldername.folder, '') WHERE m.id = updatefoldername.id
$$;

-- Sets a message's flags: 0 clears a flag, any other value sets it.
CREATE OR REPLACE FUNCTION setflags(id integer, seen integer, answered integer, flagged integer, deleted integer, draft integer, recent integer)
RETURNS void LANGUAGE sql AS $$
    UPDATE mailmessages m SET seen = setflags.seen <> 0, answered = setflags.answered <> 0, flagged = setflags.flagged <> 0,
        deleted = setflags.deleted <> 0, draft = setflags.draft <> 0, recent = setflags.recent <> 0
    WHERE m.id = setflags.id
$$;
