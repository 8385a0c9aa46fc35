-- The practice reports (ReportDAO), each worked out from the rows that billing (ServiceBillDAO.sql,
-- whose head tells how the money adds up), scheduling and chairside saved; no table of their own. A
-- report takes the organisation, its offices (a list such as '3,5' or one id), the providers (a list of
-- user ids) and the time from tfrom up to tto; -1 is every office or every provider. Names come as
-- 'title|first|last', the patients' decrypted with the pass-phrase the code passes (ramz). Each report
-- gives the columns it has, and the result classes read those there are.

CREATE OR REPLACE FUNCTION reportusername(user_id integer)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT u.ttitle_id || '|' || u.firstname || '|' || u.lastname FROM users u WHERE u.id = $1;
$$;

CREATE OR REPLACE FUNCTION reportclientname(client_id integer, ramz text)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT c.ttitle_id || '|' || decryptbypassphrase($2, c.efn) || '|' || decryptbypassphrase($2, c.eln) FROM cclient c WHERE c.id = $1;
$$;

-- The items billed (active, not estimates, on active bills that are not estimates) in the offices by
-- the providers (user_id), served from tfrom up to tto, with their invoice number and service code; lab
-- is what an item of a lab service bills.
CREATE OR REPLACE FUNCTION reportitems(org_id integer, off_ids text, user_ids text, tfrom timestamp, tto timestamp)
RETURNS TABLE (id integer, bill_id integer, off_id integer, client_id integer, user_id integer, tservice timestamp, amnt numeric,
    amnt_client numeric, amnt_ins numeric, discount numeric, lab numeric, tooth integer, surface text, note text, invoice_no integer,
    code text, servicename text, grp_id integer, subgrp_id integer)
LANGUAGE sql STABLE AS $$
    SELECT i.id, i.bill_id, i.off_id, i.client_id, i.user_id, i.tservice, i.amnt, i.amnt_client, i.amnt_ins, i.discount,
        CASE WHEN i.islabserv THEN i.amnt ELSE 0 END, i.tooth, i.surface, i.note, b.invoice_no, s.code, s.name, s.grp_id, s.subgrp_id
    FROM servicebillitems i JOIN servicebills b ON b.id = i.bill_id LEFT JOIN servicecodes s ON s.id = i.sc_id
    WHERE i.org_id = $1 AND inidlist($2, i.off_id) AND inidlist($3, i.user_id) AND i.tservice >= $4 AND i.tservice < $5
      AND i.status = 1 AND b.status = 1 AND NOT i.isestimate AND NOT b.isestimate;
$$;

-- The active payments in the offices for the providers (provuser_id), paid from tfrom up to tto: credit
-- is what each adds to the money received (less, where it gives money back); received tells money
-- received (a payment without a parent) from a share of a parent payment.
CREATE OR REPLACE FUNCTION reportpayments(org_id integer, off_ids text, user_ids text, tfrom timestamp, tto timestamp)
RETURNS TABLE (id integer, bill_id integer, billitem_id integer, off_id integer, client_id integer, user_id integer,
    timeofpay timestamp, amount numeric, credit numeric, received boolean, pay_typ integer, trax_typ integer, isinspay boolean,
    isprntpay boolean, carrier_id integer, insname text, paydocno text, note text)
LANGUAGE sql STABLE AS $$
    SELECT p.id, p.bill_id, p.billitem_id, p.off_id, p.client_id, p.provuser_id, p.timeofpay, p.amount,
        servicepaymentcredit(p.trax_typ, p.amount), p.parent_id < 1, p.pay_typ, p.trax_typ, p.isinspay, p.isprntpay, p.carrier_id,
        p.insname, p.paydocno, p.note
    FROM servicepayments p
    WHERE p.org_id = $1 AND inidlist($2, p.off_id) AND inidlist($3, p.provuser_id) AND p.timeofpay >= $4 AND p.timeofpay < $5
      AND p.status = 1;
$$;

