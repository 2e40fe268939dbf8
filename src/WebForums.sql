-- The schema of the WebForums database (PostgreSQL)
CREATE TABLE IF NOT EXISTS users (
	username text PRIMARY KEY,
	password text NOT NULL,
	email text NOT NULL,
	fakeemail text NOT NULL DEFAULT '',
	url text NOT NULL DEFAULT '',
	signature text NOT NULL DEFAULT '',
	forumview integer NOT NULL DEFAULT 0,
	timezone integer NOT NULL DEFAULT 0,
	trackposts boolean NOT NULL DEFAULT false,
	datecreated timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS forums (
	forumid serial PRIMARY KEY,
	name text NOT NULL
);

CREATE TABLE IF NOT EXISTS moderators (
	username text REFERENCES users ON DELETE CASCADE,
	forumid integer REFERENCES forums ON DELETE CASCADE,
	PRIMARY KEY (username, forumid)
);
