-- The in-app purchase history (InAppPurchaseDAO): what a user did in the purchase screens
-- (action, an InAppPurchaseActionTypes) and what was selected, as the XML the code builds.
CREATE TABLE IF NOT EXISTS inapppurchasehistory (
    id serial PRIMARY KEY,
    org_id integer NOT NULL,
    off_id integer NOT NULL,
    ter_id integer NOT NULL,
    user_id integer NOT NULL,
    action integer NOT NULL DEFAULT 0,
    selection text NOT NULL DEFAULT '',
    tcreated timestamp NOT NULL DEFAULT localtimestamp
);

-- An id below 1 adds an entry stamped with the current time and returns its id; any other id
-- updates that entry.
CREATE OR REPLACE FUNCTION inapppurchasehistorytsave(org_id integer, off_id integer, ter_id integer, user_id integer, action integer, selection text, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO inapppurchasehistory (org_id, off_id, ter_id, user_id, action, selection)
        VALUES (org_id, off_id, ter_id, user_id, action, selection)
        RETURNING inapppurchasehistory.id INTO id;
    ELSE
        UPDATE inapppurchasehistory h SET org_id = org_id, off_id = off_id, ter_id = ter_id, user_id = user_id,
            action = action, selection = selection
        WHERE h.id = id;
    END IF;
END $$;
