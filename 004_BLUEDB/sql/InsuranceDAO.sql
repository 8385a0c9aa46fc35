-- Insurance (InsuranceDAO): carriers, policies with their plan adjustments and code coverage items, the
-- patients' insurance (which policy covers a patient) and the claim transactions of bills. Statuses are
-- StatusType's numbers: 1 active, 4 deleted.

-- org_id 0 holds the carriers shared by every organisation (-1 those shared with the organisations that
-- have an exclusion entry for them); carrierid is the carrier's number on its network (net_typ).
CREATE TABLE IF NOT EXISTS inscarriers (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    carrierid integer NOT NULL DEFAULT 0,
    insform_typ integer NOT NULL DEFAULT 0,
    net_typ integer NOT NULL DEFAULT 0,
    enc_typ integer NOT NULL DEFAULT 0,
    ver_typ integer NOT NULL DEFAULT 0,
    scpg_id integer NOT NULL DEFAULT 0,
    accepted_win integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    name text NOT NULL DEFAULT '',
    edi_options text NOT NULL DEFAULT '',
    notes text NOT NULL DEFAULT '',
    trans_prefix text NOT NULL DEFAULT '',
    phone text NOT NULL DEFAULT '',
    fax text NOT NULL DEFAULT '',
    email text NOT NULL DEFAULT '',
    other text NOT NULL DEFAULT '',
    contact text NOT NULL DEFAULT '',
    location text NOT NULL DEFAULT ''
);

-- A policy is held by its subscriber (subsclient_id); the patients it covers are linked to it in
-- cclientins. A subscriber holds a carrier's plan (policyno) once: saving it a second time is a
-- duplicate key. options, plandetails, planadj and totaldedpaid are the policy's packed values.
CREATE TABLE IF NOT EXISTS inspolicys (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    ref_id integer,
    payee_typ smallint NOT NULL DEFAULT 0,
    subscardno text NOT NULL DEFAULT '',
    policyno text NOT NULL DEFAULT '',
    policydiv text NOT NULL DEFAULT '',
    policydesc text NOT NULL DEFAULT '',
    subsid text NOT NULL DEFAULT '',
    subsclient_id integer NOT NULL DEFAULT -1,
    companyname text NOT NULL DEFAULT '',
    cardseq integer,
    bandno integer,
    familyno integer,
    planflag_typ integer,
    remarkscode integer,
    inscarrier_id integer NOT NULL DEFAULT -1,
    scpg_id integer NOT NULL DEFAULT 0,
    recall_interval integer NOT NULL DEFAULT 6,
    recall_interval_typ smallint NOT NULL DEFAULT 0,
    date_anniversary timestamp,
    date_asof timestamp,
    depage integer NOT NULL DEFAULT 0,
    stucovtil integer NOT NULL DEFAULT 0,
    submission_typ smallint NOT NULL DEFAULT 0,
    options text NOT NULL DEFAULT '',
    plandetails text NOT NULL DEFAULT '',
    planadj text NOT NULL DEFAULT '',
    totaldedpaid text NOT NULL DEFAULT '',
    notes text NOT NULL DEFAULT '',
    status integer NOT NULL DEFAULT 1,
    createdby_id integer NOT NULL DEFAULT -1,
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    UNIQUE (org_id, inscarrier_id, policyno, subsclient_id)
);

CREATE TABLE IF NOT EXISTS insuranceplanajustments (
    id serial PRIMARY KEY,
    policy_id integer NOT NULL,
    planajustasof timestamp,
    planajustm text NOT NULL DEFAULT '',
    totaldedpaid text NOT NULL DEFAULT '',
    status integer NOT NULL DEFAULT 1
);

-- What a policy covers of the service codes scode to ecode; the items without a policy (policy_id
-- null) are the ones a policy without items of its own is given.
CREATE TABLE IF NOT EXISTS inscodecovitems (
    id serial PRIMARY KEY,
    policy_id integer,
    scode integer NOT NULL DEFAULT 0,
    ecode integer NOT NULL DEFAULT 0,
    max integer NOT NULL DEFAULT 1,
    class smallint NOT NULL DEFAULT 0,
    des text NOT NULL DEFAULT '',
    typ smallint NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1
);

