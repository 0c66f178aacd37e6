-- Schema of the main database, in plain SQL that SQLite runs (the SQL Server stand-in of stubs/
-- hands LINQ to SQL's statements to SQLite). Text compares without regard to case, as SQL
-- Server's default collation does. The start script creates the database from this file.

CREATE TABLE Site (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteName NVARCHAR(256) NOT NULL COLLATE NOCASE,
    Path NVARCHAR(256) NOT NULL UNIQUE COLLATE NOCASE,
    DefaultTheme NVARCHAR(256) COLLATE NOCASE,
    IdentityProvider NVARCHAR(256) COLLATE NOCASE,
    CertificateThumbprint NVARCHAR(256) COLLATE NOCASE,
    BaseUrl NVARCHAR(512) COLLATE NOCASE,
    CustomHelpFile NVARCHAR(512) COLLATE NOCASE,
    IsDefaultSite BIT NOT NULL DEFAULT 0,
    ShowSiteName BIT NOT NULL DEFAULT 1,
    BannerImageId INT,
    LogoImageId INT,
    AuditPostEnabled BIT,
    AlarmApiBasePath NVARCHAR(512) COLLATE NOCASE,
    WatermarkEnabled BIT NOT NULL DEFAULT 0,
    WatermarkFileId INT,
    SmtpServerAddress NVARCHAR(256) COLLATE NOCASE,
    SmtpServerPort INT,
    SmtpConnectionType INT,
    SmtpSenderEmailAddress NVARCHAR(256) COLLATE NOCASE,
    SmtpSenderUserName NVARCHAR(256) COLLATE NOCASE,
    SmtpPassword NVARCHAR(4000),
    UseLegacyEncoding BIT NOT NULL DEFAULT 1
);

CREATE TABLE Systems (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteId INT NOT NULL REFERENCES Site (Id),
    SystemName NVARCHAR(256) NOT NULL COLLATE NOCASE,
    ArchiveEnabled BIT NOT NULL DEFAULT 0,
    ArchiveServerName NVARCHAR(256) COLLATE NOCASE,
    ArchiveName NVARCHAR(256) COLLATE NOCASE,
    ArchiveUser NVARCHAR(4000),
    ArchiveUserPwd NVARCHAR(4000),
    ImagesPath NVARCHAR(1024) COLLATE NOCASE,
    Login NVARCHAR(4000),
    Password NVARCHAR(4000),
    RemoteAccessSystemName NVARCHAR(256) COLLATE NOCASE,
    RemoteAccessPassword NVARCHAR(4000),
    AdvancedSettings NTEXT,
    Protocol INT
);

-- Users of the Admin site have no site (SiteId NULL): the Admin site is no row of Site.
CREATE TABLE Users (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserID NVARCHAR(256) NOT NULL COLLATE NOCASE,
    Name NVARCHAR(256) COLLATE NOCASE,
    SiteId INT REFERENCES Site (Id),
    IsAdmin BIT NOT NULL DEFAULT 0,
    IsLocalUserAccount BIT NOT NULL DEFAULT 1,
    SAMLUser BIT,
    FailedLoginAttempts INT NOT NULL DEFAULT 0,
    LockedOutTime DATETIME,
    ApprovalPasswordHash NVARCHAR(256),
    LoginPasswordHash NVARCHAR(256),
    ForcePasswordReset BIT NOT NULL DEFAULT 0,
    ForceApprovalPasswordReset BIT NOT NULL DEFAULT 0,
    UserType INT NOT NULL DEFAULT 0,
    AfterHoursReportTemplateId INT
);

CREATE TABLE Role (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteId INT NOT NULL REFERENCES Site (Id),
    Name NVARCHAR(256) NOT NULL COLLATE NOCASE,
    RoleMask INT NOT NULL DEFAULT 0,
    RoleMask2 INT NOT NULL DEFAULT 0,
    AccessLevel INT,
    AutoLogoffTime INT,
    LoginInfo NTEXT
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

CREATE TABLE UserSystemAccess (
    UserId INT NOT NULL REFERENCES Users (Id),
    SystemId INT NOT NULL REFERENCES Systems (Id),
    SiteId INT NOT NULL REFERENCES Site (Id),
    PRIMARY KEY (UserId, SystemId)
);

-- The change approval of a user (RCWebViewDBLibrary.Models.ApprovalSession): at most one per user.
-- DataHash is the ApprovalHasher hash of the approved request; ApprovalUserId the user whose approval
-- password approved it (the user himself, or a second user); the approval holds until ExpirationTime.
CREATE TABLE ApprovalSession (
    UserId INT PRIMARY KEY REFERENCES Users (Id),
    SessionId NVARCHAR(256) COLLATE NOCASE,
    ApprovalToken NVARCHAR(256) COLLATE NOCASE,
    DataHash NVARCHAR(64) COLLATE NOCASE,
    ValidationType INT NOT NULL DEFAULT 0,
    ApprovalUserId INT REFERENCES Users (Id),
    ExpirationTime DATETIME,
    FailedSecondaryApprovalAttempts INT NOT NULL DEFAULT 0
);

-- Audit log (helper AUDIT). Each event has one detail row and refers to the mnemonic row of its
-- object (site 0 = Admin site); systems and users are copied into AuditLogSystem/AuditLogUser so
-- entries keep their names after the system or account is deleted.
CREATE TABLE AuditLogSystem (
    SystemId INT PRIMARY KEY,
    SystemName NVARCHAR(256) COLLATE NOCASE
);

CREATE TABLE AuditLogUser (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserId INT,
    UserName NVARCHAR(256) NOT NULL COLLATE NOCASE,
    SiteId INT
);

CREATE TABLE AuditLogMnemonic (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Mnemonic NVARCHAR(256) NOT NULL DEFAULT '' COLLATE NOCASE,
    Name NVARCHAR(256) NOT NULL DEFAULT '' COLLATE NOCASE,
    Panel NVARCHAR(256) NOT NULL DEFAULT '' COLLATE NOCASE,
    SiteId INT NOT NULL,
    SystemId INT REFERENCES AuditLogSystem (SystemId),
    Type TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE AuditLogDetail (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DefinedReference INT NOT NULL DEFAULT -1,
    Message NVARCHAR(4000) COLLATE NOCASE
);

CREATE TABLE AuditLogEvent (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TimeStamp DATETIME NOT NULL,
    IPAddress NVARCHAR(64) COLLATE NOCASE,
    UserId INT REFERENCES AuditLogUser (Id),
    ApprovalUser INT REFERENCES AuditLogUser (Id),
    Reason NVARCHAR(4000) COLLATE NOCASE,
    ActionReference INT NOT NULL,
    MnemonicId INT NOT NULL REFERENCES AuditLogMnemonic (Id),
    DetailsId INT NOT NULL REFERENCES AuditLogDetail (Id)
);

-- Written by the signing logger: the signature of the event's serialized text (AuditLogSerializer)
-- made with the certificate of the event's site.
CREATE TABLE AuditLogSignature (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AuditLogEventId INT NOT NULL REFERENCES AuditLogEvent (Id),
    Signature VARBINARY(1024) NOT NULL,
    HashingAlgorithm NVARCHAR(64) COLLATE NOCASE,
    SecurityCertificatePublicKey NTEXT,
    SecurityCertificateThumbprint NVARCHAR(256) COLLATE NOCASE
);

-- Navigation groups and their nodes.
CREATE TABLE NavigationGroup (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteId INT NOT NULL REFERENCES Site (Id),
    Name NVARCHAR(256) COLLATE NOCASE,
    Guid NVARCHAR(64),
    GraphicFile NVARCHAR(256),
    FontColour NVARCHAR(32),
    FontFamily NVARCHAR(128),
    FontSize INT,
    FontStyle NVARCHAR(32),
    FontWeight NVARCHAR(32)
);

-- NodeType 0 = text, 1 = animation; LastModified in whole seconds (delta polling).
CREATE TABLE NavigationGroupNode (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    NavigationGroupId INT NOT NULL REFERENCES NavigationGroup (Id),
    NodeType TINYINT NOT NULL DEFAULT 0,
    PositioningLeft REAL NOT NULL DEFAULT 0,
    PositioningTop REAL NOT NULL DEFAULT 0,
    Width REAL NOT NULL DEFAULT 0,
    Height REAL NOT NULL DEFAULT 0,
    DisplayIndex INT,
    DisplayText NVARCHAR(1024),
    HintText NVARCHAR(1024),
    AnimationName NVARCHAR(256),
    AspectLocked BIT NOT NULL DEFAULT 0,
    FontColour NVARCHAR(32),
    FontFamily NVARCHAR(128),
    FontSize INT,
    FontStyle NVARCHAR(32),
    FontWeight NVARCHAR(32),
    Attributes NTEXT,
    LastModified DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00'
);

CREATE TABLE NavigationGroupAssociatedObject (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    NavigationGroupNodeId INT NOT NULL REFERENCES NavigationGroupNode (Id),
    AssociationIndex INT NOT NULL,
    SystemId INT,
    Mnemonic NVARCHAR(256) COLLATE NOCASE
);

CREATE TABLE NavigationGroupClickDestination (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    NavigationGroupNodeId INT NOT NULL REFERENCES NavigationGroupNode (Id),
    AssociationIndex INT NOT NULL,
    SystemId INT,
    Mnemonic NVARCHAR(256) COLLATE NOCASE
);

-- Files uploaded for a site (help files ...), stored under ~/Uploads by their encoded name.
CREATE TABLE UploadedFile (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteId INT NOT NULL REFERENCES Site (Id),
    FileName NVARCHAR(256) NOT NULL COLLATE NOCASE,
    EncodedFileName NVARCHAR(256) NOT NULL COLLATE NOCASE
);

-- The latest release notes (What's New) version each user has opted out of.
CREATE TABLE WhatsNewOptOut (
    UserId INT PRIMARY KEY REFERENCES Users (Id),
    OptOutVersion NVARCHAR(64) COLLATE NOCASE
);

-- The attributes a site's identity provider sends, mapped onto fields of the user JSON.
CREATE TABLE SAMLAttributeMap (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteId INT NOT NULL REFERENCES Site (Id),
    SAMLAttribute NVARCHAR(256) NOT NULL COLLATE NOCASE,
    WebViewAttribute NVARCHAR(256) NOT NULL COLLATE NOCASE
);

-- The objects (descriptors) of a system's panels.
CREATE TABLE Descriptor (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SystemId INT REFERENCES Systems (Id),
    SystemName NVARCHAR(256) COLLATE NOCASE,
    Mne NVARCHAR(256) COLLATE NOCASE,
    Name NVARCHAR(256) COLLATE NOCASE,
    ObjectType INT,
    ControllerName NVARCHAR(256) COLLATE NOCASE,
    BACnetDeviceNumber INT,
    RCPPanelMne NVARCHAR(64) COLLATE NOCASE,
    ThirdParty BIT NOT NULL DEFAULT 0,
    CombinedName NVARCHAR(520) GENERATED ALWAYS AS (COALESCE(Name, '') || ' ' || COALESCE(Mne, '')) VIRTUAL
);

-- Alarms (area alarms): the alarm history of the systems, the actions alarms ask for, the sites'
-- alarm configurations (types and priorities) and the automatic cleanup of the history per site.
CREATE TABLE AlarmAction (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Expression NVARCHAR(4000)
);

CREATE TABLE AlarmHistory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SystemId INT NOT NULL,
    SystemName NVARCHAR(256) COLLATE NOCASE,
    AlarmTime DATETIME,
    AcknowledgedTime DATETIME,
    ResetTime DATETIME,
    Category INT,
    State INT,
    Priority INT,
    MessageText NVARCHAR(4000),
    Source NVARCHAR(256) COLLATE NOCASE,
    SourceName NVARCHAR(256) COLLATE NOCASE,
    AcknowledgingUser NVARCHAR(256) COLLATE NOCASE,
    BACnet BIT,
    MainController INT,
    SubNet NCHAR(1),
    SubController TINYINT,
    ActionId INT REFERENCES AlarmAction (Id)
);

CREATE TABLE AlarmConfig (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteId INT NOT NULL
);

CREATE TABLE AlarmConfigType (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AlarmConfigId INT NOT NULL REFERENCES AlarmConfig (Id),
    TypeNumber INT,
    Name NVARCHAR(256),
    DefaultPriority INT
);

CREATE TABLE AlarmConfigPriority (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AlarmConfigId INT NOT NULL REFERENCES AlarmConfig (Id),
    PriorityNumber INT,
    Name NVARCHAR(256)
);

CREATE TABLE AlarmHistoryCleanupConfiguration (
    SiteId INT PRIMARY KEY,
    Enabled BIT NOT NULL DEFAULT 0,
    PurgeAgeMonths INT,
    PurgeTime24h NVARCHAR(5)
);

-- What a first start needs: the preferences and the first administrator of the Admin site.
INSERT INTO DefaultPreference (Id, CSRFDisabled, ProxyEnabled, SessionValidationRequired) VALUES (1, 0, 0, 1);
-- Passwords are stored as "PBKDF2-SHA256:{iterations}:{salt}:{hash}". The first administrator's
-- first password is FirstAdmin1; the first login asks to change it.
INSERT INTO Users (UserID, SiteId, IsAdmin, IsLocalUserAccount, LoginPasswordHash, ForcePasswordReset)
VALUES ('admin', NULL, 1, 1, 'PBKDF2-SHA256:100000:dFLPnV5N7Ri4wWNv4GEzGw==:1l2EIlJB4jdIYwtjswhFSXm0FNzoD3PYg0BQhzWfPBY=', 1);

-- Navigation trees (area trees): a site's trees and their items. An item's parent is the item of
-- the same tree whose ItemId is its ParentItemId (NULL at the root); the items under one parent
-- are in the order of Position.
CREATE TABLE NavigationTree (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteId INT NOT NULL REFERENCES Site (Id),
    Name NVARCHAR(256) NOT NULL COLLATE NOCASE
);

CREATE TABLE NavigationTreeItem (
    NavigationTreeId INT NOT NULL REFERENCES NavigationTree (Id),
    ItemId NVARCHAR(64) NOT NULL COLLATE NOCASE,
    ParentItemId NVARCHAR(64) COLLATE NOCASE,
    Position INT NOT NULL,
    DisplayName NVARCHAR(256) COLLATE NOCASE,
    IconFileName NVARCHAR(256) COLLATE NOCASE,
    IconId INT,
    PointMnemonic NVARCHAR(256) COLLATE NOCASE,
    PointType NVARCHAR(64) COLLATE NOCASE,
    SystemId INT REFERENCES Systems (Id),
    UrlPath NVARCHAR(1024) COLLATE NOCASE,
    PRIMARY KEY (NavigationTreeId, ItemId)
);

-- Admin content (area admincontent): images stored in the database (watermarks, report logos) and
-- the after-hours report templates.
CREATE TABLE FileStorage (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Filename NVARCHAR(256) NOT NULL COLLATE NOCASE,
    SiteId INT NOT NULL,
    UploadType INT NOT NULL,
    ContentType NVARCHAR(128) COLLATE NOCASE,
    Data BLOB NOT NULL
);

CREATE TABLE AHACReportTemplate (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name NVARCHAR(256) NOT NULL COLLATE NOCASE,
    SiteId INT NOT NULL,
    ColumnsMask INT NOT NULL DEFAULT 0,
    LogoFileId INT REFERENCES FileStorage (Id),
    UseLogo BIT NOT NULL DEFAULT 0,
    UseLocation BIT NOT NULL DEFAULT 0,
    Location NVARCHAR(512) COLLATE NOCASE,
    Description NVARCHAR(1024) COLLATE NOCASE
);

-- Audit (helper AUDIT): the certificate each site signs with, and the schedules that the audit
-- log filters of enterprise schedules look up.
CREATE TABLE SiteCertificate (
    SiteId INT PRIMARY KEY,
    Thumbprint NVARCHAR(64) NOT NULL COLLATE NOCASE
);

CREATE TABLE EnterpriseSchedule (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteId INT NOT NULL REFERENCES Site (Id),
    Name NVARCHAR(256) NOT NULL DEFAULT '' COLLATE NOCASE,
    DataType INT,
    CleanupEnabled BIT NOT NULL DEFAULT 0,
    CleanupDaysDormant INT NOT NULL DEFAULT 0,
    CleanupTime NVARCHAR(16),
    Currency NVARCHAR(16),
    MinuteIncrement INT NOT NULL DEFAULT 1,
    ApprovalRequired BIT NOT NULL DEFAULT 0,
    Colours NTEXT,
    DefaultColours NTEXT,
    AutoCalculateType INT,
    StateValues NTEXT
);

CREATE TABLE Schedule (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SystemId INT REFERENCES Systems (Id),
    ScheduleBacnetMne NVARCHAR(256) COLLATE NOCASE,
    Label NVARCHAR(256) COLLATE NOCASE
);

CREATE TABLE ScheduleTree (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ScheduleId INT NOT NULL REFERENCES Schedule (Id),
    EnterpriseScheduleId INT NOT NULL REFERENCES EnterpriseSchedule (Id),
    ParentId INT,
    Rate REAL NOT NULL DEFAULT 0
);

-- Alarm notification rules (area admincontent): which alarms of a site are mailed, when, and to whom.
CREATE TABLE AlarmNotificationRule (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SiteId INT NOT NULL,
    Days TINYINT NOT NULL DEFAULT 0,
    AllSystems BIT NOT NULL DEFAULT 1,
    EnableHTML BIT NOT NULL DEFAULT 0
);

CREATE TABLE AlarmTypeRule (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AlarmNotificationRuleId INT NOT NULL REFERENCES AlarmNotificationRule (Id),
    AlarmType INT NOT NULL
);

CREATE TABLE AlarmRuleSystem (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AlarmNotificationRuleId INT NOT NULL REFERENCES AlarmNotificationRule (Id),
    SystemId INT NOT NULL
);

CREATE TABLE UserAlarmRule (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AlarmNotificationRuleId INT NOT NULL REFERENCES AlarmNotificationRule (Id),
    UserId INT NOT NULL
);

CREATE TABLE RoleAlarmRule (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AlarmNotificationRuleId INT NOT NULL REFERENCES AlarmNotificationRule (Id),
    RoleId INT NOT NULL
);

CREATE TABLE EmailAlarmRule (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AlarmNotificationRuleId INT NOT NULL REFERENCES AlarmNotificationRule (Id),
    Email NVARCHAR(320) NOT NULL COLLATE NOCASE
);

-- Enterprise schedules (area admincontent): events on schedules with their times and values, the
-- queue of schedules to write to their controllers, schedules in blocks, and who may change which
-- schedule.
CREATE TABLE Event (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    OriginatingScheduleId INT,
    EnterpriseScheduleId INT NOT NULL DEFAULT 0,
    Name NVARCHAR(256) COLLATE NOCASE,
    StartDate NVARCHAR(10),
    EndDate NVARCHAR(10),
    RecurrenceType INT NOT NULL DEFAULT 0,
    Days NVARCHAR(16),
    Priority INT NOT NULL DEFAULT 16,
    GroupId INT
);

CREATE TABLE ScheduleEvent (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ScheduleId INT NOT NULL REFERENCES Schedule (Id),
    EventId INT NOT NULL REFERENCES Event (Id)
);

CREATE TABLE EventTimeValue (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EventId INT NOT NULL REFERENCES Event (Id),
    Time NVARCHAR(32),
    Value NVARCHAR(256)
);

CREATE TABLE EnterpriseScheduleQueue (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ScheduleId INT NOT NULL REFERENCES Schedule (Id),
    Status INT NOT NULL DEFAULT 202,
    Error NTEXT,
    BACNetErrorClass INT,
    BACNetErrorCode INT
);

CREATE TABLE ScheduleBlockMap (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    BlockId INT NOT NULL,
    ScheduleId INT NOT NULL REFERENCES Schedule (Id)
);

CREATE TABLE UserSchedulePermission (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserId INT NOT NULL REFERENCES Users (Id),
    ScheduleId INT NOT NULL REFERENCES Schedule (Id)
);

CREATE TABLE RoleSchedulePermission (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    RoleId INT NOT NULL REFERENCES Role (Id),
    ScheduleId INT NOT NULL REFERENCES Schedule (Id)
);

-- Programs (area programs): the program editor's preferences and colours of each user (colour
-- row 1 holds the defaults), and the points each user watches in a program of a system.
CREATE TABLE ProgramColour (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Normal INT NOT NULL,
    Comments INT NOT NULL,
    Statements INT NOT NULL,
    Functions INT NOT NULL,
    LineNumbers INT NOT NULL,
    AlarmText INT NOT NULL,
    Inputs INT NOT NULL,
    Outputs INT NOT NULL,
    ValuesAndArrays INT NOT NULL,
    OtherObjects INT NOT NULL,
    Background INT NOT NULL,
    PresentValues INT NOT NULL
);

INSERT INTO ProgramColour (Id, Normal, Comments, Statements, Functions, LineNumbers, AlarmText, Inputs, Outputs, ValuesAndArrays, OtherObjects, Background, PresentValues)
VALUES (1, 0, 32768, 255, 8388736, 8421504, 16711680, 32896, 8388608, 128, 8421376, 16777215, 16744448);

CREATE TABLE ProgramPreference (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserId INT NOT NULL UNIQUE REFERENCES Users (Id),
    FontSize INT NOT NULL,
    FontStyleMask INT NOT NULL DEFAULT 0,
    ColourPreferenceId INT NOT NULL REFERENCES ProgramColour (Id),
    AutoComplete BIT NOT NULL DEFAULT 1,
    SyntaxHighlighting BIT NOT NULL DEFAULT 1
);

CREATE TABLE CBASWatchPoint (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SystemId INT NOT NULL REFERENCES Systems (Id),
    UserId INT NOT NULL REFERENCES Users (Id),
    ProgramMnemonic NVARCHAR(64) NOT NULL COLLATE NOCASE,
    PointMnemonic NVARCHAR(256) NOT NULL COLLATE NOCASE
);

-- Live system data (area live): the panel files of the systems' devices.
CREATE TABLE SavedPanelFile (
    SystemId INT NOT NULL REFERENCES Systems (Id),
    Device INT NOT NULL,
    Filename NVARCHAR(256) NOT NULL,
    Saved DATETIME,
    PRIMARY KEY (SystemId, Device)
);

CREATE TABLE PanelFileLoggedResult (
    SystemId INT PRIMARY KEY REFERENCES Systems (Id),
    Result NTEXT NOT NULL
);

CREATE TABLE AutoNetworkBackupPreference (
    SystemId INT PRIMARY KEY REFERENCES Systems (Id),
    FilenamePrefix NVARCHAR(256),
    Enabled BIT NOT NULL DEFAULT 0,
    Type INT NOT NULL DEFAULT 0,
    DayOfWeek INT NOT NULL DEFAULT 0,
    DayOfMonth INT NOT NULL DEFAULT 0,
    Time BIGINT NOT NULL DEFAULT 0
);

-- Enterprise schedules (area programs): the blocks an event was made for, and the after-hours
-- requests that events of a schedule or of a block make.
CREATE TABLE EventBlockMap (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EventId INT NOT NULL REFERENCES Event (Id),
    BlockId INT NOT NULL
);

CREATE TABLE AHACRequest (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EventId INT NOT NULL REFERENCES Event (Id),
    ScheduleId INT NOT NULL,
    EnterpriseScheduleId INT NOT NULL,
    UserId INT,
    UserName NVARCHAR(256) COLLATE NOCASE,
    RequestTime DATETIME NOT NULL,
    Status INT NOT NULL DEFAULT 0,
    Url NVARCHAR(1024),
    RejectReason NVARCHAR(1024),
    Shown BIT NOT NULL DEFAULT 1
);

-- Live system data (area live): the blocks of enterprise schedules and the blocks inside them.
CREATE TABLE Block (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EnterpriseScheduleId INT NOT NULL REFERENCES EnterpriseSchedule (Id),
    BlockName NVARCHAR(256) NOT NULL COLLATE NOCASE
);

CREATE TABLE HierarchicalBlockMap (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ParentBlockId INT NOT NULL REFERENCES Block (Id),
    ChildBlockId INT REFERENCES Block (Id)
);
