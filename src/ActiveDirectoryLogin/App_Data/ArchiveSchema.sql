-- Schema of a system's archive database (the archive SQL Server's database that Models/RCArchive
-- reads through ADODB), in plain SQL that SQLite runs. Here each archive database is the SQLite
-- file App_Data/Archives/<ArchiveName>.db (see stubs/ADODB/Connection.cs); whoever sets up a
-- system's archive creates it from this file. Text compares without regard to case, as SQL
-- Server's default collation does.
--
-- Besides these tables, the archive holds one data table per logged job, named after the job's
-- mnemonic (SELECT ... FROM [<mne>]): ID INTEGER PRIMARY KEY AUTOINCREMENT, Timestamp DATETIME, and
-- either one column per point named after the point (schema version 3 and later) or the columns
-- Point and Value (one row per point and time, versions below 3), with TimeChange, LogStatus
-- (VARBINARY, trends) or StatusFlags (VARBINARY, runtimes).

-- Configuration revisions of RCP color trends and runtimes, one row per revision (Active = 1 for
-- the current one). PanelID and ObjectID split the mnemonic ("12A3" and "XYZ" of "12A3XYZ").
CREATE TABLE Config_RCP (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    JobID NVARCHAR(64) COLLATE NOCASE,
    PanelID NVARCHAR(16) COLLATE NOCASE,
    ObjectID NVARCHAR(32) COLLATE NOCASE,
    Active BIT NOT NULL DEFAULT 1,
    Version NVARCHAR(8) NOT NULL COLLATE NOCASE,
    TLName NVARCHAR(256) COLLATE NOCASE,
    Point1 NVARCHAR(64) COLLATE NOCASE,
    Point2 NVARCHAR(64) COLLATE NOCASE,
    Point3 NVARCHAR(64) COLLATE NOCASE,
    Point4 NVARCHAR(64) COLLATE NOCASE,
    Point5 NVARCHAR(64) COLLATE NOCASE,
    Point6 NVARCHAR(64) COLLATE NOCASE,
    Point7 NVARCHAR(64) COLLATE NOCASE,
    Point8 NVARCHAR(64) COLLATE NOCASE,
    Descriptor1 NVARCHAR(256) COLLATE NOCASE,
    Descriptor2 NVARCHAR(256) COLLATE NOCASE,
    Descriptor3 NVARCHAR(256) COLLATE NOCASE,
    Descriptor4 NVARCHAR(256) COLLATE NOCASE,
    Descriptor5 NVARCHAR(256) COLLATE NOCASE,
    Descriptor6 NVARCHAR(256) COLLATE NOCASE,
    Descriptor7 NVARCHAR(256) COLLATE NOCASE,
    Descriptor8 NVARCHAR(256) COLLATE NOCASE,
    Units1 INT,
    Units2 INT,
    Units3 INT,
    Units4 INT,
    Units5 INT,
    Units6 INT,
    Units7 INT,
    Units8 INT,
    LastUpdate DATETIME
);

-- Configuration revisions of BACnet trend logs (MTL, STL); DataTable names the job's data table.
CREATE TABLE BACnet_Config (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    DataTable NVARCHAR(64) NOT NULL COLLATE NOCASE,
    Version NVARCHAR(8) NOT NULL COLLATE NOCASE,
    Active BIT NOT NULL DEFAULT 1,
    DeviceID INT,
    NumPoints INT,
    ObjectID NVARCHAR(32) COLLATE NOCASE,
    ObjectName NVARCHAR(256) COLLATE NOCASE
);

-- The points of a BACnet trend log configuration, one row per point.
CREATE TABLE BACnet_DOPR (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    BACnetConfigID INT NOT NULL REFERENCES BACnet_Config (ID),
    Mnemonic NVARCHAR(64) COLLATE NOCASE,
    ObjectName NVARCHAR(256) COLLATE NOCASE,
    Units INT
);
