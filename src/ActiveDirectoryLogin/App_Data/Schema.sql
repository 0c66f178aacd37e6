-- Schema of the main database, in plain SQL that SQLite runs (the SQL Server stand-in of stubs/
-- hands LINQ to SQL's statements to SQLite). Text compares without regard to case, as SQL
-- Server's default collation does. The start script creates the database from this file.

CREATE TABLE Site (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteName NVARCHAR(256) NOT NULL COLLATE NOCASE,
    Path NVARCHAR(256) NOT NULL UNIQUE COLLATE NOCASE,
    DefaultTheme NVARCHAR(256) COLLATE NOCASE,
    IdentityProvider NVARCHAR(256) COLLATE NOCASE,
    CertificateThumbprint NVARCHAR(256) COLLATE NOCASE
);

CREATE TABLE Systems (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteId INT NOT NULL REFERENCES Site (Id),
    SystemName NVARCHAR(256) NOT NULL COLLATE NOCASE,
    ArchiveEnabled BIT NOT NULL DEFAULT 0,
    ArchiveServerName NVARCHAR(256) COLLATE NOCASE,
    ArchiveName NVARCHAR(256) COLLATE NOCASE
);

-- Users of the Admin site have no site (SiteId NULL): the Admin site is no row of Site.
CREATE TABLE Users (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserID NVARCHAR(256) NOT NULL COLLATE NOCASE,
    SiteId INT REFERENCES Site (Id),
    IsAdmin BIT NOT NULL DEFAULT 0,
    IsLocalUserAccount BIT NOT NULL DEFAULT 1,
    SAMLUser BIT,
    FailedLoginAttempts INT NOT NULL DEFAULT 0,
    LockedOutTime DATETIME,
    ApprovalPasswordHash NVARCHAR(256)
);

CREATE TABLE Role (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteId INT NOT NULL REFERENCES Site (Id),
    Name NVARCHAR(256) NOT NULL COLLATE NOCASE,
    RoleMask INT NOT NULL DEFAULT 0,
    RoleMask2 INT NOT NULL DEFAULT 0
);

CREATE TABLE UserRole (
    UserId INT NOT NULL REFERENCES Users (Id),
    RoleId INT NOT NULL REFERENCES Role (Id),
    PRIMARY KEY (UserId, RoleId)
);

CREATE TABLE UserSettings (
    UserId INT NOT NULL REFERENCES Users (Id),
    SiteId INT NOT NULL,
    GroupRedirect NVARCHAR(256) COLLATE NOCASE,
    NavGroup INT,
    MyControlGroupRedirect NVARCHAR(256) COLLATE NOCASE,
    MyControlSystemRedirect INT,
    NavTree INT NOT NULL DEFAULT 0,
    SystemRedirect INT,
    LoginToSystem BIT,
    PRIMARY KEY (UserId, SiteId)
);

CREATE TABLE SecurityOption (
    SiteId INT PRIMARY KEY,
    EnforceChangeApproval BIT NOT NULL DEFAULT 0,
    ChangeApprovalMins INT NOT NULL DEFAULT 0,
    LoginAttemptsLimit INT NOT NULL DEFAULT 0,
    LockoutOption INT NOT NULL DEFAULT 0
);

CREATE TABLE DefaultPreference (
    Id INT PRIMARY KEY,
    CSRFDisabled BIT NOT NULL DEFAULT 0,
    ProxyEnabled BIT NOT NULL DEFAULT 0,
    SessionValidationRequired BIT NOT NULL DEFAULT 1
);

CREATE TABLE ExceptionLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Time DATETIME NOT NULL,
    ExceptionType NVARCHAR(256),
    Message NVARCHAR(4000),
    StackTrace NTEXT,
    AdditionalInfo NTEXT
);

CREATE TABLE JobData (
    Id INT NOT NULL,
    DataType INT NOT NULL,
    Data NTEXT,
    UpdateTime DATETIME NOT NULL,
    PRIMARY KEY (Id, DataType)
);

CREATE TABLE AsyncStatus (
    TaskId INTEGER PRIMARY KEY AUTOINCREMENT,
    ProcessId NVARCHAR(64) NOT NULL,
    Data NTEXT,
    Result NTEXT,
    Aborted BIT NOT NULL DEFAULT 0,
    Reason NVARCHAR(4000)
);

-- What a first start needs: the preferences and the first administrator of the Admin site.
INSERT INTO DefaultPreference (Id, CSRFDisabled, ProxyEnabled, SessionValidationRequired) VALUES (1, 0, 0, 1);
INSERT INTO Users (UserID, SiteId, IsAdmin, IsLocalUserAccount) VALUES ('admin', NULL, 1, 1);
