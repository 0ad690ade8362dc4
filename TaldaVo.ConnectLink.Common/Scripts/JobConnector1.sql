-- Job database (the jobs index jobs.jdb3 and each job's job.jdb3), version 1: jobs, their
-- sessions (segments), bookmarks, and the contacts and addresses they refer to.
CREATE TABLE IF NOT EXISTS DatabaseVersion (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Version INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS Contacts (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UniqueId BLOB NOT NULL,
    Title TEXT,
    FirstName TEXT,
    LastName TEXT,
    Company TEXT,
    EmailAddress TEXT,
    WebAddress TEXT,
    HomeNumber TEXT,
    BusinessNumber TEXT,
    MobileNumber TEXT,
    FaxNumber TEXT,
    MetaData TEXT
);

CREATE TABLE IF NOT EXISTS Addresses (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ContactId INTEGER NOT NULL DEFAULT -1,
    UniqueId BLOB NOT NULL,
    AddressType TEXT,
    Street TEXT,
    City TEXT,
    State TEXT,
    PostalCode TEXT,
    Country TEXT,
    Latitude DOUBLE NOT NULL DEFAULT 0,
    Longitude DOUBLE NOT NULL DEFAULT 0,
    MetaData TEXT
);

CREATE TABLE IF NOT EXISTS Jobs (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UniqueId BLOB NOT NULL,
    FolderPath TEXT,
    Name TEXT,
    JobId TEXT,
    ReasonForCall TEXT,
    Description TEXT,
    PrivateNote TEXT,
    Source TEXT,
    Serial TEXT,
    Version TEXT,
    DefaultsSaved BOOLEAN NOT NULL DEFAULT 0,
    StartTime DATETIME,
    EndTime DATETIME,
    LastModifiedTime DATETIME,
    CustomerId INTEGER NOT NULL DEFAULT -1,
    InspectorId INTEGER NOT NULL DEFAULT -1,
    LocationId INTEGER NOT NULL DEFAULT -1,
    MetaData TEXT
);

CREATE TABLE IF NOT EXISTS Segments (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    JobId INTEGER NOT NULL,
    UniqueId BLOB NOT NULL,
    RelativePath TEXT,
    Name TEXT,
    Purpose TEXT,
    Quote TEXT,
    ReasonForCall TEXT,
    Description TEXT,
    PrivateNote TEXT,
    Source TEXT,
    Action TEXT,
    Summary TEXT,
    StartTime DATETIME,
    EndTime DATETIME,
    LastModifiedTime DATETIME,
    CustomerId INTEGER NOT NULL DEFAULT -1,
    InspectorId INTEGER NOT NULL DEFAULT -1,
    LocationId INTEGER NOT NULL DEFAULT -1,
    MetaData TEXT
);

CREATE TABLE IF NOT EXISTS Bookmarks (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SegmentId INTEGER NOT NULL,
    UniqueId BLOB NOT NULL,
    Type TEXT,
    Count REAL NOT NULL DEFAULT 0,
    TimeStamp DATETIME,
    IsSelected BOOLEAN NOT NULL DEFAULT 1,
    Note TEXT,
    PrivateNote TEXT,
    VideoPath TEXT,
    ImagePath TEXT,
    AudioPath TEXT,
    DataPath TEXT,
    MetaData TEXT
);

CREATE INDEX IF NOT EXISTS IX_Segments_JobId ON Segments (JobId);
CREATE INDEX IF NOT EXISTS IX_Bookmarks_SegmentId ON Bookmarks (SegmentId);
CREATE INDEX IF NOT EXISTS IX_Addresses_ContactId ON Addresses (ContactId);

INSERT INTO DatabaseVersion (Version) VALUES (1);
