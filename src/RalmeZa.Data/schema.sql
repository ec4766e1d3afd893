-- PostgreSQL tables of RalmeZaContext and of the web app's ApplicationDbContext, named as EF maps them, in
-- lower case. EF's database initializers are off: this file creates the database.
CREATE TABLE aspnetusers (
    id serial PRIMARY KEY,
    username text NOT NULL UNIQUE,
    passwordhash text
);

CREATE TABLE publications (
    id serial PRIMARY KEY,
    contenu text,
    authorid integer NOT NULL REFERENCES aspnetusers (id),
    dateadded timestamp NOT NULL,
    image text
);

CREATE TABLE tags (
    id serial PRIMARY KEY,
    name text
);

CREATE TABLE publicationtags (
    publication_id integer NOT NULL REFERENCES publications (id) ON DELETE CASCADE,
    tag_id integer NOT NULL REFERENCES tags (id) ON DELETE CASCADE,
    PRIMARY KEY (publication_id, tag_id)
);

CREATE TABLE pubimages (
    id serial PRIMARY KEY,
    publicationid integer NOT NULL REFERENCES publications (id) ON DELETE CASCADE,
    inputstream bytea,
    extension text
);

CREATE TABLE commentaires (
    id serial PRIMARY KEY,
    contenu text,
    authorid integer NOT NULL REFERENCES aspnetusers (id),
    dateadded timestamp NOT NULL,
    publicationid integer NOT NULL REFERENCES publications (id) ON DELETE CASCADE
);

CREATE TABLE chatthreads (
    id serial PRIMARY KEY,
    user1id integer NOT NULL REFERENCES aspnetusers (id),
    user2id integer NOT NULL REFERENCES aspnetusers (id),
    datecreated timestamp NOT NULL
);

CREATE TABLE messages (
    id serial PRIMARY KEY,
    content text,
    threadid integer NOT NULL REFERENCES chatthreads (id) ON DELETE CASCADE,
    authorid integer NOT NULL REFERENCES aspnetusers (id),
    isread boolean NOT NULL,
    datesent timestamp NOT NULL,
    inputstream bytea,
    extension text
);

CREATE TABLE chatnotifications (
    id serial PRIMARY KEY,
    userid integer NOT NULL REFERENCES aspnetusers (id),
    isread boolean NOT NULL,
    type integer NOT NULL,
    datecreated timestamp NOT NULL
);

CREATE TABLE profil_parent (
    id serial PRIMARY KEY
);

-- likes
CREATE TABLE appreciationmodels (
    id serial PRIMARY KEY,
    userid integer NOT NULL REFERENCES aspnetusers (id),
    publicationid integer NOT NULL REFERENCES publications (id) ON DELETE CASCADE
);

CREATE TABLE appreciationtagcountmodels (
    id serial PRIMARY KEY,
    userid integer NOT NULL REFERENCES aspnetusers (id),
    tagid integer NOT NULL REFERENCES tags (id) ON DELETE CASCADE,
    count integer NOT NULL
);
