-- The category tree (iCategory) that templates, forms and products are filed under.
CREATE TABLE IF NOT EXISTS icategory (
    id serial PRIMARY KEY,
    parent_id integer NOT NULL DEFAULT -1,
    title text NOT NULL DEFAULT '',
    user_id integer NOT NULL DEFAULT -1,
    visibletoall boolean NOT NULL DEFAULT false,
    org_id integer NOT NULL DEFAULT 0,
    typ smallint NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1
);
