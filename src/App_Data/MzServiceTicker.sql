-- MzServiceTicker schema (SQLite): one table an entity, one column a property.
-- Applied by PersistanceHandlerHelper.Initializer() when the database has no tables yet.
-- Dates are text 'yyyy-MM-dd HH:mm:ss'; booleans and enums are integers.
-- Links and tickets go with their user or contract (the managers turn foreign keys on).

CREATE TABLE "Enterprise" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "EIN" TEXT, "Name" TEXT, "Description" TEXT, "Enabled" INTEGER NOT NULL DEFAULT 0,
    "CreatedBy" TEXT, "CreateDateTime" TEXT, "LastChangedBy" TEXT, "LastChangeDateTime" TEXT
);

CREATE TABLE "User" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Username" TEXT, "Password" TEXT, "Name" TEXT, "Description" TEXT, "Email" TEXT,
    "PhoneNumber1" TEXT, "PhoneNumber2" TEXT,
    "IsAdmin" INTEGER NOT NULL DEFAULT 0, "IsTicketAdmin" INTEGER NOT NULL DEFAULT 0, "IsTicketWorker" INTEGER NOT NULL DEFAULT 0,
    "LastLogon" TEXT, "LastPasswordChange" TEXT, "PasswordExpired" INTEGER NOT NULL DEFAULT 0, "Enabled" INTEGER NOT NULL DEFAULT 0,
    "EnterpriseId" INTEGER NOT NULL,
    "CreatedBy" TEXT, "CreateDateTime" TEXT, "LastChangedBy" TEXT, "LastChangeDateTime" TEXT
);

CREATE TABLE "Contract" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Name" TEXT, "Description" TEXT, "Code" TEXT, "EnterpriseId" INTEGER NOT NULL,
    "CreatedBy" TEXT, "CreateDateTime" TEXT, "LastChangedBy" TEXT, "LastChangeDateTime" TEXT
);

CREATE TABLE "UserContract" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "UserId" INTEGER NOT NULL REFERENCES "User" ("Id") ON DELETE CASCADE,
    "ContractId" INTEGER NOT NULL REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    "CreatedBy" TEXT, "CreateDateTime" TEXT, "LastChangedBy" TEXT, "LastChangeDateTime" TEXT
);

CREATE TABLE "Ticket" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Code" TEXT, "Priority" INTEGER NOT NULL DEFAULT 0, "Status" INTEGER NOT NULL DEFAULT 0,
    "CustomerBranch" TEXT, "CustomerBranchName" TEXT, "TicketDescription" TEXT,
    "TicketOpenDateTime" TEXT, "TicketDueDateTime" TEXT, "ServiceStartDateTime" TEXT, "ServiceEndDateTime" TEXT,
    "TicketComments" TEXT, "ServiceComments" TEXT,
    "UserId" INTEGER NOT NULL REFERENCES "User" ("Id") ON DELETE CASCADE,
    "ContractId" INTEGER NOT NULL REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    "EnterpriseId" INTEGER NOT NULL,
    "CreatedBy" TEXT, "CreateDateTime" TEXT, "LastChangedBy" TEXT, "LastChangeDateTime" TEXT
);

CREATE TABLE "License" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Code" TEXT,
    "CreatedBy" TEXT, "CreateDateTime" TEXT, "LastChangedBy" TEXT, "LastChangeDateTime" TEXT
);

CREATE TABLE "Log" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "DateTime" TEXT, "LogType" INTEGER NOT NULL, "Severity" INTEGER NOT NULL DEFAULT 0,
    "Source" TEXT, "Username" TEXT, "Message" TEXT
);

-- Written by the RFID readers (devices outside this program)
CREATE TABLE "Track" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "TrackDateTime" TEXT, "RfidTagSerial" TEXT, "TrackedAssetId" INTEGER NOT NULL, "RfidCollPointId" INTEGER NOT NULL
);

-- Seed: one enterprise and its administrator, so that the first sign-in is possible (user admin, password admin)
INSERT INTO "Enterprise" ("EIN", "Name", "Description", "Enabled", "CreatedBy", "CreateDateTime")
VALUES ('00000000000100', 'MzServiceTicker', 'Empresa inicial', 1, 'MzServiceTicker', datetime('now', 'localtime'));

INSERT INTO "User" ("Username", "Password", "Name", "Description", "Email", "PhoneNumber1", "PhoneNumber2",
    "IsAdmin", "IsTicketAdmin", "IsTicketWorker", "LastPasswordChange", "PasswordExpired", "Enabled", "EnterpriseId", "CreatedBy", "CreateDateTime")
VALUES ('admin', '8C6976E5B5410415BDE908BD4DEE15DFB167A9C873FC4BB8A81F6F2AB448A918', 'Administrador', '', '', '', '',
    1, 1, 1, datetime('now', 'localtime'), 0, 1, 1, 'MzServiceTicker', datetime('now', 'localtime'));