-- The money received split as the reconciliations show it: refunds (trax_typ 4 reverse, 5 refund) and
-- NSF (6) as the amounts given back, adjustments (pay_typ 11) and credits (12) apart from the other
-- payments; payment + adjustment + credit - refund - NSF is the money received.
CREATE OR REPLACE FUNCTION reportreceived(org_id integer, off_ids text, user_ids text, tfrom timestamp, tto timestamp)
RETURNS TABLE (user_id integer, pay_typ integer, payment numeric, refund numeric, adjustment numeric, nsf numeric, credit numeric)
LANGUAGE sql STABLE AS $$
    SELECT p.user_id, p.pay_typ,
        CASE WHEN p.trax_typ NOT IN (4, 5, 6) AND p.pay_typ NOT IN (11, 12) THEN p.amount ELSE 0 END,
        CASE WHEN p.trax_typ IN (4, 5) THEN p.amount ELSE 0 END,
        CASE WHEN p.trax_typ NOT IN (4, 5, 6) AND p.pay_typ = 11 THEN p.amount ELSE 0 END,
        CASE WHEN p.trax_typ = 6 THEN p.amount ELSE 0 END,
        CASE WHEN p.trax_typ NOT IN (4, 5, 6) AND p.pay_typ = 12 THEN p.amount ELSE 0 END
    FROM reportpayments($1, $2, $3, $4, $5) p WHERE p.received;
$$;

-- Production by service code group (grp_id) and subgroup.
CREATE OR REPLACE FUNCTION reportservicecodegroup(org_id integer, off_id text, user_id text, tfrom timestamp, tto timestamp, ramz text)
RETURNS TABLE (grp_id integer, subgrp_id integer, amount numeric, clientamount numeric, insamount numeric, lab numeric, count integer)
LANGUAGE sql STABLE AS $$
    SELECT i.grp_id, i.subgrp_id, sum(i.amnt), sum(i.amnt_client), sum(i.amnt_ins), sum(i.lab), count(*)::integer
    FROM reportitems($1, $2, $3, $4, $5) i GROUP BY i.grp_id, i.subgrp_id ORDER BY i.grp_id, i.subgrp_id;
$$;

-- Production by service code.
CREATE OR REPLACE FUNCTION reportservicecodes(org_id integer, off_id text, user_id text, tfrom timestamp, tto timestamp, ramz text)
RETURNS TABLE (servicecode text, servicename text, grp_id integer, subgrp_id integer, amount numeric, clientamount numeric,
    insamount numeric, lab numeric, count integer)
LANGUAGE sql STABLE AS $$
    SELECT i.code, i.servicename, i.grp_id, i.subgrp_id, sum(i.amnt), sum(i.amnt_client), sum(i.amnt_ins), sum(i.lab), count(*)::integer
    FROM reportitems($1, $2, $3, $4, $5) i GROUP BY i.code, i.servicename, i.grp_id, i.subgrp_id ORDER BY i.code;
$$;

-- What each provider billed (amount, of it clientAmount and insAmount, lab) and the money received for
-- the provider (payment) in each office day by day.
CREATE OR REPLACE FUNCTION reportfeeandpayment(org_id integer, off_id text, user_id text, tfrom timestamp, tto timestamp, ramz text)
RETURNS TABLE ("date" timestamp, off_id integer, user_id integer, user_name text, usertype integer, amount numeric,
    clientamount numeric, insamount numeric, lab numeric, payment numeric)
LANGUAGE sql STABLE AS $$
    WITH fee AS (
        SELECT date_trunc('day', i.tservice) AS day, i.off_id, i.user_id, sum(i.amnt) AS amount, sum(i.amnt_client) AS clientamount,
            sum(i.amnt_ins) AS insamount, sum(i.lab) AS lab
        FROM reportitems($1, $2, $3, $4, $5) i GROUP BY 1, 2, 3),
    paid AS (
        SELECT date_trunc('day', p.timeofpay) AS day, p.off_id, p.user_id, sum(p.credit) AS payment
        FROM reportpayments($1, $2, $3, $4, $5) p WHERE p.received GROUP BY 1, 2, 3)
    SELECT day, off_id, user_id, reportusername(user_id), (SELECT u.usertype FROM users u WHERE u.id = user_id),
        coalesce(f.amount, 0), coalesce(f.clientamount, 0), coalesce(f.insamount, 0), coalesce(f.lab, 0), coalesce(p.payment, 0)
    FROM fee f FULL JOIN paid p USING (day, off_id, user_id)
    ORDER BY day, off_id, user_id;
