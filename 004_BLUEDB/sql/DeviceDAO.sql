-- Devices (tablets, kiosks: DeviceDAO) with their push token and device id, and their assignments to
-- a person (assignee_typ, a PeopleTypes value, and assignee_id) over a period. A device of no
-- organisation has org_id NULL.
CREATE TABLE IF NOT EXISTS devices (
    id serial PRIMARY KEY,
    org_id integer,
    dev_name text DEFAULT '',
    typ integer NOT NULL DEFAULT 0,
    val1 text DEFAULT '',
    val2 text DEFAULT '',
    status integer NOT NULL DEFAULT 1,
    token text DEFAULT '',
    device text,
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    tlast timestamp
);

CREATE TABLE IF NOT EXISTS deviceassignments (
    id serial PRIMARY KEY,
    device_id integer NOT NULL,
    assignee_typ integer NOT NULL DEFAULT 0,
    assignee_id integer NOT NULL,
    tfrom timestamp,
    tto timestamp,
    tcreated timestamp NOT NULL DEFAULT localtimestamp
);

-- An id below 1 inserts a device and returns its new id; any other id updates it and stamps tlast.
-- An org id below 1 is kept as no organisation.
CREATE OR REPLACE FUNCTION devicesave(org_id integer, dev_name text, typ integer, val1 text, val2 text, status integer, token text, device text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO devices (org_id, dev_name, typ, val1, val2, status, token, device)
        VALUES (CASE WHEN org_id > 0 THEN org_id END, dev_name, typ, val1, val2, status, token, nullif(device, ''))
        RETURNING devices.id INTO id;
    ELSE
        UPDATE devices d SET org_id = CASE WHEN org_id > 0 THEN org_id END, dev_name = dev_name, typ = typ, val1 = val1, val2 = val2,
            status = status, token = token, device = nullif(device, ''), tlast = localtimestamp
        WHERE d.id = id;
    END IF;
END $$;

-- The code sends the assignee as user_id and its type as roleTyp.
CREATE OR REPLACE FUNCTION deviceassignmentsave(device_id integer, user_id integer, tfrom timestamp, tto timestamp, roletyp integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO deviceassignments (device_id, assignee_typ, assignee_id, tfrom, tto)
        VALUES (device_id, roletyp, user_id, tfrom, tto)
        RETURNING deviceassignments.id INTO id;
    ELSE
        UPDATE deviceassignments a SET device_id = device_id, assignee_typ = roletyp, assignee_id = user_id, tfrom = tfrom, tto = tto
        WHERE a.id = id;
    END IF;
END $$;

-- The assignments whose period meets tfrom..tto, of the organisation's devices; -1 disables the org,
-- device, device type, assignee type and assignee filters.
CREATE OR REPLACE FUNCTION deviceassignmentsget(org_id integer, device_id integer, typ integer, assignee_typ integer, assignee_id integer, tfrom timestamp, tto timestamp)
RETURNS SETOF deviceassignments LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT a.* FROM deviceassignments a JOIN devices d ON d.id = a.device_id
    WHERE (org_id = -1 OR d.org_id = org_id)
      AND (device_id = -1 OR a.device_id = device_id)
      AND (typ = -1 OR d.typ = typ)
      AND (assignee_typ = -1 OR a.assignee_typ = assignee_typ)
      AND (assignee_id = -1 OR a.assignee_id = assignee_id)
      AND a.tfrom <= tto AND a.tto >= tfrom
    ORDER BY a.id;
END $$;
