-- The application servers (ServerDAO): their type, addresses and the order they are tried in
-- (primaryIdx).
CREATE TABLE IF NOT EXISTS servers (
    id serial PRIMARY KEY,
    name text,
    typ integer NOT NULL DEFAULT 0,
    status smallint NOT NULL DEFAULT 1,
    ip text,
    port text,
    primaryidx integer NOT NULL DEFAULT 1,
    internalip text NOT NULL DEFAULT '',
    internalport integer NOT NULL DEFAULT 0,
    serverlocation text NOT NULL DEFAULT '',
    notes text NOT NULL DEFAULT '',
    serverhardwareid integer NOT NULL DEFAULT 0
);

-- An id below 1 adds a server and returns its new id; any other id updates that server.
CREATE OR REPLACE FUNCTION serverssave(name text, typ integer, status integer, ip text, port text, primaryidx integer, INOUT id integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF id IS NULL OR id < 1 THEN
        INSERT INTO servers (name, typ, status, ip, port, primaryidx)
        VALUES (name, typ, status, ip, port, primaryidx)
        RETURNING servers.id INTO id;
    ELSE
        UPDATE servers s SET name = name, typ = typ, status = status, ip = ip, port = port, primaryidx = primaryidx
        WHERE s.id = id;
    END IF;
END $$;