$$;

-- The appointments in the offices (of the organisation) with the providers (user_id), starting from
-- tfrom up to tto, counted with their minutes by office, calendar, provider and status.
CREATE OR REPLACE FUNCTION reportappointment(org_id integer, off_id text, user_id text, tfrom timestamp, tto timestamp, ramz text)
RETURNS TABLE (off_id integer, cal_id integer, cal_typ integer, user_id integer, user_name text, gender integer, specialty integer,
    status integer, count integer, duration integer)
LANGUAGE sql STABLE AS $$
    SELECT a.office_id, a.cal_id, c.typ::integer, a.user_id, reportusername(a.user_id), u.gender::integer, u.specialty::integer,
        a.status::integer, count(*)::integer, (sum(extract(epoch FROM a.appto - a.appfrom)) / 60)::integer
    FROM appointments a JOIN offices o ON o.id = a.office_id LEFT JOIN calendars c ON c.id = a.cal_id LEFT JOIN users u ON u.id = a.user_id
    WHERE o.org_id = $1 AND inidlist($2, a.office_id) AND inidlist($3, coalesce(a.user_id, -1)) AND a.appfrom >= $4 AND a.appfrom < $5
    GROUP BY a.office_id, a.cal_id, c.typ, a.user_id, u.gender, u.specialty, a.status
    ORDER BY a.office_id, a.cal_id, a.user_id, a.status;
$$;

-- What each patient was billed and paid in the time, and so owes, with the carrier of the patient's
-- first active insurance; isIns lists the patients whose insurance still owes, otherwise those who owe
-- themselves.
CREATE OR REPLACE FUNCTION reportreceivable(org_id integer, off_id integer, user_id text, tfrom timestamp, tto timestamp, ramz text,
    isins boolean)
RETURNS TABLE (off_id integer, client_id integer, client_name text, "date" timestamp, amount numeric, clientamount numeric,
    insamount numeric, payment numeric, clientpayment numeric, inspayment numeric, carrier_id integer, insname text)
LANGUAGE sql STABLE AS $$
    WITH fee AS (
        SELECT i.off_id, i.client_id, max(i.tservice) AS tservice, sum(i.amnt) AS amount, sum(i.amnt_client) AS clientamount,
            sum(i.amnt_ins) AS insamount
        FROM reportitems($1, $2::text, $3, $4, $5) i GROUP BY 1, 2),
    paid AS (
        SELECT p.off_id, p.client_id, sum(p.credit) AS payment, coalesce(sum(p.credit) FILTER (WHERE NOT p.isinspay), 0) AS clientpayment,
            coalesce(sum(p.credit) FILTER (WHERE p.isinspay), 0) AS inspayment
        FROM reportpayments($1, $2::text, $3, $4, $5) p WHERE p.received GROUP BY 1, 2),
    owed AS (
        SELECT off_id, client_id, f.tservice, coalesce(f.amount, 0) AS amount, coalesce(f.clientamount, 0) AS clientamount,
            coalesce(f.insamount, 0) AS insamount, coalesce(p.payment, 0) AS payment, coalesce(p.clientpayment, 0) AS clientpayment,
            coalesce(p.inspayment, 0) AS inspayment
        FROM fee f FULL JOIN paid p USING (off_id, client_id))
    SELECT o.off_id, o.client_id, reportclientname(o.client_id, $6), o.tservice, o.amount, o.clientamount, o.insamount, o.payment,
        o.clientpayment, o.inspayment, ins.id, ins.name
    FROM owed o
    LEFT JOIN LATERAL (SELECT k.id, k.name FROM cclientins ci JOIN inspolicys ip ON ip.id = ci.policy_id
        JOIN inscarriers k ON k.id = ip.inscarrier_id
        WHERE ci.client_id = o.client_id AND ci.org_id = $1 AND ci.status = 1 ORDER BY ci.instype_typ, ci.id LIMIT 1) ins ON true
    WHERE CASE WHEN $7 THEN o.insamount <> o.inspayment ELSE o.clientamount <> o.clientpayment END
    ORDER BY o.off_id, o.client_id;
