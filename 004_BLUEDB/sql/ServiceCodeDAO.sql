-- Service codes, their groups, fee schedules (pricing groups and the prices of a code in each),
-- the lookup of codes by product properties and the cost overrides (ServiceCodeDAO). Money is numeric.
-- org_id 0 holds what every organisation shares.

-- The tree of code groups: parent_id 0 marks a main group.
CREATE TABLE IF NOT EXISTS servicecodegroups (
    id serial PRIMARY KEY,
    parent_id integer NOT NULL DEFAULT 0,
    name text NOT NULL DEFAULT '',
    dsc text NOT NULL DEFAULT '',
    status integer NOT NULL DEFAULT 1
);

-- Fee schedules: a set of prices in one currency for the codes of one main group.
CREATE TABLE IF NOT EXISTS servicecodepricinggroups (
    id serial PRIMARY KEY,
    name text NOT NULL DEFAULT '',
    cur integer NOT NULL DEFAULT 0,
    maingrp_id integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1
);

-- A code is seen by the organisation that made it when vta (visible to all) is set or the user is its
-- author; org_id 0 is seen by all.
CREATE TABLE IF NOT EXISTS servicecodes (
    id serial PRIMARY KEY,
    code text NOT NULL DEFAULT '',
    cpcode text NOT NULL DEFAULT '',
    name text NOT NULL DEFAULT '',
    dsc text NOT NULL DEFAULT '',
    maingrp_id integer NOT NULL DEFAULT 0,
    grp_id integer NOT NULL DEFAULT 0,
    subgrp_id integer NOT NULL DEFAULT 0,
    tooth integer NOT NULL DEFAULT 0,
    teeth_typ integer,
    arch integer NOT NULL DEFAULT 0,
    dentition integer,
    material integer NOT NULL DEFAULT 0,
    condition integer NOT NULL DEFAULT 0,
    numsurfaces integer,
    status integer NOT NULL DEFAULT 1,
    islab boolean NOT NULL DEFAULT false,
    isexp boolean NOT NULL DEFAULT false,
    eduterm_id integer,
    nature integer,
    org_id integer NOT NULL DEFAULT 0,
    user_id integer NOT NULL DEFAULT 0,
    vta boolean NOT NULL DEFAULT false
);

-- The price of a code in a fee schedule; pricingsubgrp_id 0 is the schedule's general price, another
-- value the price of that sub group, which wins over the general one.
CREATE TABLE IF NOT EXISTS servicecodepricings (
    id serial PRIMARY KEY,
    sc_id integer NOT NULL,
    pricinggrp_id integer NOT NULL,
    pricingsubgrp_id integer NOT NULL DEFAULT 0,
    price_from numeric NOT NULL DEFAULT 0,
    price_to numeric NOT NULL DEFAULT 0,
    lab_fee numeric NOT NULL DEFAULT 0,
    mat_fee numeric NOT NULL DEFAULT 0,
    taxable boolean NOT NULL DEFAULT false
);

-- Which code a product of the given generic properties (mpp1..mpp3) is billed with.
CREATE TABLE IF NOT EXISTS servicecodeslut (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    mpp1 integer NOT NULL DEFAULT -1,
    mpp2 integer NOT NULL DEFAULT -1,
    mpp3 integer NOT NULL DEFAULT -1,
    status integer NOT NULL DEFAULT 1,
    sc_id integer NOT NULL,
    nature integer NOT NULL DEFAULT 0
);

-- A correction of the fee, material and lab costs. off_id, user_id, scpg_id (fee schedule), scg_id
-- (code group) and sclut_id (lookup) below 1 mean the rule holds for any; num is the fee guide;
-- rule_by is the user who set the rule.
CREATE TABLE IF NOT EXISTS servicecostoverrides (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    user_id integer NOT NULL DEFAULT -1,
    num integer NOT NULL DEFAULT 0,
    scpg_id integer NOT NULL DEFAULT -1,
    scg_id integer NOT NULL DEFAULT -1,
    sclut_id integer NOT NULL DEFAULT -1,
    feecorr numeric NOT NULL DEFAULT 0,
    feecorr_typ integer NOT NULL DEFAULT 0,
    matcorr numeric NOT NULL DEFAULT 0,
    matcorr_typ integer NOT NULL DEFAULT 0,
    labcorr numeric NOT NULL DEFAULT 0,
    labcorr_typ integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    rule_by integer NOT NULL DEFAULT -1
);

