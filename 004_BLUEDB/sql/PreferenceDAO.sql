-- Module preferences (PreferenceDAO), each the text of a ModulePreferences class under its AppType
-- (tApp_id): a user's own (org_id and off_id NULL), or an organisation's (off_id NULL) or an
-- office's (user_id NULL, so that a user's rows, picked by user and module, never take them in).
CREATE TABLE IF NOT EXISTS preference (
    user_id integer,
    tapp_id smallint NOT NULL,
    org_id integer,
    off_id integer,
    value text
);

-- -1 in org_id saves the user's own preference of the module; otherwise the organisation's, or with
-- off_id the office's. The row of that user or that organisation and office is replaced.
CREATE OR REPLACE FUNCTION preferencesave_101114(user_id integer, tapp_id smallint, pref text, off_id integer, org_id integer)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF org_id = -1 THEN
        UPDATE preference p SET value = pref
        WHERE p.user_id = user_id AND p.tapp_id = tapp_id AND p.org_id IS NULL;
    ELSE
        UPDATE preference p SET value = pref
        WHERE p.org_id = org_id AND p.off_id IS NOT DISTINCT FROM nullif(off_id, -1) AND p.tapp_id = tapp_id;
    END IF;
    IF NOT FOUND THEN
        INSERT INTO preference (user_id, tapp_id, org_id, off_id, value)
        VALUES (CASE WHEN org_id = -1 THEN user_id END, tapp_id, nullif(org_id, -1), nullif(off_id, -1), pref);
    END IF;
END $$;
