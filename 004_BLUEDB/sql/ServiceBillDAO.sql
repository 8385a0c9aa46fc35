-- Bills (invoices) and their items, payments, starting balances and the patients' balance snapshots
-- (ServiceBillDAO). Money is numeric. Statuses are StatusType's numbers: 1 active, 4 deleted, 15 pending.
--
-- How the money adds up (the snapshot below and the check on a payment follow it):
-- - An item bills amnt, of which amnt_client falls to the patient and amnt_ins to the insurance;
--   discount tells what was taken off. Only active, non-estimate items of active bills count.
-- - A payment's amount is entered as a positive number; trax_typ 4 (reverse), 5 (refund) and 6 (NSF)
--   give money back, so they count against it (servicepaymentcredit). Only active payments count.
-- - A parent payment (isprntpay, a cheque, say) is the money received; its children (parent_id) split it
--   over bill items and are not counted again. A payment without a parent is money received.

CREATE TABLE IF NOT EXISTS servicebills (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    user_id integer NOT NULL DEFAULT -1,
    client_id integer NOT NULL DEFAULT -1,
    clientgrp_id integer,
    byuser_id integer NOT NULL DEFAULT -1,
    invoice_no integer NOT NULL DEFAULT 0,
    scpg_id integer NOT NULL DEFAULT -1,
    amount numeric NOT NULL DEFAULT 0,
    ins_balance numeric NOT NULL DEFAULT 0,
    pat_balance numeric NOT NULL DEFAULT 0,
    discount numeric NOT NULL DEFAULT 0,
    cur integer NOT NULL DEFAULT 0,
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    tinvoice timestamp NOT NULL DEFAULT localtimestamp,
    status integer NOT NULL DEFAULT 1,
    notes text NOT NULL DEFAULT '',
    options text NOT NULL DEFAULT '',
    iscarryforw boolean NOT NULL DEFAULT false,
    isestimate boolean NOT NULL DEFAULT false,
    treat_id integer,
    us_ext text NOT NULL DEFAULT ''
);

-- bill_id is null for an item taken off its bill.
CREATE TABLE IF NOT EXISTS servicebillitems (
    id serial PRIMARY KEY,
    bill_id integer,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    sc_id integer NOT NULL DEFAULT -1,
    user_id integer NOT NULL DEFAULT -1,
    client_id integer NOT NULL DEFAULT -1,
    clientgrp_id integer,
    byuser_id integer NOT NULL DEFAULT -1,
    resuser_id integer,
    amnt numeric NOT NULL DEFAULT 0,
    amnt_orig numeric NOT NULL DEFAULT 0,
    amnt_client numeric NOT NULL DEFAULT 0,
    amnt_ins numeric NOT NULL DEFAULT 0,
    discount numeric NOT NULL DEFAULT 0,
    tooth integer,
    surface text NOT NULL DEFAULT '',
    typecode text NOT NULL DEFAULT '',
    tservice timestamp NOT NULL DEFAULT localtimestamp,
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    islabserv boolean NOT NULL DEFAULT false,
    status integer NOT NULL DEFAULT 1,
    note text NOT NULL DEFAULT '',
    iscarryforw boolean NOT NULL DEFAULT false,
    isestimate boolean NOT NULL DEFAULT false,
    us_ext text NOT NULL DEFAULT ''
);

-- client_id is the patient the payment is for, byclient_id the one who paid; user_id the user it is for
-- and provuser_id the provider of the item; ref_id the payment a refund or reversal refers to;
-- orig_amount what was paid before any rollback.
CREATE TABLE IF NOT EXISTS servicepayments (
    id serial PRIMARY KEY,
    parent_id integer NOT NULL DEFAULT -1,
    bill_id integer NOT NULL DEFAULT -1,
    billitem_id integer NOT NULL DEFAULT -1,
    carrier_id integer NOT NULL DEFAULT -1,
    byclient_id integer NOT NULL DEFAULT -1,
    client_id integer NOT NULL DEFAULT -1,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    byuser_id integer NOT NULL DEFAULT -1,
    user_id integer NOT NULL DEFAULT -1,
    provuser_id integer NOT NULL DEFAULT -1,
    ref_id integer NOT NULL DEFAULT -1,
    clientgrp_id integer NOT NULL DEFAULT -1,
    clientins_id integer NOT NULL DEFAULT -1,
    amount numeric NOT NULL DEFAULT 0,
    orig_amount numeric NOT NULL DEFAULT 0,
    billed_amount numeric NOT NULL DEFAULT 0,
    pay_typ integer NOT NULL DEFAULT 0,
    trax_typ integer NOT NULL DEFAULT 0,
    instype_typ integer NOT NULL DEFAULT 0,
    isinspay boolean NOT NULL DEFAULT false,
    isprntpay boolean NOT NULL DEFAULT false,
    "timestamp" timestamp,
    timeofpay timestamp,
    timeoforigpay timestamp,
    timeofdeposit timestamp,
    note text NOT NULL DEFAULT '',
    insname text NOT NULL DEFAULT '',
    paydocno text NOT NULL DEFAULT '',
    depositto text NOT NULL DEFAULT '',
    status integer NOT NULL DEFAULT 1
);

