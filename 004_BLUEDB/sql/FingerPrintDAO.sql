-- Users' fingerprint templates and pass codes (FingerPrintDAO). buf and pss hold the code's own
-- encryption (Transform.Encrypt).
CREATE TABLE IF NOT EXISTS userfingerprints (
    id serial PRIMARY KEY,
    org_id integer NOT NULL,
    user_id integer NOT NULL,
    finger integer NOT NULL DEFAULT 0,
    buf text NOT NULL DEFAULT '',
    qua integer NOT NULL DEFAULT 0,
    size integer NOT NULL DEFAULT 0,
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    status integer NOT NULL DEFAULT 1,
    pss text NOT NULL DEFAULT ''
);

-- An id below 1 enrols a fingerprint stamped with the current time and returns its id; any other
-- id updates that fingerprint.
CREATE OR REPLACE FUNCTION userfingerprintsave(org_id integer, user_id integer, finger integer, buf text, qua integer, size integer,
    status integer, pss text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO userfingerprints (org_id, user_id, finger, buf, qua, size, status, pss)
        VALUES (org_id, user_id, finger, buf, qua, size, status, pss)
        RETURNING userfingerprints.id INTO id;
    ELSE
        UPDATE userfingerprints f SET org_id = org_id, user_id = user_id, finger = finger, buf = buf, qua = qua, size = size,
            status = status, pss = pss
        WHERE f.id = id;
    END IF;
END $$;

-- Sets the pass code of the organisation's fingerprint id; a row for each fingerprint changed.
CREATE OR REPLACE FUNCTION userfingerprintupdpss(id integer, org_id integer, pss text)
RETURNS SETOF integer LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY UPDATE userfingerprints f SET pss = pss WHERE f.id = id AND f.org_id = org_id RETURNING f.id;
END $$;
