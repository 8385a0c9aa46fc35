-- Patients' ratings of staff users (UserRatingDAO).
CREATE TABLE IF NOT EXISTS uratings (
    id serial PRIMARY KEY,
    user_id integer NOT NULL,
    off_id integer NOT NULL DEFAULT 0,
    client_name text NOT NULL DEFAULT '',
    client_displayed text NOT NULL DEFAULT '',
    rating double precision NOT NULL DEFAULT 0,
    note text NOT NULL DEFAULT '',
    status smallint NOT NULL DEFAULT 1,
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    tstatusupd timestamp
);

-- An id below 1 adds a rating stamped with the current time and returns its id; any other id
-- updates that rating.
CREATE OR REPLACE FUNCTION uratingsave(user_id integer, off_id integer, client_name text, client_displayed text, rating double precision,
    note text, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO uratings (user_id, off_id, client_name, client_displayed, rating, note, status)
        VALUES (user_id, off_id, client_name, client_displayed, rating, note, status)
        RETURNING uratings.id INTO id;
    ELSE
        UPDATE uratings r SET user_id = user_id, off_id = off_id, client_name = client_name, client_displayed = client_displayed,
            rating = rating, note = note, status = status
        WHERE r.id = id;
    END IF;
END $$;

-- Ratings made from tfrom to tto, newest first; -1 in user_id, off_id or status disables that
-- filter, and a last above 0 keeps only that many.
CREATE OR REPLACE FUNCTION uratingsget(user_id integer, off_id integer, status integer, tfrom timestamp, tto timestamp, last integer)
RETURNS SETOF uratings LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT r.* FROM uratings r
    WHERE r.tcreated BETWEEN tfrom AND tto
      AND (user_id = -1 OR r.user_id = user_id)
      AND (off_id = -1 OR r.off_id = off_id)
      AND (status = -1 OR r.status = status)
    ORDER BY r.tcreated DESC, r.id DESC
    LIMIT CASE WHEN last > 0 THEN last END;
END $$;