$$;

-- The money received in the time.
CREATE OR REPLACE FUNCTION reportgetcollected(off_id text, org_id integer, user_id integer, tfrom timestamp, tto timestamp, ramz text)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT coalesce(sum(p.credit), 0) FROM reportpayments($2, $1, $3::text, $4, $5) p WHERE p.received;
$$;

-- A line of the billing reports: an item billed or a payment received.
DROP TYPE IF EXISTS reportbillingline CASCADE;
CREATE TYPE reportbillingline AS (off_id integer, client_id integer, client_name text, "date" timestamp, pay_date timestamp,
    user_id integer, user_name text, usertype integer, item_id integer, bill_id integer, invoice_no integer, code text,
    servicename text, tooth integer, surface text, note text, amount numeric, lab numeric, discount numeric, pay_typ integer,
    trax_typ integer, paydocno text, insname text, clientpayment numeric, inspayment numeric);

-- Each item billed as a line of its bill, by time of service.
CREATE OR REPLACE FUNCTION reportbillingservicecodes(org_id integer, off_id integer, user_id text, tfrom timestamp, tto timestamp,
    ramz text)
RETURNS SETOF reportbillingline LANGUAGE sql STABLE AS $$
    SELECT i.off_id, i.client_id, reportclientname(i.client_id, $6), i.tservice, NULL::timestamp, i.user_id, reportusername(i.user_id),
        (SELECT u.usertype FROM users u WHERE u.id = i.user_id), i.id, i.bill_id, i.invoice_no, i.code, i.servicename, i.tooth,
        i.surface, i.note, i.amnt, i.lab, i.discount, NULL::integer, NULL::integer, NULL::text, NULL::text, 0::numeric, 0::numeric
    FROM reportitems($1, $2::text, $3, $4, $5) i ORDER BY i.tservice, i.id;
$$;

-- The lines of the items whose service code lies from cfrom to cto (either left out: no bound).
CREATE OR REPLACE FUNCTION reportbillingservicecodesrange(org_id integer, off_id integer, user_id text, tfrom timestamp, tto timestamp,
    ramz text, cfrom text, cto text)
RETURNS SETOF reportbillingline LANGUAGE sql STABLE AS $$
    SELECT * FROM reportbillingservicecodes($1, $2, $3, $4, $5, $6) l
    WHERE ($7 IS NULL OR l.code >= $7) AND ($8 IS NULL OR l.code <= $8);
$$;

-- The lines of the items billed, then one line for each payment received (clientPayment or insPayment),
-- by date.
CREATE OR REPLACE FUNCTION reportbillingfeeandpayment(org_id integer, off_id integer, user_id text, tfrom timestamp, tto timestamp,
    ramz text)
RETURNS SETOF reportbillingline LANGUAGE sql STABLE AS $$
    SELECT * FROM (
        SELECT * FROM reportbillingservicecodes($1, $2, $3, $4, $5, $6)
        UNION ALL
        SELECT p.off_id, p.client_id, reportclientname(p.client_id, $6), p.timeofpay, p.timeofpay, p.user_id, reportusername(p.user_id),
            (SELECT u.usertype FROM users u WHERE u.id = p.user_id), p.billitem_id, p.bill_id, b.invoice_no, NULL, NULL, NULL, NULL,
            p.note, 0, 0, 0, p.pay_typ, p.trax_typ, p.paydocno, p.insname, CASE WHEN p.isinspay THEN 0 ELSE p.credit END,
            CASE WHEN p.isinspay THEN p.credit ELSE 0 END
        FROM reportpayments($1, $2::text, $3, $4, $5) p LEFT JOIN servicebills b ON b.id = p.bill_id WHERE p.received) l
    ORDER BY l."date", l.pay_date NULLS FIRST, l.item_id;
$$;

