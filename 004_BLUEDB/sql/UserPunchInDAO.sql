-- The punch clock (UserPunchInDAO): each punch opens with a type, time, source and terminal and
-- closes the same way; durTime is the minutes between the two (0 while open), and edited marks a
-- punch saved again after it was opened.
CREATE TABLE IF NOT EXISTS upunchins (
    id serial PRIMARY KEY,
    org_id integer NOT NULL,
    off_id integer,
    user_id integer NOT NULL,
    opntyp integer NOT NULL DEFAULT 0,
    opntime timestamp NOT NULL DEFAULT localtimestamp,
    opnsrc_typ integer NOT NULL DEFAULT 0,
    opnsrc_id integer NOT NULL DEFAULT -1,
    opnter_id integer,
    clstyp integer,
    clstime timestamp,
    clssrc_typ integer,
    clssrc_id integer,
    clster_id integer,
    status integer NOT NULL DEFAULT 1,
    durtime double precision GENERATED ALWAYS AS (coalesce(extract(epoch FROM clstime - opntime)::double precision / 60, 0)) STORED,
    room_id integer,
    note text NOT NULL DEFAULT '',
    edited boolean NOT NULL DEFAULT false
);

-- The code raises an unset time to 1900-01-01; such a time stands for the database's clock.
CREATE OR REPLACE FUNCTION upunchintime(t timestamp) RETURNS timestamp LANGUAGE sql STABLE AS $$
SELECT CASE WHEN t IS NULL OR t <= timestamp '1900-01-01' THEN localtimestamp ELSE t END $$;

-- An id below 1 opens a punch and returns its id; any other id saves that punch's opening again.
CREATE OR REPLACE FUNCTION upunchinopen_530(org_id integer, off_id integer, user_id integer, opntyp integer, opntime timestamp,
    opnsrc_typ integer, opnsrc_id integer, opnter_id integer, room_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO upunchins (org_id, off_id, user_id, opntyp, opntime, opnsrc_typ, opnsrc_id, opnter_id, room_id)
        VALUES (org_id, off_id, user_id, opntyp, upunchintime(opntime), opnsrc_typ, opnsrc_id, opnter_id, room_id)
        RETURNING upunchins.id INTO id;
    ELSE
        UPDATE upunchins p SET org_id = org_id, off_id = off_id, user_id = user_id, opntyp = opntyp, opntime = upunchintime(opntime),
            opnsrc_typ = opnsrc_typ, opnsrc_id = opnsrc_id, opnter_id = opnter_id, room_id = room_id, edited = true
        WHERE p.id = id;
    END IF;
END $$;

-- Closes the user's punch id; leaveClsTime keeps the close time it already has.
CREATE OR REPLACE FUNCTION upunchinclose_141127(id integer, org_id integer, user_id integer, clstyp integer, clstime timestamp,
    clssrc_typ integer, clssrc_id integer, clster_id integer, leaveclstime boolean)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE upunchins p SET clstyp = clstyp, clstime = CASE WHEN leaveclstime THEN p.clstime ELSE upunchintime(clstime) END,
        clssrc_typ = clssrc_typ, clssrc_id = clssrc_id, clster_id = clster_id
    WHERE p.id = id AND p.org_id = org_id AND p.user_id = user_id;
END $$;

-- The punches of an organisation opened from tfrom to tto, in the offices off_ids (a comma list,
-- empty: all); -1 in user_id, typ (the opening type), src_typ or status disables that filter.
CREATE OR REPLACE FUNCTION upunchinsget_030914(org_id integer, off_ids text, user_id integer, typ integer, src_typ integer, status integer,
    tfrom timestamp, tto timestamp)
RETURNS SETOF upunchins LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT p.* FROM upunchins p
    WHERE p.org_id = org_id AND p.opntime BETWEEN tfrom AND tto
      AND (coalesce(off_ids, '') = '' OR p.off_id = ANY (string_to_array(off_ids, ',')::integer[]))
      AND (user_id = -1 OR p.user_id = user_id)
      AND (typ = -1 OR p.opntyp = typ)
      AND (src_typ = -1 OR p.opnsrc_typ = src_typ)
      AND (status = -1 OR p.status = status)
    ORDER BY p.opntime, p.id;
END $$;

-- The minutes of a user's active punches of type typ (-1: all) opened from tfrom to tto.
CREATE OR REPLACE FUNCTION upunchinsgetsum(org_id integer, user_id integer, typ integer, tfrom timestamp, tto timestamp)
RETURNS TABLE (durtime double precision) LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT sum(p.durtime) FROM upunchins p
    WHERE p.org_id = org_id AND p.user_id = user_id AND p.status = 1 AND p.opntime BETWEEN tfrom AND tto
      AND (typ = -1 OR p.opntyp = typ);
END $$;
