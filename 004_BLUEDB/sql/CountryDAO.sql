-- Countries and their provinces (CountryDAO).
CREATE TABLE IF NOT EXISTS countries (
    id serial PRIMARY KEY,
    name text NOT NULL DEFAULT '',
    code text NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS provinces (
    id serial PRIMARY KEY,
    country_id integer NOT NULL REFERENCES countries (id),
    name text NOT NULL DEFAULT '',
    code text NOT NULL DEFAULT ''
);

-- An id below 1 inserts and returns the new id; any other id updates that row.
CREATE OR REPLACE FUNCTION countrysave(name text, code text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO countries (name, code) VALUES (name, code) RETURNING countries.id INTO id;
    ELSE
        UPDATE countries c SET name = name, code = code WHERE c.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION provincesave(country_id integer, name text, code text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO provinces (country_id, name, code) VALUES (country_id, name, code) RETURNING provinces.id INTO id;
    ELSE
        UPDATE provinces p SET country_id = country_id, name = name, code = code WHERE p.id = id;
    END IF;
END $$;
