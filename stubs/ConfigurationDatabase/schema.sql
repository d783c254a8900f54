-- Stand-in for the host service's configuration database: the tables and columns the loader uses, as SQLite.
-- GUID columns are declared UNIQUEIDENTIFIER and hold the GUID's text; the Gemstone.Data stand-in reads them back as Guid.
BEGIN;

CREATE TABLE Node (
    ID UNIQUEIDENTIFIER PRIMARY KEY NOT NULL,
    Name TEXT NOT NULL
);

CREATE TABLE Historian (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Acronym TEXT NOT NULL
);

CREATE TABLE Protocol (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Acronym TEXT NOT NULL
);

CREATE TABLE SignalType (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Acronym TEXT NOT NULL
);

CREATE TABLE Device (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    NodeID UNIQUEIDENTIFIER NOT NULL,
    UniqueID UNIQUEIDENTIFIER NOT NULL,
    VendorDeviceID INTEGER NULL,
    HistorianID INTEGER NULL,
    Acronym TEXT NOT NULL,
    Name TEXT NULL,
    IsConcentrator INTEGER NOT NULL,
    AccessID INTEGER NOT NULL,
    ProtocolID INTEGER NULL,
    ConnectionString TEXT NULL,
    FramesPerSecond INTEGER NOT NULL,
    TimeAdjustmentTicks INTEGER NOT NULL,
    DataLossInterval REAL NOT NULL,
    AllowedParsingExceptions INTEGER NOT NULL,
    ParsingExceptionWindow REAL NOT NULL,
    DelayedConnectionInterval REAL NOT NULL,
    AllowUseOfCachedConfiguration INTEGER NOT NULL,
    AutoStartDataParsingSequence INTEGER NOT NULL,
    SkipDisableRealTimeData INTEGER NOT NULL,
    MeasurementReportingInterval INTEGER NOT NULL,
    ConnectOnDemand INTEGER NOT NULL,
    LoadOrder INTEGER NOT NULL,
    FWE INTEGER NOT NULL,
    Enabled INTEGER NOT NULL,
    CreatedOn DATETIME NOT NULL,
    CreatedBy TEXT NOT NULL,
    UpdatedOn DATETIME NOT NULL,
    UpdatedBy TEXT NOT NULL
);

CREATE TABLE Measurement (
    PointID INTEGER PRIMARY KEY AUTOINCREMENT,
    SignalID UNIQUEIDENTIFIER NOT NULL,
    HistorianID INTEGER NULL,
    DeviceID INTEGER NULL,
    PointTag TEXT NOT NULL,
    AlternateTag TEXT NULL,
    SignalTypeID INTEGER NOT NULL,
    PhasorSourceIndex INTEGER NULL,
    PhasorSourceNumber INTEGER NOT NULL,
    SignalReference TEXT NOT NULL,
    Adder REAL NOT NULL,
    Multiplier REAL NOT NULL,
    Description TEXT NULL,
    EnableOutput INTEGER NOT NULL,
    CalculationDamping INTEGER NOT NULL,
    SupressOverAlarming INTEGER NOT NULL,
    SupressPerEventAlarming INTEGER NOT NULL,
    SupressPerHourAlarming INTEGER NOT NULL,
    SupressPerDayAlarming INTEGER NOT NULL,
    SupressTimeFilteringAlarming INTEGER NOT NULL,
    SupressAlarming INTEGER NOT NULL,
    Internal INTEGER NOT NULL,
    Subscribed INTEGER NOT NULL,
    Enabled INTEGER NOT NULL,
    CreatedOn DATETIME NOT NULL,
    CreatedBy TEXT NOT NULL,
    UpdatedOn DATETIME NOT NULL,
    UpdatedBy TEXT NOT NULL
);

CREATE TABLE CustomActionAdapter (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    NodeID UNIQUEIDENTIFIER NOT NULL,
    AdapterName TEXT NOT NULL,
    AssemblyName TEXT NOT NULL,
    TypeName TEXT NOT NULL,
    ConnectionString TEXT NULL,
    LoadOrder INTEGER NOT NULL,
    Enabled INTEGER NOT NULL,
    CreatedOn DATETIME NOT NULL,
    CreatedBy TEXT NOT NULL,
    UpdatedOn DATETIME NOT NULL,
    UpdatedBy TEXT NOT NULL
);

CREATE TABLE CustomFilterAdapter (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    NodeID UNIQUEIDENTIFIER NOT NULL,
    AdapterName TEXT NOT NULL,
    AssemblyName TEXT NOT NULL,
    TypeName TEXT NOT NULL,
    ConnectionString TEXT NULL,
    LoadOrder INTEGER NOT NULL,
    Enabled INTEGER NOT NULL,
    CreatedOn DATETIME NOT NULL,
    CreatedBy TEXT NOT NULL,
    UpdatedOn DATETIME NOT NULL,
    UpdatedBy TEXT NOT NULL
);

INSERT INTO Node (ID, Name) VALUES ('e7a5235d-cb6f-4864-a96e-a8686f36e599', 'Default');
INSERT INTO Historian (Acronym) VALUES ('PPA');
INSERT INTO Protocol (Acronym) VALUES ('DNP3');
INSERT INTO SignalType (Acronym) VALUES ('ALOG'), ('DIGI'), ('CALC');

COMMIT;
