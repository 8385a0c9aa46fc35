-- Each user's favourite items (FavoriteDAO): the item's id (_table_id) and ItemType (tItem_id),
-- and the favourite's own type (typ).
CREATE TABLE IF NOT EXISTS favorites (
    user_id integer NOT NULL,
    _table_id integer NOT NULL,
    titem_id integer NOT NULL,
    typ integer NOT NULL DEFAULT 0,
    PRIMARY KEY (user_id, _table_id, titem_id)
);

-- Adds the item to the user's favourites, or changes the type of the favourite already there.
CREATE OR REPLACE FUNCTION favoritesave(user_id integer, _id integer, itemtyp integer, typ integer)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO favorites (user_id, _table_id, titem_id, typ) VALUES (user_id, _id, itemtyp, typ)
    ON CONFLICT (user_id, _table_id, titem_id) DO UPDATE SET typ = excluded.typ;
$$;