-- A patient's insurance: the policy that covers the patient, as which insurance (instype_typ: the
-- order of the coverages) and how the patient is related to its subscriber.
CREATE TABLE IF NOT EXISTS cclientins (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    client_id integer NOT NULL,
    policy_id integer NOT NULL DEFAULT -1,
    instype_typ integer NOT NULL DEFAULT 0,
    reltosubs_typ integer NOT NULL DEFAULT 0,
    byuser_id integer NOT NULL DEFAULT -1,
    depcode integer NOT NULL DEFAULT 0,
    notes text NOT NULL DEFAULT '',
    status integer NOT NULL DEFAULT 1,
    school text NOT NULL DEFAULT '',
    lang_typ integer NOT NULL DEFAULT 0,
    elig_typ integer NOT NULL DEFAULT 0,
    ttypmodified timestamp,
    typmodbyuser_id integer,
    tcreated timestamp NOT NULL DEFAULT localtimestamp
);

-- A claim transaction of a bill (sb_id) sent to the patient's primary and secondary carriers.
-- offseqno numbers the office's transactions; pricarrcount and seccarrcount number each carrier's
-- transactions from the office. transtat_typ 0 is a transaction not sent yet.
CREATE TABLE IF NOT EXISTS claimtrans (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    user_id integer NOT NULL DEFAULT -1,
    client_id integer NOT NULL DEFAULT -1,
    sb_id integer NOT NULL DEFAULT -1,
    offseqno integer NOT NULL DEFAULT 0,
    version_typ integer NOT NULL DEFAULT 0,
    code_typ integer NOT NULL DEFAULT 0,
    softwareid text NOT NULL DEFAULT '',
    pricarrcount integer NOT NULL DEFAULT 0,
    seccarrcount integer NOT NULL DEFAULT 0,
    pricarr_id integer NOT NULL DEFAULT -1,
    seccarr_id integer NOT NULL DEFAULT -1,
    tz_delta double precision NOT NULL DEFAULT 0,
    transtat_typ integer NOT NULL DEFAULT 0,
    tranrefno text NOT NULL DEFAULT '',
    frame text NOT NULL DEFAULT '',
    framerec text NOT NULL DEFAULT '',
    status integer NOT NULL DEFAULT 1,
    insurance_typ integer NOT NULL DEFAULT 0,
    extra_inf text NOT NULL DEFAULT '',
    tcreated timestamp NOT NULL DEFAULT localtimestamp
);

