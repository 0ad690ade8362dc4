-- Settings database (Settings.db3), version 1: settings groups and the contact book.
CREATE TABLE IF NOT EXISTS DatabaseVersion (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Version INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS SettingsGroup (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS Settings (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SettingsGroupId INTEGER NOT NULL REFERENCES SettingsGroup(Id),
    SettingName TEXT,
    SettingValue TEXT
);

CREATE VIEW IF NOT EXISTS vw_SettingsList AS
    SELECT SettingsGroup.Id AS SettingsGroupId, SettingsGroup.Name AS Name, Settings.Id AS Id,
           Settings.SettingName AS SettingName, Settings.SettingValue AS SettingValue
    FROM Settings INNER JOIN SettingsGroup ON Settings.SettingsGroupId = SettingsGroup.Id
    ORDER BY Settings.Id;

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

CREATE INDEX IF NOT EXISTS IX_Addresses_ContactId ON Addresses (ContactId);

INSERT INTO DatabaseVersion (Version) VALUES (1);
