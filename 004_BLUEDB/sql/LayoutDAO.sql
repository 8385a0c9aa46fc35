-- Image layouts (LayoutDAO): mount templates (no patient) and the patients' layouts made from them,
-- their placeholders and the images placed in each placeholder (iPlaceHolderLUT, with the image's
-- placement there). org_id 0 holds the templates shared by every organisation.
CREATE TABLE IF NOT EXISTS ilayouts (
    id serial PRIMARY KEY,
    name text NOT NULL DEFAULT '',
    client_id integer,
    istemplate boolean NOT NULL DEFAULT false,
    user_id integer NOT NULL DEFAULT -1,
    visibletoall boolean NOT NULL DEFAULT true,
    org_id integer NOT NULL DEFAULT 0,
    gridsize smallint NOT NULL DEFAULT 10,
    filename text NOT NULL DEFAULT '',
    status smallint NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS ilayoutplaceholders (
    id serial PRIMARY KEY,
    layout_id integer NOT NULL,
    name text NOT NULL DEFAULT '',
    visdata text NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS iplaceholderlut (
    placeholder_id integer NOT NULL,
    image_id integer NOT NULL,
    visdata text NOT NULL DEFAULT ''
);

-- An id below 1 inserts a layout and returns its new id; any other id updates that layout and
-- clears its placeholders, which the code saves again, every one as new, after the layout.
CREATE OR REPLACE FUNCTION layoutsave2(name text, client_id integer, istemplate boolean, user_id integer, visibletoall boolean, org_id integer, gridsize integer, filename text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO ilayouts (name, client_id, istemplate, user_id, visibletoall, org_id, gridsize, filename)
        VALUES (name, client_id, istemplate, user_id, visibletoall, org_id, gridsize, filename)
        RETURNING ilayouts.id INTO id;
    ELSE
        UPDATE ilayouts l SET name = name, client_id = client_id, istemplate = istemplate, user_id = user_id, visibletoall = visibletoall,
            org_id = org_id, gridsize = gridsize, filename = filename
        WHERE l.id = id;
        DELETE FROM iplaceholderlut u USING ilayoutplaceholders p WHERE u.placeholder_id = p.id AND p.layout_id = id;
        DELETE FROM ilayoutplaceholders p WHERE p.layout_id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION layoutplaceholdersave(layout_id integer, name text, visdata text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO ilayoutplaceholders (layout_id, name, visdata) VALUES (layout_id, name, visdata)
        RETURNING ilayoutplaceholders.id INTO id;
    ELSE
        UPDATE ilayoutplaceholders p SET layout_id = layout_id, name = name, visdata = visdata WHERE p.id = id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION layoutplaceholderaddimage(image_id integer, placeholder_id integer, visdata text)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO iplaceholderlut (placeholder_id, image_id, visdata) VALUES ($2, $1, $3) $$;
