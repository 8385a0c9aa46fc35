-- Pharmacies (PharmacyDAO); gLoc is the map location.
CREATE TABLE IF NOT EXISTS apharmacy (
    id serial PRIMARY KEY,
    name text DEFAULT '',
    address text DEFAULT '',
    city text DEFAULT '',
    prov text DEFAULT '',
    country text DEFAULT '',
    post text DEFAULT '',
    tel text DEFAULT '',
    fax text DEFAULT '',
    status smallint NOT NULL DEFAULT 1,
    gloc text
);

-- An id below 1 inserts a pharmacy and returns its new id; any other id updates that pharmacy.
CREATE OR REPLACE FUNCTION pharmacysave(name text, address text, city text, prov text, country text, post text, tel text, fax text, status integer,
    gloc text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO apharmacy (name, address, city, prov, country, post, tel, fax, status, gloc)
        VALUES (name, address, city, prov, country, post, tel, fax, status, gloc)
        RETURNING apharmacy.id INTO id;
    ELSE
        UPDATE apharmacy p SET name = name, address = address, city = city, prov = prov, country = country, post = post, tel = tel,
            fax = fax, status = status, gloc = gloc
        WHERE p.id = id;
    END IF;
END $$;