-- An id below 1 inserts the row and returns its new id; any other id updates that row.
CREATE OR REPLACE FUNCTION inscarrierssave(org_id integer, insform_typ integer, net_typ integer, enc_typ integer, ver_typ integer,
    scpg_id integer, status integer, name text, carrierid integer, edi_options text, notes text, trans_prefix text, phone text,
    fax text, email text, other text, contact text, location text, accepted_win integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO inscarriers (org_id, insform_typ, net_typ, enc_typ, ver_typ, scpg_id, status, name, carrierid, edi_options, notes,
            trans_prefix, phone, fax, email, other, contact, location, accepted_win)
        VALUES (org_id, insform_typ, net_typ, enc_typ, ver_typ, scpg_id, status, name, carrierid, edi_options, notes,
            trans_prefix, phone, fax, email, other, contact, location, accepted_win)
        RETURNING inscarriers.id INTO id;
    ELSE
        UPDATE inscarriers c SET org_id = org_id, insform_typ = insform_typ, net_typ = net_typ, enc_typ = enc_typ, ver_typ = ver_typ,
            scpg_id = scpg_id, status = status, name = name, carrierid = carrierid, edi_options = edi_options, notes = notes,
            trans_prefix = trans_prefix, phone = phone, fax = fax, email = email, other = other, contact = contact,
            location = location, accepted_win = accepted_win
        WHERE c.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION insuranceplanajustmentssave(planajustasof timestamp, policyid integer, planajustm text, totaldedpaid text,
    status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO insuranceplanajustments (planajustasof, policy_id, planajustm, totaldedpaid, status)
        VALUES (planajustasof, policyid, planajustm, totaldedpaid, status)
        RETURNING insuranceplanajustments.id INTO id;
    ELSE
        UPDATE insuranceplanajustments a SET planajustasof = planajustasof, policy_id = policyid, planajustm = planajustm,
            totaldedpaid = totaldedpaid, status = status
        WHERE a.id = id;
    END IF;
END $$;

-- A policy id below 1 leaves the item without a policy.
CREATE OR REPLACE FUNCTION inscodecovitemssave(scode integer, ecode integer, max integer, class integer, des text, typ integer,
    status integer, policy_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO inscodecovitems (scode, ecode, max, class, des, typ, status, policy_id)
        VALUES (scode, ecode, max, class, des, typ, status, nullif(greatest(policy_id, 0), 0))
        RETURNING inscodecovitems.id INTO id;
    ELSE
        UPDATE inscodecovitems i SET scode = scode, ecode = ecode, max = max, class = class, des = des, typ = typ, status = status,
            policy_id = nullif(greatest(policy_id, 0), 0)
        WHERE i.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION inspolicyssave(org_id integer, off_id integer, ref_id integer, payee_typ integer, subscardno text,
    policyno text, policydiv text, policydesc text, subsid text, subsclient_id integer, companyname text, cardseq integer,
    bandno integer, familyno integer, planflag_typ integer, remarkscode integer, inscarrier_id integer, scpg_id integer,
    recall_interval integer, recall_interval_typ integer, date_anniversary timestamp, date_asof timestamp, depage integer,
    stucovtil integer, submission_typ integer, options text, plandetails text, planadj text, totaldedpaid text, notes text,
    status integer, createdby_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO inspolicys (org_id, off_id, ref_id, payee_typ, subscardno, policyno, policydiv, policydesc, subsid, subsclient_id,
            companyname, cardseq, bandno, familyno, planflag_typ, remarkscode, inscarrier_id, scpg_id, recall_interval,
            recall_interval_typ, date_anniversary, date_asof, depage, stucovtil, submission_typ, options, plandetails, planadj,
            totaldedpaid, notes, status, createdby_id)
        VALUES (org_id, off_id, ref_id, payee_typ, subscardno, policyno, policydiv, policydesc, subsid, subsclient_id,
            companyname, cardseq, bandno, familyno, planflag_typ, remarkscode, inscarrier_id, scpg_id, recall_interval,
            recall_interval_typ, date_anniversary, date_asof, depage, stucovtil, submission_typ, options, plandetails, planadj,
            totaldedpaid, notes, status, createdby_id)
        RETURNING inspolicys.id INTO id;
    ELSE
        UPDATE inspolicys p SET org_id = org_id, off_id = off_id, ref_id = ref_id, payee_typ = payee_typ, subscardno = subscardno,
            policyno = policyno, policydiv = policydiv, policydesc = policydesc, subsid = subsid, subsclient_id = subsclient_id,
            companyname = companyname, cardseq = cardseq, bandno = bandno, familyno = familyno, planflag_typ = planflag_typ,
            remarkscode = remarkscode, inscarrier_id = inscarrier_id, scpg_id = scpg_id, recall_interval = recall_interval,
            recall_interval_typ = recall_interval_typ, date_anniversary = date_anniversary, date_asof = date_asof, depage = depage,
            stucovtil = stucovtil, submission_typ = submission_typ, options = options, plandetails = plandetails, planadj = planadj,
            totaldedpaid = totaldedpaid, notes = notes, status = status, createdby_id = createdby_id
        WHERE p.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION clientinssave(org_id integer, off_id integer, client_id integer, policy_id integer, instype_typ integer,
    reltosubs_typ integer, byuser_id integer, depcode integer, notes text, status integer, school text, lang_typ integer,
    elig_typ integer, ttypmodified timestamp, typmodbyuser_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientins (org_id, off_id, client_id, policy_id, instype_typ, reltosubs_typ, byuser_id, depcode, notes, status,
            school, lang_typ, elig_typ, ttypmodified, typmodbyuser_id)
        VALUES (org_id, off_id, client_id, policy_id, instype_typ, reltosubs_typ, byuser_id, depcode, notes, status,
            school, lang_typ, elig_typ, ttypmodified, typmodbyuser_id)
        RETURNING cclientins.id INTO id;
    ELSE
        UPDATE cclientins c SET org_id = org_id, off_id = off_id, client_id = client_id, policy_id = policy_id,
            instype_typ = instype_typ, reltosubs_typ = reltosubs_typ, byuser_id = byuser_id, depcode = depcode, notes = notes,
            status = status, school = school, lang_typ = lang_typ, elig_typ = elig_typ, ttypmodified = ttypmodified,
            typmodbyuser_id = typmodbyuser_id
        WHERE c.id = id;
    END IF;
END $$;

-- A new transaction without a sequence number takes the office's next; one without a count for its
-- primary or secondary carrier takes that carrier's next count from the office (under a lock, so that
-- two saved at once do not take the same). Any other id updates the transaction.
CREATE OR REPLACE FUNCTION claimtranssave_20181115(org_id integer, off_id integer, user_id integer, client_id integer, sb_id integer,
    version_typ integer, code_typ integer, softwareid text, pricarr_id integer, seccarr_id integer, tz_delta double precision,
    transtat_typ integer, tranrefno text, frame text, framerec text, status integer, insurance_typ integer, extra_inf text,
    INOUT offseqno integer, INOUT pricarrcount integer, INOUT seccarrcount integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        PERFORM pg_advisory_xact_lock(org_id, off_id);
        IF offseqno IS NULL OR offseqno < 1 THEN
            SELECT coalesce(max(t.offseqno), 0) + 1 INTO offseqno FROM claimtrans t WHERE t.org_id = org_id AND t.off_id = off_id;
        END IF;
        IF pricarr_id > 0 AND (pricarrcount IS NULL OR pricarrcount < 1) THEN
            pricarrcount := claimtranscarriercount(org_id, off_id, pricarr_id) + 1;
        END IF;
        IF seccarr_id > 0 AND (seccarrcount IS NULL OR seccarrcount < 1) THEN
            seccarrcount := claimtranscarriercount(org_id, off_id, seccarr_id) + 1;
        END IF;
        INSERT INTO claimtrans (org_id, off_id, user_id, client_id, sb_id, offseqno, version_typ, code_typ, softwareid, pricarrcount,
            seccarrcount, pricarr_id, seccarr_id, tz_delta, transtat_typ, tranrefno, frame, framerec, status, insurance_typ, extra_inf)
        VALUES (org_id, off_id, user_id, client_id, sb_id, offseqno, version_typ, code_typ, softwareid, coalesce(pricarrcount, 0),
            coalesce(seccarrcount, 0), pricarr_id, seccarr_id, tz_delta, transtat_typ, tranrefno, frame, framerec, status,
            insurance_typ, extra_inf)
        RETURNING claimtrans.id INTO id;
    ELSE
        UPDATE claimtrans t SET org_id = org_id, off_id = off_id, user_id = user_id, client_id = client_id, sb_id = sb_id,
            offseqno = offseqno, version_typ = version_typ, code_typ = code_typ, softwareid = softwareid, pricarrcount = pricarrcount,
            seccarrcount = seccarrcount, pricarr_id = pricarr_id, seccarr_id = seccarr_id, tz_delta = tz_delta,
            transtat_typ = transtat_typ, tranrefno = tranrefno, frame = frame, framerec = framerec, status = status,
            insurance_typ = insurance_typ, extra_inf = extra_inf
        WHERE t.id = id;
    END IF;
END $$;

-- The highest count of the carrier's transactions from the office, as primary or as secondary carrier.
CREATE OR REPLACE FUNCTION claimtranscarriercount(org_id integer, off_id integer, carrier_id integer)
RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT coalesce(max(CASE WHEN t.pricarr_id = $3 THEN t.pricarrcount ELSE t.seccarrcount END), 0) FROM claimtrans t
    WHERE t.org_id = $1 AND t.off_id = $2 AND $3 IN (t.pricarr_id, t.seccarr_id);
$$;