-- What a patient owed when the practice began to bill here.
CREATE TABLE IF NOT EXISTS startingbalances (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    client_id integer NOT NULL DEFAULT -1,
    user_id integer NOT NULL DEFAULT -1,
    amount numeric NOT NULL DEFAULT 0,
    tcreated timestamp,
    tmodified timestamp,
    tapply timestamp,
    status integer NOT NULL DEFAULT 1,
    notes text NOT NULL DEFAULT ''
);

-- A patient's account in an office: billed (bill), received (credit) and owed (balance), for the
-- patient (pat_) and the insurance (ins_), in all, this year (_yd) and last year (_ly); unaccounted is
-- money received that is not on a bill. typ 0 is the normal snapshot (ClientSnapshotCalculate), 1 a
-- starting one; tservice the last service.
CREATE TABLE IF NOT EXISTS cclientsnapshots (
    id serial PRIMARY KEY,
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    client_id integer NOT NULL DEFAULT -1,
    clientgrp_id integer NOT NULL DEFAULT -1,
    typ integer NOT NULL DEFAULT 0,
    tservice timestamp,
    status integer NOT NULL DEFAULT 1,
    pat_bill numeric NOT NULL DEFAULT 0,
    ins_bill numeric NOT NULL DEFAULT 0,
    pat_credit numeric NOT NULL DEFAULT 0,
    ins_credit numeric NOT NULL DEFAULT 0,
    pat_balance numeric NOT NULL DEFAULT 0,
    ins_balance numeric NOT NULL DEFAULT 0,
    discount numeric NOT NULL DEFAULT 0,
    adjusted numeric NOT NULL DEFAULT 0,
    pat_bill_yd numeric NOT NULL DEFAULT 0,
    ins_bill_yd numeric NOT NULL DEFAULT 0,
    pat_credit_yd numeric NOT NULL DEFAULT 0,
    ins_credit_yd numeric NOT NULL DEFAULT 0,
    pat_bill_ly numeric NOT NULL DEFAULT 0,
    ins_bill_ly numeric NOT NULL DEFAULT 0,
    pat_credit_ly numeric NOT NULL DEFAULT 0,
    ins_credit_ly numeric NOT NULL DEFAULT 0,
    ins_unaccounted numeric NOT NULL DEFAULT 0,
    pat_unaccounted numeric NOT NULL DEFAULT 0
);