-- The money received by way of payment (pay_typ), split as reportreceived splits it.
CREATE OR REPLACE FUNCTION reportreconciliation(org_id integer, off_id integer, user_id text, tfrom timestamp, tto timestamp, ramz text)
RETURNS TABLE (pay_typ integer, payment numeric, refund numeric, adjustment numeric, nsf numeric, credit numeric)
LANGUAGE sql STABLE AS $$
    SELECT r.pay_typ, sum(r.payment), sum(r.refund), sum(r.adjustment), sum(r.nsf), sum(r.credit)
    FROM reportreceived($1, $2::text, $3, $4, $5) r GROUP BY r.pay_typ ORDER BY r.pay_typ;
$$;

-- What each provider billed (amount) and the money received for the provider, split as reportreceived
-- splits it.
CREATE OR REPLACE FUNCTION reportusersreconciliation(org_id integer, off_id integer, user_id text, tfrom timestamp, tto timestamp,
    ramz text)
RETURNS TABLE (user_id integer, user_name text, usertype integer, amount numeric, payment numeric, refund numeric, adjustment numeric,
    nsf numeric, credit numeric)
LANGUAGE sql STABLE AS $$
    WITH fee AS (SELECT i.user_id, sum(i.amnt) AS amount FROM reportitems($1, $2::text, $3, $4, $5) i GROUP BY 1),
    paid AS (
        SELECT r.user_id, sum(r.payment) AS payment, sum(r.refund) AS refund, sum(r.adjustment) AS adjustment, sum(r.nsf) AS nsf,
            sum(r.credit) AS credit
        FROM reportreceived($1, $2::text, $3, $4, $5) r GROUP BY 1)
    SELECT user_id, reportusername(user_id), (SELECT u.usertype FROM users u WHERE u.id = user_id), coalesce(f.amount, 0),
        coalesce(p.payment, 0), coalesce(p.refund, 0), coalesce(p.adjustment, 0), coalesce(p.nsf, 0), coalesce(p.credit, 0)
    FROM fee f FULL JOIN paid p USING (user_id) ORDER BY user_id;
$$;

-- Money received that is not on a bill and not yet shared out over bill items by child payments:
-- amount is what is left of it, payment what was received.
CREATE OR REPLACE FUNCTION reportunallocatedpayment(org_id integer, off_id integer, user_id text, tfrom timestamp, tto timestamp,
    ramz text)
RETURNS TABLE (off_id integer, client_id integer, client_name text, pay_date timestamp, user_id integer, user_name text,
    pay_typ integer, trax_typ integer, paydocno text, insname text, note text, payment numeric, amount numeric)
LANGUAGE sql STABLE AS $$
    SELECT * FROM (
        SELECT p.off_id, p.client_id, reportclientname(p.client_id, $6), p.timeofpay, p.user_id, reportusername(p.user_id), p.pay_typ,
            p.trax_typ, p.paydocno, p.insname, p.note, p.credit,
            p.credit - coalesce((SELECT sum(servicepaymentcredit(c.trax_typ, c.amount)) FROM servicepayments c
                WHERE c.parent_id = p.id AND c.status = 1), 0) AS amount
        FROM reportpayments($1, $2::text, $3, $4, $5) p WHERE p.received AND p.bill_id < 1 AND p.billitem_id < 1) l
    WHERE l.amount <> 0 ORDER BY l.timeofpay;
$$;

-- The payments put on bills (not the parent payments shared out by them), with the invoice number.
CREATE OR REPLACE FUNCTION reportallocateddeposit(org_id integer, off_id integer, user_id text, tfrom timestamp, tto timestamp,
    ramz text)
RETURNS TABLE (off_id integer, client_id integer, client_name text, pay_date timestamp, user_id integer, user_name text,
    bill_id integer, item_id integer, invoice_no integer, pay_typ integer, trax_typ integer, paydocno text, insname text,
    amount numeric)
LANGUAGE sql STABLE AS $$
    SELECT p.off_id, p.client_id, reportclientname(p.client_id, $6), p.timeofpay, p.user_id, reportusername(p.user_id), p.bill_id,
        p.billitem_id, b.invoice_no, p.pay_typ, p.trax_typ, p.paydocno, p.insname, p.credit
    FROM reportpayments($1, $2::text, $3, $4, $5) p LEFT JOIN servicebills b ON b.id = p.bill_id
    WHERE NOT p.isprntpay AND (p.bill_id > 0 OR p.billitem_id > 0)
    ORDER BY p.timeofpay, p.id;
