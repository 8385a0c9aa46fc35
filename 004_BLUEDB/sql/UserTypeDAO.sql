-- The user types an organisation names for its staff (UserTypeDAO).
CREATE TABLE IF NOT EXISTS usertypes (
    id serial PRIMARY KEY,
    org_id integer NOT NULL,
    typ integer NOT NULL DEFAULT 0,
    name text NOT NULL DEFAULT '',
    status smallint NOT NULL DEFAULT 1
);

-- An id below 1 inserts a user type and returns the new id; any other id updates that type.
CREATE OR REPLACE FUNCTION usertypessave(org_id integer, typ integer, name text, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO usertypes (org_id, typ, name, status) VALUES (org_id, typ, name, status) RETURNING usertypes.id INTO id;
    ELSE
        UPDATE usertypes t SET org_id = org_id, typ = typ, name = name, status = status WHERE t.id = id;
    END IF;
END $$;
