-- What's-new notices (WhatsNewDAO): a notice per module (app_typ) and version, shown until texp,
-- to one organisation or with org_id -1 to all; its images in order of indx; and which user has
-- seen which image.
CREATE TABLE IF NOT EXISTS whatsnew (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT -1,
    app_typ integer NOT NULL DEFAULT 0,
    val text NOT NULL DEFAULT '',
    ver text NOT NULL DEFAULT '',
    texp timestamp NOT NULL DEFAULT localtimestamp,
    status integer NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS whatsnewimages (
    id serial PRIMARY KEY,
    whatsnew_id integer NOT NULL,
    filename text NOT NULL DEFAULT '',
    indx integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS whatsnewseen (
    user_id integer NOT NULL,
    whatsnewimage_id integer NOT NULL,
    tseen timestamp NOT NULL DEFAULT localtimestamp,
    PRIMARY KEY (user_id, whatsnewimage_id)
);

-- An id below 1 adds a notice and returns its new id; any other id updates that notice.
CREATE OR REPLACE FUNCTION whatsnewsave(org_id integer, app_typ integer, val text, ver text, texp timestamp, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO whatsnew (org_id, app_typ, val, ver, texp, status)
        VALUES (org_id, app_typ, val, ver, texp, status)
        RETURNING whatsnew.id INTO id;
    ELSE
        UPDATE whatsnew w SET org_id = org_id, app_typ = app_typ, val = val, ver = ver, texp = texp, status = status
        WHERE w.id = id;
    END IF;
END $$;

-- An id below 1 adds an image to its notice and returns its new id; any other id updates that image.
CREATE OR REPLACE FUNCTION whatsnewimagesave(whatsnew_id integer, filename text, indx integer, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO whatsnewimages (whatsnew_id, filename, indx, status)
        VALUES (whatsnew_id, filename, indx, status)
        RETURNING whatsnewimages.id INTO id;
    ELSE
        UPDATE whatsnewimages i SET whatsnew_id = whatsnew_id, filename = filename, indx = indx, status = status
        WHERE i.id = id;
    END IF;
END $$;

-- The images of a notice; with a user (not -1), only those the user has not seen yet.
CREATE OR REPLACE FUNCTION whatsnewimageget(whatsnew_id integer, user_id integer, status integer)
RETURNS SETOF whatsnewimages LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT i.* FROM whatsnewimages i
    WHERE i.whatsnew_id = whatsnew_id
      AND (status = -1 OR i.status = status)
      AND (user_id = -1 OR NOT EXISTS (SELECT 1 FROM whatsnewseen s WHERE s.whatsnewimage_id = i.id AND s.user_id = user_id))
    ORDER BY i.indx, i.id;
END $$;

-- The unexpired notices of the module and version (an empty ver: any) for the organisation or for
-- all; with a user (not -1), only those with an image the user has not seen yet.
CREATE OR REPLACE FUNCTION whatsnewget(org_id integer, user_id integer, app_typ integer, ver text, status integer)
RETURNS SETOF whatsnew LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT w.* FROM whatsnew w
    WHERE w.org_id IN (-1, org_id)
      AND w.app_typ = app_typ
      AND (coalesce(ver, '') = '' OR w.ver = ver)
      AND (status = -1 OR w.status = status)
      AND w.texp > localtimestamp
      AND (user_id = -1 OR EXISTS (SELECT 1 FROM whatsnewimageget(w.id, user_id, -1)))
    ORDER BY w.id;
END $$;

-- Notices expiring from tstart to tend; -1 in org_id, app_typ or status disables that filter, and
-- a non-empty ver keeps the versions that contain it.
CREATE OR REPLACE FUNCTION whatsnewsearch(org_id integer, ver text, app_typ integer, tstart timestamp, tend timestamp, status integer)
RETURNS SETOF whatsnew LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT w.* FROM whatsnew w
    WHERE w.texp BETWEEN tstart AND tend
      AND (org_id = -1 OR w.org_id = org_id)
      AND (coalesce(ver, '') = '' OR w.ver LIKE '%' || ver || '%')
      AND (app_typ = -1 OR w.app_typ = app_typ)
      AND (status = -1 OR w.status = status)
    ORDER BY w.id;
END $$;

-- Records that the user has seen the image (again: the time moves on); one row for an image that
-- exists, none for one that doesn't.
CREATE OR REPLACE FUNCTION whatsnewseenupdate(user_id integer, whatsnewimage_id integer)
RETURNS SETOF whatsnewseen LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    INSERT INTO whatsnewseen AS s (user_id, whatsnewimage_id)
    SELECT user_id, i.id FROM whatsnewimages i WHERE i.id = whatsnewimage_id
    ON CONFLICT ON CONSTRAINT whatsnewseen_pkey DO UPDATE SET tseen = localtimestamp
    RETURNING s.*;
END $$;
