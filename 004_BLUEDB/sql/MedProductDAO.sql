-- The drug and product catalogue (MedProductDAO): products filed under a category of the category tree
-- (cat), their strengths, the properties a product can carry (size, material, ...) and the properties
-- chosen for a treatment item; Drugs is the drug reference list searched by name.
CREATE TABLE IF NOT EXISTS aproducts (
    id serial PRIMARY KEY,
    cat integer NOT NULL,
    typ smallint NOT NULL DEFAULT 0,
    name text DEFAULT '',
    proddata text DEFAULT '',
    imagefile text DEFAULT '',
    details text DEFAULT '',
    status smallint NOT NULL DEFAULT 1,
    routes text DEFAULT ''
);

CREATE TABLE IF NOT EXISTS aprodstrengths (
    id serial PRIMARY KEY,
    prod_id integer NOT NULL,
    name text DEFAULT '',
    active text DEFAULT '',
    comp text DEFAULT '',
    routes text DEFAULT '',
    status smallint NOT NULL DEFAULT 1
);

-- mpp_id links a property to the property it derives from (NULL for none); vta makes it visible to all
-- users of the organisation.
CREATE TABLE IF NOT EXISTS aproductproperties (
    id serial PRIMARY KEY,
    product_id integer NOT NULL,
    mpp_id integer,
    org_id integer NOT NULL DEFAULT 0,
    user_id integer,
    med_typ integer NOT NULL DEFAULT 0,
    view_typ integer NOT NULL DEFAULT 0,
    detail_typ integer NOT NULL DEFAULT 0,
    tooth_typ integer NOT NULL DEFAULT 0,
    part_typ integer NOT NULL DEFAULT 0,
    vta boolean NOT NULL DEFAULT false,
    filename text DEFAULT '',
    val text DEFAULT '',
    v1 text DEFAULT '',
    v2 text DEFAULT '',
    status smallint NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS treatmentitemprodproperties (
    ti_id integer NOT NULL,
    pp_id integer NOT NULL
);

CREATE TABLE IF NOT EXISTS drugs (
    id serial PRIMARY KEY,
    name text NOT NULL DEFAULT '',
    aka text NOT NULL DEFAULT '',
    note text NOT NULL DEFAULT '',
    link text NOT NULL DEFAULT ''
);

-- Each save: an id below 1 inserts and returns the new id; any other id updates that row.
CREATE OR REPLACE FUNCTION aproductsave(cat integer, typ integer, name text, proddata text, imagefile text, details text, status integer, routes text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO aproducts (cat, typ, name, proddata, imagefile, details, status, routes)
        VALUES (cat, typ, name, proddata, imagefile, details, status, routes)
        RETURNING aproducts.id INTO id;
    ELSE
        UPDATE aproducts p SET cat = cat, typ = typ, name = name, proddata = proddata, imagefile = imagefile, details = details,
            status = status, routes = routes
        WHERE p.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION aprodstrengthsave(prod_id integer, name text, active text, comp text, routes text, status integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO aprodstrengths (prod_id, name, active, comp, routes, status) VALUES (prod_id, name, active, comp, routes, status)
        RETURNING aprodstrengths.id INTO id;
    ELSE
        UPDATE aprodstrengths s SET prod_id = prod_id, name = name, active = active, comp = comp, routes = routes, status = status WHERE s.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION aproductpropertysave_20170921(product_id integer, filename text, med_typ integer, view_typ integer, val text, v1 text, v2 text,
    status integer, detail_typ integer, tooth_typ integer, part_typ integer, org_id integer, user_id integer, vta boolean, mpp_id integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO aproductproperties (product_id, filename, med_typ, view_typ, val, v1, v2, status, detail_typ, tooth_typ, part_typ, org_id, user_id, vta, mpp_id)
        VALUES (product_id, filename, med_typ, view_typ, val, v1, v2, status, detail_typ, tooth_typ, part_typ, org_id, user_id, vta, mpp_id)
        RETURNING aproductproperties.id INTO id;
    ELSE
        UPDATE aproductproperties p SET product_id = product_id, filename = filename, med_typ = med_typ, view_typ = view_typ, val = val,
            v1 = v1, v2 = v2, status = status, detail_typ = detail_typ, tooth_typ = tooth_typ, part_typ = part_typ, org_id = org_id,
            user_id = user_id, vta = vta, mpp_id = mpp_id
        WHERE p.id = id;
    END IF;
END $$;

-- The properties of the organisation (and the shared ones of org 0) that the user made or that are
-- visible to all. -1 disables the product, linked property, user, type, view and status filters; an empty
-- value disables the value filter, and -1 (All, or FillingDetailTypeUnknown) the detail type filter.
-- Org, view and status come as text.
CREATE OR REPLACE FUNCTION medproductpropertiesget_20170921(medproduct_id integer, org_id text, user_id integer, med_typ integer, view_typ text,
    status text, propertyvalue text, detail_typ integer, mpp_id integer)
RETURNS SETOF aproductproperties LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY
    SELECT p.* FROM aproductproperties p
    WHERE p.org_id IN (0, org_id::integer)
      AND (medproduct_id = -1 OR p.product_id = medproduct_id)
      AND (mpp_id = -1 OR p.mpp_id = mpp_id)
      AND (user_id = -1 OR p.user_id = user_id OR p.vta)
      AND (med_typ = -1 OR p.med_typ = med_typ)
      AND (view_typ::integer = -1 OR p.view_typ = view_typ::integer)
      AND (status::integer = -1 OR p.status = status::integer)
      AND (coalesce(propertyvalue, '') = '' OR p.val = propertyvalue)
      AND (detail_typ = -1 OR p.detail_typ = detail_typ)
    ORDER BY p.id;
END $$;

-- Changes the status of a property of the organisation; user and status come as text.
CREATE OR REPLACE FUNCTION medproductpropertyupdatestatus(medproductproperty_id integer, org_id integer, user_id text, status text)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE aproductproperties p SET status = status::smallint WHERE p.id = medproductproperty_id AND p.org_id = org_id;
END $$;
