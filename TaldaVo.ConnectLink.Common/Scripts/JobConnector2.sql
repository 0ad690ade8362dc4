-- Job database, version 2: the job's history (joblog.jdb3) and the workspace of each indexed job.
CREATE TABLE IF NOT EXISTS History (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    JobId INTEGER NOT NULL,
    Revision BLOB,
    TimeStamp DATETIME,
    Type INTEGER NOT NULL DEFAULT 0
);

ALTER TABLE Jobs ADD COLUMN Workspace TEXT NOT NULL DEFAULT '';

INSERT INTO DatabaseVersion (Version) VALUES (2);
