-- The tyre-scanning app's database. Dates are ISO text and compared as text; Guids are lower-case
-- text; enums and flags are integers.
CREATE TABLE Event (
    EventId INTEGER PRIMARY KEY AUTOINCREMENT,
    AccountId INTEGER NOT NULL DEFAULT 0,
    TmsEventId INTEGER NOT NULL DEFAULT 0,
    EventName TEXT,
    EventDate TEXT,
    EventVenue TEXT,
    IsCurrentEvent INTEGER NOT NULL DEFAULT 0,
    WasImported INTEGER NOT NULL DEFAULT 0,
    EventState INTEGER NOT NULL DEFAULT 0,
    CanDelete INTEGER NOT NULL DEFAULT 1
);
CREATE INDEX IX_Event_TmsEventId ON Event (TmsEventId);

CREATE TABLE RaceClass (
    RaceClassId INTEGER PRIMARY KEY AUTOINCREMENT,
    RaceClassCode TEXT,
    RaceClassName TEXT
);

CREATE TABLE Competitor (
    CompetitorId INTEGER PRIMARY KEY AUTOINCREMENT,
    EventId INTEGER NOT NULL,
    RaceClassId INTEGER NOT NULL,
    TmsCompetitorId INTEGER NOT NULL DEFAULT 0,
    TmsHash INTEGER NOT NULL DEFAULT 0,
    OmsPrivenexId INTEGER,
    OmsCustomerId INTEGER,
    Name TEXT,
    Number TEXT,
    LicenceNumber TEXT,
    Nationality TEXT,
    PassBarcode TEXT,
    IsRacing INTEGER NOT NULL DEFAULT 1,
    IsMember INTEGER NOT NULL DEFAULT 0,
    LastUpdate TEXT
);
CREATE INDEX IX_Competitor_EventId ON Competitor (EventId, RaceClassId);

CREATE TABLE AccountTyreHistory (
    TyreHistoryId TEXT NOT NULL PRIMARY KEY,
    DeviceId TEXT,
    CreatedTimestamp TEXT,
    LastUpdate TEXT,
    TmsEventId INTEGER NOT NULL DEFAULT 0,
    TmsCompetitorId INTEGER NOT NULL DEFAULT 0,
    OmsCustomerId INTEGER NOT NULL DEFAULT 0,
    CompetitorId INTEGER NOT NULL DEFAULT 0,
    MappedCompetitorId INTEGER NOT NULL DEFAULT 0,
    ItemType INTEGER NOT NULL DEFAULT 1,
    Barcode TEXT,
    ClassCode TEXT,
    CompetitorName TEXT,
    LicenceNumber TEXT,
    TyreType INTEGER NOT NULL DEFAULT 0,
    Restricted INTEGER NOT NULL DEFAULT 0,
    RestrictionGroupId INTEGER,
    Unregistered INTEGER NOT NULL DEFAULT 0,
    UnregisteredTimestamp TEXT
);
CREATE INDEX IX_AccountTyreHistory_CompetitorId ON AccountTyreHistory (CompetitorId);
CREATE INDEX IX_AccountTyreHistory_Barcode ON AccountTyreHistory (Barcode);

CREATE TABLE TyreHistory (
    TyreHistoryId TEXT NOT NULL PRIMARY KEY,
    TmsEventId INTEGER NOT NULL DEFAULT 0,
    Barcode TEXT,
    ClassCode TEXT,
    CompetitorName TEXT,
    LicenceNumber TEXT,
    OmsCustomerId INTEGER NOT NULL DEFAULT 0,
    TyreType INTEGER NOT NULL DEFAULT 0,
    ItemType INTEGER NOT NULL DEFAULT 1,
    LastUpdate TEXT,
    Unregistered INTEGER NOT NULL DEFAULT 0
);
CREATE INDEX IX_TyreHistory_Barcode ON TyreHistory (Barcode);

CREATE TABLE EventClassSettings (
    EventClassSettingsId INTEGER PRIMARY KEY AUTOINCREMENT,
    EventId INTEGER NOT NULL,
    RaceClassId INTEGER NOT NULL,
    IsRacing INTEGER NOT NULL DEFAULT 0,
    RestrictionGroupId INTEGER,
    RestrictTyres INTEGER NOT NULL DEFAULT 0,
    RequireTyreType INTEGER NOT NULL DEFAULT 0,
    RecordWetTyres INTEGER NOT NULL DEFAULT 0,
    RecordPracticeTyres INTEGER NOT NULL DEFAULT 0,
    SlickTyreWarningThreshold INTEGER NOT NULL DEFAULT 0,
    WetTyreWarningThreshold INTEGER NOT NULL DEFAULT 0,
    PracticeTyreWarningThreshold INTEGER NOT NULL DEFAULT 0,
    MaxTyresPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxFrontsPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxRearsPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxWetTyresPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxWetFrontsPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxWetRearsPerChamp INTEGER NOT NULL DEFAULT 0
);
CREATE INDEX IX_EventClassSettings_EventId ON EventClassSettings (EventId, RaceClassId);

