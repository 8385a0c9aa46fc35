-- Part of the SQL Server stand-in: the T-SQL functions and operators that the code's SQL calls and
-- PostgreSQL lacks. Loaded by stubs/SqlServer/setup before 004_BLUEDB/sql/.
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp';
CREATE OR REPLACE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS $$SELECT now() AT TIME ZONE 'UTC'$$;
CREATE OR REPLACE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';
CREATE OR REPLACE FUNCTION charindex(text, text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT strpos($2, $1)';
CREATE OR REPLACE FUNCTION newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';

-- Makes an operator in public unless it is there already (a shell that another operator's NEGATOR or
-- COMMUTATOR left counts as missing). Its function is replaced by CREATE OR REPLACE, so setup can run
-- again over an existing database and every operator below is made or kept.
CREATE OR REPLACE FUNCTION tsql_operator(name text, lefttype regtype, righttype regtype, func text, more text DEFAULT '')
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    IF NOT EXISTS (SELECT FROM pg_operator o WHERE o.oprname = name AND o.oprnamespace = 'public'::regnamespace
                   AND o.oprleft = lefttype AND o.oprright = righttype AND o.oprcode::oid <> 0) THEN
        EXECUTE format('CREATE OPERATOR public.%s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = %s%s)', name, lefttype, righttype, func, more);
    END IF;
END $$;

-- '+' joins text as in T-SQL (NULL on either side gives NULL).
CREATE OR REPLACE FUNCTION tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
DO $$
BEGIN
    PERFORM tsql_operator('+', 'text', 'text', 'tsql_concat');
END $$;

-- Text compares without regard to case, as under SQL Server's default collation: '=', '<>', LIKE and
-- NOT LIKE on text are defined again here, ahead of PostgreSQL's own (setup puts pg_catalog after
-- public in the database's search_path), so the inline SQL and the functions of 004_BLUEDB/sql/ alike
-- take them.
CREATE OR REPLACE FUNCTION tsql_texteq(text, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT pg_catalog.texteq(lower($1), lower($2))';
CREATE OR REPLACE FUNCTION tsql_textne(text, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT pg_catalog.textne(lower($1), lower($2))';
-- T-SQL's LIKE has no escape character: a backslash in the pattern (as in a Windows path) matches itself.
CREATE OR REPLACE FUNCTION tsql_like(text, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$SELECT $1 OPERATOR(pg_catalog.~~*) pg_catalog.like_escape($2, '')$$;
CREATE OR REPLACE FUNCTION tsql_notlike(text, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$SELECT $1 OPERATOR(pg_catalog.!~~*) pg_catalog.like_escape($2, '')$$;
DO $$
BEGIN
    PERFORM tsql_operator('=', 'text', 'text', 'tsql_texteq', ', COMMUTATOR = OPERATOR(public.=), NEGATOR = OPERATOR(public.<>), RESTRICT = eqsel, JOIN = eqjoinsel');
    PERFORM tsql_operator('<>', 'text', 'text', 'tsql_textne', ', COMMUTATOR = OPERATOR(public.<>), NEGATOR = OPERATOR(public.=), RESTRICT = neqsel, JOIN = neqjoinsel');
    PERFORM tsql_operator('~~', 'text', 'text', 'tsql_like', ', NEGATOR = OPERATOR(public.!~~), RESTRICT = iclikesel, JOIN = iclikejoinsel');
    PERFORM tsql_operator('!~~', 'text', 'text', 'tsql_notlike', ', NEGATOR = OPERATOR(public.~~), RESTRICT = icnlikesel, JOIN = icnlikejoinsel');
END $$;

-- Text compared with a number ('=' and '>'), as T-SQL does it: the text converts to an integer (blank
-- or a lone sign is 0, anything else that is not a number fails).
CREATE OR REPLACE FUNCTION tsql_int(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
SELECT CASE WHEN btrim($1) IN ('', '-', '+') THEN 0 ELSE btrim($1)::integer END $$;
CREATE OR REPLACE FUNCTION tsql_texteqint(text, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT tsql_int($1) = $2';
CREATE OR REPLACE FUNCTION tsql_textgtint(text, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT tsql_int($1) > $2';
DO $$
BEGIN
    PERFORM tsql_operator('=', 'text', 'integer', 'tsql_texteqint');
    PERFORM tsql_operator('>', 'text', 'integer', 'tsql_textgtint');
END $$;

-- CONVERT(VARCHAR/NVARCHAR[(n)], x) and CONVERT(DATETIME, x), as SqlClient.cs rewrites them.
CREATE OR REPLACE FUNCTION tsql_text(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE OR REPLACE FUNCTION tsql_text(anynonarray) RETURNS text LANGUAGE sql STABLE AS 'SELECT $1::text';
CREATE OR REPLACE FUNCTION tsql_datetime(text) RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT $1::timestamp';

-- DATEADD and DATEDIFF by day or year (yy); SqlClient.cs quotes the date part. A number stands for that
-- many days after 1900-01-01, as a datetime does in T-SQL; DATEDIFF counts the boundaries crossed.
CREATE OR REPLACE FUNCTION datediff(text, timestamp, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
SELECT CASE WHEN lower($1) IN ('yy', 'year') THEN (extract(year FROM $3) - extract(year FROM $2))::integer ELSE $3::date - $2::date END $$;
CREATE OR REPLACE FUNCTION datediff(text, integer, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
SELECT datediff($1, timestamp '1900-01-01' + $2 * interval '1 day', $3) $$;
CREATE OR REPLACE FUNCTION dateadd(text, integer, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
SELECT $3 + $2 * CASE WHEN lower($1) IN ('yy', 'year') THEN interval '1 year' ELSE interval '1 day' END $$;
CREATE OR REPLACE FUNCTION dateadd(text, integer, integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
SELECT dateadd($1, $2, timestamp '1900-01-01' + $3 * interval '1 day') $$;

-- A datetime less or plus a number of days (GETDATE() - 0.99, toDate + 0.0625), a bit column compared with
-- 1 or 0, and a whole number column compared with a text parameter, which T-SQL turns into a number.
CREATE OR REPLACE FUNCTION tsql_minusdays(timestamp, numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT $1 - $2 * interval '1 day'$$;
CREATE OR REPLACE FUNCTION tsql_plusdays(timestamp, numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT $1 + $2 * interval '1 day'$$;
CREATE OR REPLACE FUNCTION tsql_booleq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE OR REPLACE FUNCTION tsql_inttexteq(integer, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = $2::integer';
DO $$
BEGIN
    PERFORM tsql_operator('-', 'timestamp', 'numeric', 'tsql_minusdays');
    PERFORM tsql_operator('+', 'timestamp', 'numeric', 'tsql_plusdays');
    PERFORM tsql_operator('=', 'boolean', 'integer', 'tsql_booleq');
    PERFORM tsql_operator('=', 'integer', 'text', 'tsql_inttexteq');
END $$;

-- Column encryption (EncryptByPassPhrase, DecryptByPassPhrase) with pgcrypto, under the pass-phrase
-- the code passes. The encrypted columns are bytea.
CREATE EXTENSION IF NOT EXISTS pgcrypto;
CREATE OR REPLACE FUNCTION encryptbypassphrase(text, text) RETURNS bytea LANGUAGE sql VOLATILE AS 'SELECT pgp_sym_encrypt($2, $1)';
CREATE OR REPLACE FUNCTION decryptbypassphrase(text, bytea) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT pgp_sym_decrypt($2, $1)';

-- A procedure of several result sets (MailMessageGet) is a function that returns one cursor for each
-- set, opened here on the query with its argument ($1): WITH HOLD, so that it outlives the call, and
-- under a name of its own. SqlClient.cs gives the rows of each cursor as a result set of the reader,
-- then closes the cursors.
CREATE OR REPLACE FUNCTION tsql_result_set(query text, arg anyelement) RETURNS refcursor LANGUAGE plpgsql VOLATILE AS $$
DECLARE
    name text := 'tsql_set_' || replace(gen_random_uuid()::text, '-', '');
BEGIN
    EXECUTE format('DECLARE %I CURSOR WITH HOLD FOR %s', name, query) USING arg;
    RETURN name;
END $$;