-- The rows the bill and item searches give back: the row with the provider's and the patient's names as
-- 'title|first|last' (the patient's decrypted with the pass-phrase the code passes) and an item's
-- invoice number. Only their shape is used.
CREATE OR REPLACE VIEW servicebillrows AS
SELECT b.*, ''::text AS user_name, ''::text AS client_name FROM servicebills b WHERE false;

CREATE OR REPLACE VIEW servicebillitemrows AS
SELECT i.*, 0 AS invoice_no, ''::text AS client_name FROM servicebillitems i WHERE false;

-- What a payment adds to the money received: its amount, or less its amount where it gives money back.
CREATE OR REPLACE FUNCTION servicepaymentcredit(trax_typ integer, amount numeric)
RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1 IN (4, 5, 6) THEN -$2 ELSE $2 END';

-- Whether a list of ids as the code sends it ('3,5,7') holds the id; '-1', '' or null hold every id.
CREATE OR REPLACE FUNCTION inidlist(list text, id integer)
RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
    SELECT coalesce($1, '') IN ('', '-1') OR $2 = ANY (string_to_array(replace($1, ' ', ''), ',')::integer[]);
$$;

-- An id below 1 inserts the bill and returns its id; a new bill without an invoice number takes the next
-- of its office (at least the office's first number, offices.invoice_no), under a lock so that two
-- bills saved at once do not take the same one. Any other id updates the bill and keeps its number
-- unless another is given.
CREATE OR REPLACE FUNCTION servicebillssave_210604(org_id integer, off_id integer, user_id integer, client_id integer, byuser_id integer,
    scpg_id integer, amount numeric, ins_balance numeric, pat_balance numeric, cur integer, tinvoice timestamp, status integer, notes text,
    discount numeric, clientgrp_id integer, options text, iscarryforw boolean, isestimate boolean, treat_id integer, us_ext text,
    INOUT invoice_no integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        IF invoice_no IS NULL OR invoice_no < 1 THEN
            PERFORM pg_advisory_xact_lock(org_id, off_id);
            SELECT greatest(coalesce(max(b.invoice_no), 0) + 1, coalesce((SELECT o.invoice_no FROM offices o WHERE o.id = off_id), 1))
            INTO invoice_no FROM servicebills b WHERE b.org_id = org_id AND b.off_id = off_id;
        END IF;
        INSERT INTO servicebills (org_id, off_id, user_id, client_id, byuser_id, invoice_no, scpg_id, amount, ins_balance, pat_balance,
            cur, tinvoice, status, notes, discount, clientgrp_id, options, iscarryforw, isestimate, treat_id, us_ext)
        VALUES (org_id, off_id, user_id, client_id, byuser_id, invoice_no, scpg_id, amount, ins_balance, pat_balance,
            cur, tinvoice, status, notes, discount, clientgrp_id, options, iscarryforw, isestimate, treat_id, us_ext)
        RETURNING servicebills.id INTO id;
    ELSE
        UPDATE servicebills b SET org_id = org_id, off_id = off_id, user_id = user_id, client_id = client_id, byuser_id = byuser_id,
            invoice_no = CASE WHEN invoice_no > 0 THEN invoice_no ELSE b.invoice_no END, scpg_id = scpg_id, amount = amount,
            ins_balance = ins_balance, pat_balance = pat_balance, cur = cur, tinvoice = tinvoice, status = status, notes = notes,
            discount = discount, clientgrp_id = clientgrp_id, options = options, iscarryforw = iscarryforw, isestimate = isestimate,
            treat_id = treat_id, us_ext = us_ext
        WHERE b.id = id
        RETURNING b.invoice_no INTO invoice_no;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION servicebillitemssave_210406(bill_id integer, org_id integer, off_id integer, sc_id integer, user_id integer,
    client_id integer, byuser_id integer, clientgrp_id integer, amnt numeric, amnt_orig numeric, amnt_client numeric, amnt_ins numeric,
    discount numeric, tooth integer, surface text, typecode text, tservice timestamp, islabserv boolean, status integer, note text,
    iscarryforw boolean, isestimate boolean, resuser_id integer, us_ext text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO servicebillitems (bill_id, org_id, off_id, sc_id, user_id, client_id, byuser_id, clientgrp_id, amnt, amnt_orig,
            amnt_client, amnt_ins, discount, tooth, surface, typecode, tservice, islabserv, status, note, iscarryforw, isestimate,
            resuser_id, us_ext)
        VALUES (bill_id, org_id, off_id, sc_id, user_id, client_id, byuser_id, clientgrp_id, amnt, amnt_orig,
            amnt_client, amnt_ins, discount, tooth, surface, typecode, tservice, islabserv, status, note, iscarryforw, isestimate,
            resuser_id, us_ext)
        RETURNING servicebillitems.id INTO id;
    ELSE
        UPDATE servicebillitems i SET bill_id = bill_id, org_id = org_id, off_id = off_id, sc_id = sc_id, user_id = user_id,
            client_id = client_id, byuser_id = byuser_id, clientgrp_id = clientgrp_id, amnt = amnt, amnt_orig = amnt_orig,
            amnt_client = amnt_client, amnt_ins = amnt_ins, discount = discount, tooth = tooth, surface = surface, typecode = typecode,
            tservice = tservice, islabserv = islabserv, status = status, note = note, iscarryforw = iscarryforw,
            isestimate = isestimate, resuser_id = resuser_id, us_ext = us_ext
        WHERE i.id = id;
    END IF;
END $$;

-- The organisation's bills by provider list, family (group_id), patient, office and status (-1: any),
-- invoiced from tfrom up to tto unless Isfull asks for all; iscarryforw and isestimate are -1 (any),
-- 0 or 1. IsInsPaid and IsPatPaid are taken and not applied: nothing in the code tells what they select.
CREATE OR REPLACE FUNCTION servicebillsget(user_id text, group_id integer, client_id integer, off_id integer, org_id integer,
    status integer, tfrom timestamp, tto timestamp, isinspaid boolean, ispatpaid boolean, isfull boolean, iscarryforw integer,
    isestimate integer, ramz text)
RETURNS SETOF servicebillrows LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT b.*, u.ttitle_id || '|' || u.firstname || '|' || u.lastname,
        c.ttitle_id || '|' || decryptbypassphrase(ramz, c.efn) || '|' || decryptbypassphrase(ramz, c.eln)
    FROM servicebills b LEFT JOIN users u ON u.id = b.user_id LEFT JOIN cclient c ON c.id = b.client_id
    WHERE b.org_id = org_id AND inidlist(user_id, b.user_id) AND (group_id = -1 OR b.clientgrp_id = group_id)
      AND (client_id = -1 OR b.client_id = client_id) AND (off_id = -1 OR b.off_id = off_id) AND (status = -1 OR b.status = status)
      AND (isfull OR (b.tinvoice >= tfrom AND b.tinvoice < tto))
      AND (iscarryforw = -1 OR b.iscarryforw = (iscarryforw = 1)) AND (isestimate = -1 OR b.isestimate = (isestimate = 1))
    ORDER BY b.tinvoice, b.id;
END $$;

-- The organisation's bill items, filtered as the bills are (by the time of service), and by hasins:
-- -1 any, 1 those with an insurance part, 0 those without; sb_id narrows them to one bill (-1: any).
CREATE OR REPLACE FUNCTION servicebillitemsget(user_id text, client_id integer, group_id integer, off_id integer, org_id integer,
    status integer, tfrom timestamp, tto timestamp, isfull boolean, iscarryforw integer, isestimate integer, hasins integer, ramz text,
    sb_id integer DEFAULT -1)
RETURNS SETOF servicebillitemrows LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT i.*, coalesce(b.invoice_no, 0),
        c.ttitle_id || '|' || decryptbypassphrase(ramz, c.efn) || '|' || decryptbypassphrase(ramz, c.eln)
    FROM servicebillitems i LEFT JOIN servicebills b ON b.id = i.bill_id LEFT JOIN cclient c ON c.id = i.client_id
    WHERE i.org_id = org_id AND inidlist(user_id, i.user_id) AND (group_id = -1 OR i.clientgrp_id = group_id)
      AND (client_id = -1 OR i.client_id = client_id) AND (off_id = -1 OR i.off_id = off_id) AND (status = -1 OR i.status = status)
      AND (sb_id = -1 OR i.bill_id = sb_id) AND (isfull OR (i.tservice >= tfrom AND i.tservice < tto))
      AND (iscarryforw = -1 OR i.iscarryforw = (iscarryforw = 1)) AND (isestimate = -1 OR i.isestimate = (isestimate = 1))
      AND (hasins = -1 OR (i.amnt_ins <> 0) = (hasins = 1))
    ORDER BY i.tservice, i.id;
END $$;

CREATE OR REPLACE FUNCTION servicebillitemsgetbybilliddate(user_id text, client_id integer, group_id integer, off_id integer,
    org_id integer, sb_id integer, status integer, tfrom timestamp, tto timestamp, isfull boolean, ramz text)
RETURNS SETOF servicebillitemrows LANGUAGE sql STABLE AS $$
    SELECT * FROM servicebillitemsget($1, $2, $3, $4, $5, $7, $8, $9, $10, -1, -1, -1, $11, $6);
$$;

-- An id below 1 inserts the payment and returns its id; any other id updates it. An active payment that
-- brings money in may not be more than is still owed on its bill item, or else on its bill (a bill's
-- amount, an item's amnt, less the money already received on it): the save then fails.
CREATE OR REPLACE FUNCTION servicepaymentssave(parent_id integer, bill_id integer, billitem_id integer, carrier_id integer,
    byclient_id integer, client_id integer, org_id integer, off_id integer, byuser_id integer, user_id integer, amount numeric,
    orig_amount numeric, billed_amount numeric, pay_typ integer, trax_typ integer, "timestamp" timestamp, timeofpay timestamp,
    timeoforigpay timestamp, timeofdeposit timestamp, note text, ref_id integer, clientgrp_id integer, isinspay boolean,
    isprntpay boolean, insname text, paydocno text, depositto text, status integer, instype_typ integer, provuser_id integer,
    clientins_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    owed numeric;
BEGIN
    IF status = 1 AND servicepaymentcredit(trax_typ, amount) > 0 THEN
        IF billitem_id > 0 THEN
            SELECT i.amnt - coalesce((SELECT sum(servicepaymentcredit(p.trax_typ, p.amount)) FROM servicepayments p
                WHERE p.billitem_id = i.id AND p.status = 1 AND NOT p.isprntpay AND p.id <> coalesce(id, -1)), 0)
            INTO owed FROM servicebillitems i WHERE i.id = billitem_id;
        ELSIF bill_id > 0 THEN
            SELECT b.amount - coalesce((SELECT sum(servicepaymentcredit(p.trax_typ, p.amount)) FROM servicepayments p
                WHERE p.bill_id = b.id AND p.status = 1 AND p.parent_id < 1 AND p.id <> coalesce(id, -1)), 0)
            INTO owed FROM servicebills b WHERE b.id = bill_id;
        END IF;
        IF amount > owed THEN
            RAISE EXCEPTION 'A payment of % is more than the % owed', amount, owed;
        END IF;
    END IF;
    IF id IS NULL OR id < 1 THEN
        INSERT INTO servicepayments (parent_id, bill_id, billitem_id, carrier_id, byclient_id, client_id, org_id, off_id, byuser_id,
            user_id, amount, orig_amount, billed_amount, pay_typ, trax_typ, "timestamp", timeofpay, timeoforigpay, timeofdeposit, note,
            ref_id, clientgrp_id, isinspay, isprntpay, insname, paydocno, depositto, status, instype_typ, provuser_id, clientins_id)
        VALUES (parent_id, bill_id, billitem_id, carrier_id, byclient_id, client_id, org_id, off_id, byuser_id,
            user_id, amount, orig_amount, billed_amount, pay_typ, trax_typ, servicepaymentssave.timestamp, timeofpay, timeoforigpay,
            timeofdeposit, note, ref_id, clientgrp_id, isinspay, isprntpay, insname, paydocno, depositto, status, instype_typ,
            provuser_id, clientins_id)
        RETURNING servicepayments.id INTO id;
    ELSE
        UPDATE servicepayments p SET parent_id = parent_id, bill_id = bill_id, billitem_id = billitem_id, carrier_id = carrier_id,
            byclient_id = byclient_id, client_id = client_id, org_id = org_id, off_id = off_id, byuser_id = byuser_id,
            user_id = user_id, amount = amount, orig_amount = orig_amount, billed_amount = billed_amount, pay_typ = pay_typ,
            trax_typ = trax_typ, "timestamp" = servicepaymentssave.timestamp, timeofpay = timeofpay, timeoforigpay = timeoforigpay,
            timeofdeposit = timeofdeposit, note = note, ref_id = ref_id, clientgrp_id = clientgrp_id, isinspay = isinspay,
            isprntpay = isprntpay, insname = insname, paydocno = paydocno, depositto = depositto, status = status,
            instype_typ = instype_typ, provuser_id = provuser_id, clientins_id = clientins_id
        WHERE p.id = id;
    END IF;
END $$;

-- Takes the amount back from the payment: what is left of it stays, and a payment with nothing left is
-- deleted (status 4), so it no longer counts. More than is left, or a payment of another organisation,
-- fails.
CREATE OR REPLACE FUNCTION servicepaymentrollback(payment_id integer, amount numeric, org_id integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE servicepayments p SET amount = p.amount - amount, status = CASE WHEN p.amount - amount > 0 THEN p.status ELSE 4 END
    WHERE p.id = payment_id AND p.org_id = org_id AND p.amount >= amount;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Payment % of organisation % has not % left to roll back', payment_id, org_id, amount;
    END IF;
END $$;

-- The organisation's payments by provider list (provuser_id), family, patient, office, status and
-- transaction type list (-1: any), paid from tfrom up to tto unless isfull is 1; isparent, isinspay,
-- isref (refers to another payment) and hasbilled (is on a bill) are -1 (any), 0 or 1. isspent is taken
-- and not applied: nothing in the code tells what it selects.
CREATE OR REPLACE FUNCTION servicepaymentget(user_id text, group_id integer, client_id integer, off_id integer, org_id integer,
    status integer, tfrom timestamp, tto timestamp, isparent integer, isspent integer, isinspay integer, isfull integer, ramz text,
    trax_typ text, isref integer, hasbilled integer)
RETURNS SETOF servicepayments LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT p.* FROM servicepayments p
    WHERE p.org_id = org_id AND inidlist(user_id, p.provuser_id) AND (group_id = -1 OR p.clientgrp_id = group_id)
      AND (client_id = -1 OR p.client_id = client_id) AND (off_id = -1 OR p.off_id = off_id) AND (status = -1 OR p.status = status)
      AND inidlist(trax_typ, p.trax_typ) AND (isfull = 1 OR (p.timeofpay >= tfrom AND p.timeofpay < tto))
      AND (isparent = -1 OR p.isprntpay = (isparent = 1)) AND (isinspay = -1 OR p.isinspay = (isinspay = 1))
      AND (isref = -1 OR (p.ref_id > 0) = (isref = 1)) AND (hasbilled = -1 OR (p.bill_id > 0) = (hasbilled = 1))
    ORDER BY p.timeofpay, p.id;
END $$;

CREATE OR REPLACE FUNCTION startingbalancessave(org_id integer, off_id integer, client_id integer, user_id integer, amount numeric,
    tcreated timestamp, tmodified timestamp, tapply timestamp, status integer, notes text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO startingbalances (org_id, off_id, client_id, user_id, amount, tcreated, tmodified, tapply, status, notes)
        VALUES (org_id, off_id, client_id, user_id, amount, tcreated, tmodified, tapply, status, notes)
        RETURNING startingbalances.id INTO id;
    ELSE
        UPDATE startingbalances s SET org_id = org_id, off_id = off_id, client_id = client_id, user_id = user_id, amount = amount,
            tcreated = tcreated, tmodified = tmodified, tapply = tapply, status = status, notes = notes
        WHERE s.id = id;
    END IF;
END $$;

-- The organisation's starting balances by office, user list and patient (-1: any).
CREATE OR REPLACE FUNCTION startingbalanceget(org_id integer, off_id integer, user_id text, client_id integer)
RETURNS SETOF startingbalances LANGUAGE sql STABLE AS $$
    SELECT * FROM startingbalances s
    WHERE s.org_id = $1 AND ($2 = -1 OR s.off_id = $2) AND inidlist($3, s.user_id) AND ($4 = -1 OR s.client_id = $4)
    ORDER BY s.tapply, s.id;
$$;

CREATE OR REPLACE FUNCTION clientsnapshotssavesimple_20190325(org_id integer, off_id integer, client_id integer, clientgrp_id integer,
    pat_bill numeric, ins_bill numeric, pat_credit numeric, ins_credit numeric, pat_balance numeric, ins_balance numeric, discount numeric,
    adjusted numeric, pat_bill_yd numeric, ins_bill_yd numeric, pat_credit_yd numeric, ins_credit_yd numeric, pat_bill_ly numeric,
    ins_bill_ly numeric, pat_credit_ly numeric, ins_credit_ly numeric, ins_unaccounted numeric, pat_unaccounted numeric, typ integer,
    tservice timestamp, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO cclientsnapshots (org_id, off_id, client_id, clientgrp_id, pat_bill, ins_bill, pat_credit, ins_credit, pat_balance,
            ins_balance, discount, adjusted, pat_bill_yd, ins_bill_yd, pat_credit_yd, ins_credit_yd, pat_bill_ly, ins_bill_ly,
            pat_credit_ly, ins_credit_ly, ins_unaccounted, pat_unaccounted, typ, tservice)
        VALUES (org_id, off_id, client_id, clientgrp_id, pat_bill, ins_bill, pat_credit, ins_credit, pat_balance,
            ins_balance, discount, adjusted, pat_bill_yd, ins_bill_yd, pat_credit_yd, ins_credit_yd, pat_bill_ly, ins_bill_ly,
            pat_credit_ly, ins_credit_ly, ins_unaccounted, pat_unaccounted, typ, tservice)
        RETURNING cclientsnapshots.id INTO id;
    ELSE
        UPDATE cclientsnapshots s SET org_id = org_id, off_id = off_id, client_id = client_id, clientgrp_id = clientgrp_id,
            pat_bill = pat_bill, ins_bill = ins_bill, pat_credit = pat_credit, ins_credit = ins_credit, pat_balance = pat_balance,
            ins_balance = ins_balance, discount = discount, adjusted = adjusted, pat_bill_yd = pat_bill_yd, ins_bill_yd = ins_bill_yd,
            pat_credit_yd = pat_credit_yd, ins_credit_yd = ins_credit_yd, pat_bill_ly = pat_bill_ly, ins_bill_ly = ins_bill_ly,
            pat_credit_ly = pat_credit_ly, ins_credit_ly = ins_credit_ly, ins_unaccounted = ins_unaccounted,
            pat_unaccounted = pat_unaccounted, typ = typ, tservice = tservice
        WHERE s.id = id;
    END IF;
END $$;

-- Works the patient's normal snapshot (typ 0) in the office out again from the bills, payments and
-- starting balances, as the head of this file says; the patient's balance takes in the active starting
-- balances.
CREATE OR REPLACE FUNCTION clientsnapshotcalculate(client_id integer, clientgrp_id integer, off_id integer, org_id integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    s cclientsnapshots;
    yd timestamp := date_trunc('year', localtimestamp);
    ly timestamp := date_trunc('year', localtimestamp) - interval '1 year';
BEGIN
    SELECT coalesce(sum(i.amnt_client), 0), coalesce(sum(i.amnt_ins), 0), coalesce(sum(i.discount), 0),
        coalesce(sum(i.amnt_client) FILTER (WHERE i.tservice >= yd), 0), coalesce(sum(i.amnt_ins) FILTER (WHERE i.tservice >= yd), 0),
        coalesce(sum(i.amnt_client) FILTER (WHERE i.tservice >= ly AND i.tservice < yd), 0),
        coalesce(sum(i.amnt_ins) FILTER (WHERE i.tservice >= ly AND i.tservice < yd), 0), max(i.tservice)
    INTO s.pat_bill, s.ins_bill, s.discount, s.pat_bill_yd, s.ins_bill_yd, s.pat_bill_ly, s.ins_bill_ly, s.tservice
    FROM servicebillitems i JOIN servicebills b ON b.id = i.bill_id
    WHERE i.client_id = client_id AND i.off_id = off_id AND i.org_id = org_id AND i.status = 1 AND b.status = 1
      AND NOT i.isestimate AND NOT b.isestimate;

    WITH p AS (
        SELECT q.isinspay, servicepaymentcredit(q.trax_typ, q.amount) AS credit, q.parent_id < 1 AS received,
            NOT q.isprntpay AND (q.bill_id > 0 OR q.billitem_id > 0) AS onbill, q.timeofpay
        FROM servicepayments q
        WHERE q.client_id = client_id AND q.off_id = off_id AND q.org_id = org_id AND q.status = 1)
    SELECT coalesce(sum(credit) FILTER (WHERE received AND NOT isinspay), 0), coalesce(sum(credit) FILTER (WHERE received AND isinspay), 0),
        coalesce(sum(credit) FILTER (WHERE received AND NOT isinspay AND timeofpay >= yd), 0),
        coalesce(sum(credit) FILTER (WHERE received AND isinspay AND timeofpay >= yd), 0),
        coalesce(sum(credit) FILTER (WHERE received AND NOT isinspay AND timeofpay >= ly AND timeofpay < yd), 0),
        coalesce(sum(credit) FILTER (WHERE received AND isinspay AND timeofpay >= ly AND timeofpay < yd), 0),
        coalesce(sum(credit) FILTER (WHERE onbill AND NOT isinspay), 0), coalesce(sum(credit) FILTER (WHERE onbill AND isinspay), 0)
    INTO s.pat_credit, s.ins_credit, s.pat_credit_yd, s.ins_credit_yd, s.pat_credit_ly, s.ins_credit_ly, s.pat_unaccounted, s.ins_unaccounted
    FROM p;

    s.pat_unaccounted := s.pat_credit - s.pat_unaccounted;
    s.ins_unaccounted := s.ins_credit - s.ins_unaccounted;
    s.ins_balance := s.ins_bill - s.ins_credit;
    s.pat_balance := s.pat_bill - s.pat_credit + coalesce((SELECT sum(sb.amount) FROM startingbalances sb
        WHERE sb.client_id = client_id AND sb.off_id = off_id AND sb.org_id = org_id AND sb.status = 1), 0);

    UPDATE cclientsnapshots c SET clientgrp_id = clientgrp_id, tservice = s.tservice, pat_bill = s.pat_bill, ins_bill = s.ins_bill,
        pat_credit = s.pat_credit, ins_credit = s.ins_credit, pat_balance = s.pat_balance, ins_balance = s.ins_balance,
        discount = s.discount, pat_bill_yd = s.pat_bill_yd, ins_bill_yd = s.ins_bill_yd, pat_credit_yd = s.pat_credit_yd,
        ins_credit_yd = s.ins_credit_yd, pat_bill_ly = s.pat_bill_ly, ins_bill_ly = s.ins_bill_ly, pat_credit_ly = s.pat_credit_ly,
        ins_credit_ly = s.ins_credit_ly, ins_unaccounted = s.ins_unaccounted, pat_unaccounted = s.pat_unaccounted
    WHERE c.client_id = client_id AND c.off_id = off_id AND c.org_id = org_id AND c.typ = 0;
    IF NOT FOUND THEN
        INSERT INTO cclientsnapshots (org_id, off_id, client_id, clientgrp_id, typ, tservice, pat_bill, ins_bill, pat_credit, ins_credit,
            pat_balance, ins_balance, discount, pat_bill_yd, ins_bill_yd, pat_credit_yd, ins_credit_yd, pat_bill_ly, ins_bill_ly,
            pat_credit_ly, ins_credit_ly, ins_unaccounted, pat_unaccounted)
        VALUES (org_id, off_id, client_id, clientgrp_id, 0, s.tservice, s.pat_bill, s.ins_bill, s.pat_credit, s.ins_credit,
            s.pat_balance, s.ins_balance, s.discount, s.pat_bill_yd, s.ins_bill_yd, s.pat_credit_yd, s.ins_credit_yd, s.pat_bill_ly,
            s.ins_bill_ly, s.pat_credit_ly, s.ins_credit_ly, s.ins_unaccounted, s.pat_unaccounted);
    END IF;
END $$;

-- The patient's snapshots in the office, the normal one first, then the newest.
CREATE OR REPLACE FUNCTION clientsnapshotsget(client_id integer, off_id integer, org_id integer)
RETURNS SETOF cclientsnapshots LANGUAGE sql STABLE AS $$
    SELECT * FROM cclientsnapshots s WHERE s.client_id = $1 AND s.off_id = $2 AND s.org_id = $3 ORDER BY s.typ <> 0, s.id DESC;
$$;

CREATE OR REPLACE FUNCTION clientsnapshotsgetbytype(client_id integer, off_id integer, org_id integer, typ integer)
RETURNS SETOF cclientsnapshots LANGUAGE sql STABLE AS $$
    SELECT * FROM cclientsnapshots s WHERE s.client_id = $1 AND s.off_id = $2 AND s.org_id = $3 AND s.typ = $4 ORDER BY s.id DESC;
$$;

-- The snapshots of a family's patients in the office.
CREATE OR REPLACE FUNCTION clientsnapshotsgetbygroupid(clientgrp_id integer, off_id integer, org_id integer)
RETURNS SETOF cclientsnapshots LANGUAGE sql STABLE AS $$
    SELECT * FROM cclientsnapshots s WHERE s.clientgrp_id = $1 AND s.off_id = $2 AND s.org_id = $3 ORDER BY s.client_id, s.typ, s.id;
$$;
