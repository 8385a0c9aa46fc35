-- Part of the SQL Server stand-in: the T-SQL functions and operators that the code's SQL calls and
-- PostgreSQL lacks. Loaded by stubs/SqlServer/setup before 004_BLUEDB/sql/.
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp';
CREATE OR REPLACE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS $$SELECT now() AT TIME ZONE 'UTC'$$;
CREATE OR REPLACE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';
CREATE OR REPLACE FUNCTION charindex(text, text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT strpos($2, $1)';
CREATE OR REPLACE FUNCTION newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';

-- '+' joins text as in T-SQL (NULL on either side gives NULL).
CREATE OR REPLACE FUNCTION tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
DO $$
BEGIN
    CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_concat);
EXCEPTION WHEN duplicate_function THEN NULL;
END $$;

-- Text compares without regard to case, as under SQL Server's default collation: '=', '<>', LIKE and
-- NOT LIKE on text are defined again here, ahead of PostgreSQL's own (setup puts pg_catalog after
-- public in the database's search_path), so the inline SQL and the functions of 004_BLUEDB/sql/ alike
-- take them.
CREATE OR REPLACE FUNCTION tsql_texteq(text, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT pg_catalog.texteq(lower($1), lower($2))';
CREATE OR REPLACE FUNCTION tsql_textne(text, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT pg_catalog.textne(lower($1), lower($2))';
DO $$
BEGIN
    CREATE OPERATOR public.= (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_texteq, COMMUTATOR = OPERATOR(public.=), NEGATOR = OPERATOR(public.<>), RESTRICT = eqsel, JOIN = eqjoinsel);
    CREATE OPERATOR public.<> (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_textne, COMMUTATOR = OPERATOR(public.<>), NEGATOR = OPERATOR(public.=), RESTRICT = neqsel, JOIN = neqjoinsel);
    CREATE OPERATOR public.~~ (LEFTARG = text, RIGHTARG = text, FUNCTION = texticlike, NEGATOR = OPERATOR(public.!~~), RESTRICT = iclikesel, JOIN = iclikejoinsel);
    CREATE OPERATOR public.!~~ (LEFTARG = text, RIGHTARG = text, FUNCTION = texticnlike, NEGATOR = OPERATOR(public.~~), RESTRICT = icnlikesel, JOIN = icnlikejoinsel);
EXCEPTION WHEN duplicate_function THEN NULL;
END $$;
