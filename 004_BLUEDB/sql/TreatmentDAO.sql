-- Treatments of a patient (TreatmentDAO), their items and the action items (procedures to do) on
-- them. Items form a tree through parent_id (-1 at the root); _id and _parent_id keep the ids an item
-- had on the client before it was saved. org_id 0 holds the treatments shared by every organisation.
CREATE TABLE IF NOT EXISTS treatments (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer,
    user_id integer,
    client_id integer,
    typ smallint NOT NULL DEFAULT 0,
    pretreatment_id integer,
    name text DEFAULT '',
    dsc text DEFAULT '',
    filenames text DEFAULT '',
    reference_id integer,
    status smallint NOT NULL DEFAULT 1,
    fill_typ smallint NOT NULL DEFAULT 0,
    viewupdated_typ smallint NOT NULL DEFAULT 0,
    tcreated timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE IF NOT EXISTS treatmentitems (
    id serial PRIMARY KEY,
    t_id integer NOT NULL,
    parent_id integer NOT NULL DEFAULT -1,
    treatmentprod_typ smallint NOT NULL DEFAULT 0,
    product_id integer,
    visdata text DEFAULT '',
    status smallint NOT NULL DEFAULT 1,
    local boolean NOT NULL DEFAULT false,
    _id integer NOT NULL DEFAULT -1,
    _parent_id integer NOT NULL DEFAULT -1,
    val text DEFAULT ''
);

CREATE TABLE IF NOT EXISTS treatmentactionitems (
    id serial PRIMARY KEY,
    t_id integer NOT NULL,
    ti_aid integer NOT NULL DEFAULT -1,
    _ti_aid integer NOT NULL DEFAULT -1,
    servicecode_id integer,
    notes text DEFAULT '',
    status smallint NOT NULL DEFAULT 1,
    sc_cost numeric(19,4) NOT NULL DEFAULT 0,
    sc_lab numeric(19,4) NOT NULL DEFAULT 0,
    sc_mat numeric(19,4) NOT NULL DEFAULT 0,
    sc_other numeric(19,4) NOT NULL DEFAULT 0,
    completed smallint NOT NULL DEFAULT 0,
    nature smallint NOT NULL DEFAULT 0,
    note_typ smallint NOT NULL DEFAULT 0,
    priority smallint NOT NULL DEFAULT 0,
    idx integer NOT NULL DEFAULT 0,
    action_status smallint NOT NULL DEFAULT 0,
    action_note text DEFAULT ''
);

-- An id below 1 inserts a treatment and returns its new id; any other id updates that treatment.
CREATE OR REPLACE FUNCTION treatmentsave_170314(org_id integer, off_id integer, user_id integer, client_id integer, typ integer, pretreatment_id integer,
    name text, dsc text, filenames text, reference_id integer, status integer, fill_typ integer, viewupdated_typ integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO treatments (org_id, off_id, user_id, client_id, typ, pretreatment_id, name, dsc, filenames, reference_id, status, fill_typ, viewupdated_typ)
        VALUES (org_id, off_id, user_id, client_id, typ, pretreatment_id, name, dsc, filenames, reference_id, status, fill_typ, viewupdated_typ)
        RETURNING treatments.id INTO id;
    ELSE
        UPDATE treatments t SET org_id = org_id, off_id = off_id, user_id = user_id, client_id = client_id, typ = typ,
            pretreatment_id = pretreatment_id, name = name, dsc = dsc, filenames = filenames, reference_id = reference_id,
            status = status, fill_typ = fill_typ, viewupdated_typ = viewupdated_typ
        WHERE t.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION treatmentitemsave_150119(t_id integer, parent_id integer, treatmentprod_typ integer, product_id integer, visdata text,
    status integer, local boolean, _id integer, _parent_id integer, val text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO treatmentitems (t_id, parent_id, treatmentprod_typ, product_id, visdata, status, local, _id, _parent_id, val)
        VALUES (t_id, parent_id, treatmentprod_typ, product_id, visdata, status, local, _id, _parent_id, val)
        RETURNING treatmentitems.id INTO id;
    ELSE
        UPDATE treatmentitems i SET t_id = t_id, parent_id = parent_id, treatmentprod_typ = treatmentprod_typ, product_id = product_id,
            visdata = visdata, status = status, local = local, _id = _id, _parent_id = _parent_id, val = val
        WHERE i.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION treatmentactionitemsave_12032020(t_id integer, notes text, servicecode_id integer, status integer, ti_aid integer, _ti_aid integer,
    sc_cost numeric, sc_lab numeric, sc_mat numeric, sc_other numeric, completed smallint, nature integer, note_typ integer, priority integer,
    idx integer, action_status integer, action_note text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO treatmentactionitems (t_id, notes, servicecode_id, status, ti_aid, _ti_aid, sc_cost, sc_lab, sc_mat, sc_other,
            completed, nature, note_typ, priority, idx, action_status, action_note)
        VALUES (t_id, notes, servicecode_id, status, ti_aid, _ti_aid, sc_cost, sc_lab, sc_mat, sc_other,
            completed, nature, note_typ, priority, idx, action_status, action_note)
        RETURNING treatmentactionitems.id INTO id;
    ELSE
        UPDATE treatmentactionitems a SET t_id = t_id, notes = notes, servicecode_id = servicecode_id, status = status, ti_aid = ti_aid,
            _ti_aid = _ti_aid, sc_cost = sc_cost, sc_lab = sc_lab, sc_mat = sc_mat, sc_other = sc_other, completed = completed,
            nature = nature, note_typ = note_typ, priority = priority, idx = idx, action_status = action_status, action_note = action_note
        WHERE a.id = id;
    END IF;
END $$;

-- The treatments of an organisation (and the shared ones of org 0); -1 in off_id, user_id, client_id
-- or status disables that filter. typ is a comma-separated list of treatment types, '' or -1 for all.
CREATE OR REPLACE FUNCTION treatmentsget(org_id integer, off_id integer, user_id integer, client_id integer, typ text, status integer)
RETURNS SETOF treatments LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT t.* FROM treatments t
    WHERE t.org_id IN (0, org_id)
      AND (off_id = -1 OR t.off_id = off_id)
      AND (user_id = -1 OR t.user_id = user_id)
      AND (client_id = -1 OR t.client_id = client_id)
      AND (coalesce(typ, '') IN ('', '-1') OR t.typ = ANY (string_to_array(replace(typ, ' ', ''), ',')::smallint[]))
      AND (status = -1 OR t.status = status)
    ORDER BY t.id;
END $$;

-- The patient's current state: the latest active treatment of the current phase (TreatmentTypes.CurrentPhase, 6).
CREATE OR REPLACE FUNCTION treatmentgetcurrentstate(org_id integer, client_id integer)
RETURNS SETOF treatments LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT t.* FROM treatments t
    WHERE t.org_id IN (0, org_id) AND t.client_id = client_id AND t.typ = 6 AND t.status = 1
    ORDER BY t.tcreated DESC, t.id DESC
    LIMIT 1;
END $$;