$$;

-- Production of the sub-subgroups (the codes' subgrp_id) of the codes in group main_sub_id, each with
-- its name.
CREATE OR REPLACE FUNCTION reportservicesubsubcodegroup(org_id integer, off_id text, user_id integer, tfrom timestamp, tto timestamp,
    main_sub_id integer)
RETURNS TABLE (amount numeric, name text) LANGUAGE sql STABLE AS $$
    SELECT sum(i.amnt), coalesce(g.name, '') FROM reportitems($1, $2, $3::text, $4, $5) i LEFT JOIN servicecodegroups g ON g.id = i.subgrp_id
    WHERE i.grp_id = $6 GROUP BY i.subgrp_id, g.name ORDER BY g.name;
$$;

-- The patients' history (cclienthistory) in the offices by the user (-1: any) with the actions in the
-- list (taction_id), from tfrom up to tto.
CREATE OR REPLACE FUNCTION reporthistory(org_id integer, offices text, user_id integer, actions text, tfrom timestamp, tto timestamp)
RETURNS SETOF cclienthistory LANGUAGE sql STABLE AS $$
    SELECT * FROM cclienthistory h
    WHERE h.org_id = $1 AND inidlist($2, coalesce(h.off_id, -1)) AND $3 IN (-1, h.user_id) AND inidlist($4, h.taction_id)
      AND h.timestamp >= $5 AND h.timestamp < $6;
$$;

-- That history; a presentation shown (action 1) comes with its title and its category's.
CREATE OR REPLACE FUNCTION clienthistoryreportget(org_id integer, offices text, user_id integer, actions text, tfrom timestamp,
    tto timestamp)
RETURNS TABLE (off_id integer, user_id integer, client_id integer, t_date timestamp, action integer, u_name text, u_typ integer,
    ref_id integer, ref_detail text, pcategory_id integer, category_name text)
LANGUAGE sql STABLE AS $$
    SELECT h.off_id, h.user_id, h.client_id, h.timestamp, h.taction_id, reportusername(h.user_id), u.usertype, h._table1_id,
        p.title, p.pcategory_id, c.value1
    FROM reporthistory($1, $2, $3, $4, $5, $6) h LEFT JOIN users u ON u.id = h.user_id
    LEFT JOIN ppresentationview p ON h.taction_id = 1 AND p.id = h._table1_id AND p.tlanguage_id = 1
    LEFT JOIN languagelut c ON c.tlanguagelut_id = 1 AND c._id = p.pcategory_id AND c.tlanguage_id = 1
    ORDER BY h.timestamp, h.id;
$$;

-- Each showing of a presentation in that history, with the presentation's category (subCategory) and
-- the category above it (MainCategory), their titles in language 1.
CREATE OR REPLACE FUNCTION reportchairsidepopularitybycategory(org_id integer, offices text, user_id integer, actions text,
    tfrom timestamp, tto timestamp)
RETURNS TABLE (presentationid integer, presentationtitle text, filename text, subcategoryid integer, subcattitle text,
    maincategoryid integer, maincattitle text, action integer)
LANGUAGE sql STABLE AS $$
    SELECT p.id, p.title, p.filename, s.id, st.value1, m.id, mt.value1, h.taction_id
    FROM reporthistory($1, $2, $3, $4, $5, $6) h JOIN ppresentationview p ON h.taction_id = 1 AND p.id = h._table1_id AND p.tlanguage_id = 1
    LEFT JOIN pcategory s ON s.id = p.pcategory_id LEFT JOIN pcategory m ON m.id = s.parent_id
    LEFT JOIN languagelut st ON st.tlanguagelut_id = 1 AND st._id = s.id AND st.tlanguage_id = 1
    LEFT JOIN languagelut mt ON mt.tlanguagelut_id = 1 AND mt._id = m.id AND mt.tlanguage_id = 1
    ORDER BY h.timestamp, h.id;
$$;
