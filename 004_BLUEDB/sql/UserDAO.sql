-- Staff users (UserDAO) and the offices each is assigned to (UsersLUT). userName and password hold
-- the code's own encryption (Transform.Encrypt); the rest is plain.
CREATE TABLE IF NOT EXISTS users (
    id serial PRIMARY KEY,
    ttitle_id smallint NOT NULL DEFAULT 0,
    firstname text NOT NULL DEFAULT '',
    middlename text NOT NULL DEFAULT '',
    lastname text NOT NULL DEFAULT '',
    username text NOT NULL DEFAULT '',
    password text NOT NULL DEFAULT '',
    contactnum text NOT NULL DEFAULT '',
    email text NOT NULL DEFAULT '',
    imagefile text NOT NULL DEFAULT '',
    gender smallint NOT NULL DEFAULT 0,
    privilege text NOT NULL DEFAULT '',
    org_id integer NOT NULL DEFAULT 0,
    off_id integer NOT NULL DEFAULT 0,
    usertype integer NOT NULL DEFAULT 0,
    userlevel integer NOT NULL DEFAULT 0,
    userstatus integer NOT NULL DEFAULT 0,
    lastin timestamp NOT NULL DEFAULT localtimestamp,
    since timestamp NOT NULL DEFAULT localtimestamp,
    isalways smallint NOT NULL DEFAULT 0,
    isprovider smallint NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    issuper boolean NOT NULL DEFAULT false,
    dap_id text,
    collegepriv text NOT NULL DEFAULT '',
    associatedusers text NOT NULL DEFAULT '',
    specialty smallint,
    us_ext text NOT NULL DEFAULT '',
    modby_id integer
);

CREATE TABLE IF NOT EXISTS userslut (
    user_id integer NOT NULL,
    office_id integer NOT NULL,
    PRIMARY KEY (user_id, office_id)
);

-- Messaging and dental school jobs (J60–J68):
-- The dental school's students: a user (user_id) with a student number, class (group_id), program
-- (typ), progress and status (sstatus). No DAO saves them.
CREATE TABLE IF NOT EXISTS sstudents (
    user_id integer PRIMARY KEY,
    typ integer NOT NULL DEFAULT 0,
    num text NOT NULL DEFAULT '',
    group_id integer,
    subgroup_id integer,
    emergencynum text NOT NULL DEFAULT '',
    tcreated timestamp NOT NULL DEFAULT localtimestamp,
    progress integer NOT NULL DEFAULT 0,
    checklist text NOT NULL DEFAULT '',
    tbirthdate timestamp,
    tgraduated timestamp,
    extendedinfo text,
    paddress text,
    laddress text,
    iscoursereg boolean NOT NULL DEFAULT false,
    sstatus integer NOT NULL DEFAULT 0,
    intstd boolean
);

-- A student's place in a course (typ 42, a class) and the bits of its sections. No DAO saves them.
CREATE TABLE IF NOT EXISTS sstudentcourseslut (
    id serial PRIMARY KEY,
    student_id integer NOT NULL,
    course_id integer NOT NULL,
    section integer NOT NULL DEFAULT 0,
    status integer NOT NULL DEFAULT 1,
    typ integer NOT NULL DEFAULT 0
);