CREATE TABLE AppClassSettings (
    RaceClassId INTEGER NOT NULL PRIMARY KEY,
    RestrictTyres INTEGER NOT NULL DEFAULT 0,
    RequireTyreType INTEGER NOT NULL DEFAULT 0,
    RecordWetTyres INTEGER NOT NULL DEFAULT 0,
    RecordPracticeTyres INTEGER NOT NULL DEFAULT 0,
    SlickTyreWarningThreshold INTEGER NOT NULL DEFAULT 0,
    WetTyreWarningThreshold INTEGER NOT NULL DEFAULT 0,
    PracticeTyreWarningThreshold INTEGER NOT NULL DEFAULT 0,
    MaxTyresPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxFrontsPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxRearsPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxWetTyresPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxWetFrontsPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxWetRearsPerChamp INTEGER NOT NULL DEFAULT 0
);

-- One row, id 1. The column order matters: the id and the OMS columns first, then the limits,
-- which are read into their own object.
CREATE TABLE AppSettings (
    AppSettingsId INTEGER PRIMARY KEY,
    ImportUrl TEXT,
    ImportToken TEXT,
    RestrictTyres INTEGER NOT NULL DEFAULT 0,
    RequireTyreType INTEGER NOT NULL DEFAULT 0,
    RecordWetTyres INTEGER NOT NULL DEFAULT 0,
    RecordPracticeTyres INTEGER NOT NULL DEFAULT 0,
    SlickTyreWarningThreshold INTEGER NOT NULL DEFAULT 0,
    WetTyreWarningThreshold INTEGER NOT NULL DEFAULT 0,
    PracticeTyreWarningThreshold INTEGER NOT NULL DEFAULT 0,
    MaxTyresPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxFrontsPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxRearsPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxWetTyresPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxWetFrontsPerChamp INTEGER NOT NULL DEFAULT 0,
    MaxWetRearsPerChamp INTEGER NOT NULL DEFAULT 0,
    MemberOnlyLimits INTEGER NOT NULL DEFAULT 0
);
INSERT INTO AppSettings (AppSettingsId, ImportUrl, ImportToken) VALUES (1, '', '');

-- One row per item type (1 tyre, 2 chassis, 3 engine, 4 scrutineering card); saving settings
-- only updates these rows.
CREATE TABLE AppItemSettings (
    ItemSettingType INTEGER PRIMARY KEY,
    IsEnabled INTEGER NOT NULL DEFAULT 0,
    BarcodeFormat TEXT
);
INSERT INTO AppItemSettings (ItemSettingType, IsEnabled, BarcodeFormat) VALUES (1, 1, '');
INSERT INTO AppItemSettings (ItemSettingType, IsEnabled, BarcodeFormat) VALUES (2, 0, '');
INSERT INTO AppItemSettings (ItemSettingType, IsEnabled, BarcodeFormat) VALUES (3, 0, '');
INSERT INTO AppItemSettings (ItemSettingType, IsEnabled, BarcodeFormat) VALUES (4, 0, '');

CREATE TABLE Scanner (
    ScannerId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT,
    DeviceId TEXT,
    Created TEXT,
    LastConnected TEXT
);

-- ScannerId holds the scanner's device id.
CREATE TABLE ScanLog (
    ScanLogId TEXT NOT NULL PRIMARY KEY,
    Barcode TEXT,
    ScanType TEXT,
    CompetitorClassAndNumber TEXT,
    CompetitorName TEXT,
    ScanTime TEXT,
    ScannerId TEXT
);

-- The OMS upload queue. Status: 1 queued, 2 processing, 3 complete, 4 failed, 5 aborted.
CREATE TABLE TmsMessage (
    Id TEXT NOT NULL PRIMARY KEY,
    Uri TEXT,
    Body TEXT,
    Method TEXT,
    MessageType INTEGER NOT NULL DEFAULT 0,
    Status INTEGER NOT NULL DEFAULT 1,
    QueuedTime TEXT,
    LastUploadAttempt TEXT,
    UploadCompleted TEXT,
    NumberOfAttempts INTEGER NOT NULL DEFAULT 0,
    WebStatus TEXT,
    LastError TEXT
);
CREATE INDEX IX_TmsMessage_Status ON TmsMessage (Status);