-- Saves the code (sc_id) and, when a fee schedule is named, its price there (scp_id); an id below 1
-- inserts and returns the new id, any other id updates that row.
CREATE OR REPLACE FUNCTION servicecodesave_160218(code text, cpcode text, name text, dsc text, maingrp_id integer, grp_id integer,
    subgrp_id integer, tooth integer, teeth_typ integer, arch integer, dentition integer, material integer, condition integer,
    numsurfaces integer, status integer, islab boolean, isexp boolean, eduterm_id integer, pricinggrp_id integer, price_from numeric,
    price_to numeric, lab_fee numeric, mat_fee numeric, nature integer, org_id integer, user_id integer, vta boolean,
    INOUT scp_id integer, INOUT sc_id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF sc_id IS NULL OR sc_id < 1 THEN
        INSERT INTO servicecodes (code, cpcode, name, dsc, maingrp_id, grp_id, subgrp_id, tooth, teeth_typ, arch, dentition, material,
            condition, numsurfaces, status, islab, isexp, eduterm_id, nature, org_id, user_id, vta)
        VALUES (code, cpcode, name, dsc, maingrp_id, grp_id, subgrp_id, tooth, teeth_typ, arch, dentition, material,
            condition, numsurfaces, status, islab, isexp, eduterm_id, nature, org_id, user_id, vta)
        RETURNING servicecodes.id INTO sc_id;
    ELSE
        UPDATE servicecodes s SET code = code, cpcode = cpcode, name = name, dsc = dsc, maingrp_id = maingrp_id, grp_id = grp_id,
            subgrp_id = subgrp_id, tooth = tooth, teeth_typ = teeth_typ, arch = arch, dentition = dentition, material = material,
            condition = condition, numsurfaces = numsurfaces, status = status, islab = islab, isexp = isexp, eduterm_id = eduterm_id,
            nature = nature, org_id = org_id, user_id = user_id, vta = vta
        WHERE s.id = sc_id;
    END IF;
    IF pricinggrp_id > 0 THEN
        IF scp_id IS NULL OR scp_id < 1 THEN
            INSERT INTO servicecodepricings (sc_id, pricinggrp_id, price_from, price_to, lab_fee, mat_fee)
            VALUES (sc_id, pricinggrp_id, price_from, price_to, lab_fee, mat_fee)
            RETURNING servicecodepricings.id INTO scp_id;
        ELSE
            UPDATE servicecodepricings p SET sc_id = sc_id, pricinggrp_id = pricinggrp_id, price_from = price_from, price_to = price_to,
                lab_fee = lab_fee, mat_fee = mat_fee
            WHERE p.id = scp_id;
        END IF;
    END IF;
END $$;

-- Each code with its price in each fee schedule, in the columns the code's reader takes.
CREATE OR REPLACE VIEW servicecodeprices AS
SELECT s.*, p.id AS scp_id, p.pricinggrp_id, p.price_from, p.price_to, p.lab_fee, p.mat_fee, p.taxable, p.pricingsubgrp_id
FROM servicecodes s JOIN servicecodepricings p ON p.sc_id = s.id;

-- The code of that text seen by the organisation (its own before the shared one). With a fee schedule
-- (pricingGrp_id above 0) it comes only with a price there, as in the code's ServiceCodeGetById: -1 for
-- the sub group takes any, another value that sub group or the general price, the sub group's first.
-- Without one it comes with zero prices.
CREATE OR REPLACE FUNCTION servicecodesgetbycode_250620(code text, pricinggrp_id integer, pricingsubgrp_id integer, org_id integer)
RETURNS SETOF servicecodeprices LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    IF pricinggrp_id > 0 THEN
        RETURN QUERY
        SELECT v.* FROM servicecodeprices v
        WHERE v.code = code AND v.org_id IN (0, org_id) AND v.pricinggrp_id = pricinggrp_id
          AND (pricingsubgrp_id = -1 OR v.pricingsubgrp_id IN (0, pricingsubgrp_id))
        ORDER BY v.org_id DESC, v.pricingsubgrp_id DESC
        LIMIT 1;
    ELSE
        RETURN QUERY
        SELECT s.*, 0, 0, 0::numeric, 0::numeric, 0::numeric, 0::numeric, false, 0 FROM servicecodes s
        WHERE s.code = code AND s.org_id IN (0, org_id)
        ORDER BY s.org_id DESC
        LIMIT 1;
    END IF;
END $$;

-- The status comes as text, as the code sends it; only the organisation's own codes change.
CREATE OR REPLACE FUNCTION servicecodeupdatestatus(servicecode_id integer, org_id integer, user_id text, status text)
RETURNS void LANGUAGE sql AS $$
    UPDATE servicecodes SET status = $4::integer WHERE id = $1 AND org_id = $2;
$$;

CREATE OR REPLACE FUNCTION servicecodegroupsave(parent_id integer, name text, dsc text, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO servicecodegroups (parent_id, name, dsc, status) VALUES (parent_id, name, dsc, status)
        RETURNING servicecodegroups.id INTO id;
    ELSE
        UPDATE servicecodegroups g SET parent_id = parent_id, name = name, dsc = dsc, status = status WHERE g.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION servicecodepricinggroupsave(name text, cur integer, maingrp_id integer, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO servicecodepricinggroups (name, cur, maingrp_id, status) VALUES (name, cur, maingrp_id, status)
        RETURNING servicecodepricinggroups.id INTO id;
    ELSE
        UPDATE servicecodepricinggroups g SET name = name, cur = cur, maingrp_id = maingrp_id, status = status WHERE g.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION servicecodeslutsave(org_id integer, mpp1 integer, mpp2 integer, mpp3 integer, status integer, sc_id integer,
    nature integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO servicecodeslut (org_id, mpp1, mpp2, mpp3, status, sc_id, nature) VALUES (org_id, mpp1, mpp2, mpp3, status, sc_id, nature)
        RETURNING servicecodeslut.id INTO id;
    ELSE
        UPDATE servicecodeslut l SET org_id = org_id, mpp1 = mpp1, mpp2 = mpp2, mpp3 = mpp3, status = status, sc_id = sc_id, nature = nature
        WHERE l.id = id;
    END IF;
END $$;

-- The active lookups of the organisation and the shared ones (its own first) for those properties, as
-- the code's ServiceCodeLUTGetAll selects them, of codes in the main group (-1: any).
CREATE OR REPLACE FUNCTION servicecodeslutget(org_id integer, mpp1 integer, mpp2 integer, mpp3 integer, maingrp_id integer)
RETURNS SETOF servicecodeslut LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT l.* FROM servicecodeslut l JOIN servicecodes s ON s.id = l.sc_id
    WHERE l.mpp1 = mpp1 AND (mpp2 = -1 OR l.mpp2 = mpp2) AND (mpp3 = -1 OR l.mpp3 = mpp3)
      AND l.org_id IN (0, org_id) AND l.status = 1 AND (maingrp_id = -1 OR s.maingrp_id = maingrp_id)
    ORDER BY l.org_id DESC, l.id;
END $$;

CREATE OR REPLACE FUNCTION servicecostoverridesave_160216(org_id integer, off_id integer, user_id integer, num integer, scpg_id integer,
    scg_id integer, sclut_id integer, feecorr numeric, feecorr_typ integer, matcorr numeric, matcorr_typ integer, labcorr numeric,
    labcorr_typ integer, status integer, rule_by integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO servicecostoverrides (org_id, off_id, user_id, num, scpg_id, scg_id, sclut_id, feecorr, feecorr_typ, matcorr,
            matcorr_typ, labcorr, labcorr_typ, status, rule_by)
        VALUES (org_id, off_id, user_id, num, scpg_id, scg_id, sclut_id, feecorr, feecorr_typ, matcorr, matcorr_typ, labcorr,
            labcorr_typ, status, rule_by)
        RETURNING servicecostoverrides.id INTO id;
    ELSE
        UPDATE servicecostoverrides o SET org_id = org_id, off_id = off_id, user_id = user_id, num = num, scpg_id = scpg_id,
            scg_id = scg_id, sclut_id = sclut_id, feecorr = feecorr, feecorr_typ = feecorr_typ, matcorr = matcorr,
            matcorr_typ = matcorr_typ, labcorr = labcorr, labcorr_typ = labcorr_typ, status = status, rule_by = rule_by
        WHERE o.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION servicecostoverridegetbyid(id integer)
RETURNS SETOF servicecostoverrides LANGUAGE sql STABLE AS 'SELECT * FROM servicecostoverrides WHERE id = $1';

-- The organisation's rules as stored, for managing them: -1 in any other argument takes every value.
CREATE OR REPLACE FUNCTION servicecostoverrideget_160216(org_id integer, off_id integer, user_id integer, num integer, scpg_id integer,
    scg_id integer, sclut_id integer, status integer)
RETURNS SETOF servicecostoverrides LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT o.* FROM servicecostoverrides o
    WHERE o.org_id = org_id AND (off_id = -1 OR o.off_id = off_id) AND (user_id = -1 OR o.user_id = user_id)
      AND (num = -1 OR o.num = num) AND (scpg_id = -1 OR o.scpg_id = scpg_id) AND (scg_id = -1 OR o.scg_id = scg_id)
      AND (sclut_id = -1 OR o.sclut_id = sclut_id) AND (status = -1 OR o.status = status)
    ORDER BY o.id;
END $$;

-- The active rules of the fee guide that apply to that office, user, fee schedule, code group and
-- lookup: each rule names that value or holds for any. The most particular rule comes first (one for
-- the lookup, then the code group, the fee schedule, the user, the office).
CREATE OR REPLACE FUNCTION servicecostoverridecalc_160216(org_id integer, off_id integer, user_id integer, num integer, scpg_id integer,
    scg_id integer, sclut_id integer)
RETURNS SETOF servicecostoverrides LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT o.* FROM servicecostoverrides o
    WHERE o.org_id = org_id AND o.num = num AND o.status = 1
      AND (o.off_id < 1 OR o.off_id = off_id) AND (o.user_id < 1 OR o.user_id = user_id) AND (o.scpg_id < 1 OR o.scpg_id = scpg_id)
      AND (o.scg_id < 1 OR o.scg_id = scg_id) AND (o.sclut_id < 1 OR o.sclut_id = sclut_id)
    ORDER BY o.sclut_id > 0 DESC, o.scg_id > 0 DESC, o.scpg_id > 0 DESC, o.user_id > 0 DESC, o.off_id > 0 DESC, o.id;
END $$;

-- One row comes back for the rule that changed, which the code counts.
CREATE OR REPLACE FUNCTION servicecostoverrideupdatestatus(id integer, status integer)
RETURNS SETOF integer LANGUAGE sql AS 'UPDATE servicecostoverrides SET status = $2 WHERE id = $1 RETURNING id';
