-- Tables MirPlugin reads and writes (SQLite). Create a database with:
--   sqlite3 mirplugin.db < db/schema.sql

-- SQL resources named by the script commands ($s_get_int, $s_gets_str, $s_execute, ...)
CREATE TABLE IF NOT EXISTS ResourceCache (Key TEXT PRIMARY KEY, Resource TEXT, File TEXT, Cache INT DEFAULT 0, Len INT DEFAULT 0, Type INT DEFAULT 0);

-- Points ($pa_*)
CREATE TABLE IF NOT EXISTS PointType (ID INTEGER PRIMARY KEY, Name TEXT, SystemName TEXT, isSavePointAudit INT DEFAULT 0, GotoStr TEXT);
CREATE TABLE IF NOT EXISTS PointService (ID INTEGER PRIMARY KEY, Name TEXT, TypeID INT, Calculation DECIMAL(15,2) DEFAULT 1);
CREATE TABLE IF NOT EXISTS Account (ID INTEGER PRIMARY KEY AUTOINCREMENT, TypeID INT, AccountID TEXT, Balance DECIMAL(15,2) DEFAULT 0, UpdateOn DATETIME, UNIQUE(TypeID, AccountID));
CREATE TABLE IF NOT EXISTS PointAudit (ID INTEGER PRIMARY KEY AUTOINCREMENT, ServiceID INT, TypeID INT, AccountID TEXT, Balance DECIMAL(15,2), CreatedOn DATETIME);
CREATE TABLE IF NOT EXISTS PointAuditLog (ID INTEGER PRIMARY KEY AUTOINCREMENT, ServiceID INT, TypeID INT, AccountID TEXT, Balance DECIMAL(15,2), CreatedOn DATETIME);

-- Treasure box ($box_open)
CREATE TABLE IF NOT EXISTS stditems (idx INTEGER PRIMARY KEY, name TEXT);
CREATE TABLE IF NOT EXISTS treasureBox (idx INT, type INT, srcIdx INT, count INT DEFAULT 1, probability DECIMAL(15,2) DEFAULT 0, luck INT DEFAULT 0, fail INT DEFAULT 0, sort INT DEFAULT 0);

-- Attributes
CREATE TABLE IF NOT EXISTS BossAttributes (name TEXT PRIMARY KEY, isactive INT DEFAULT 1);
CREATE TABLE IF NOT EXISTS AttributePositions (id INTEGER PRIMARY KEY, eType INT, attroffset INT, currentAttrOffset INT DEFAULT 0, dataType INT DEFAULT 4, HandleOffset INT DEFAULT 0, isactive INT DEFAULT 1);
CREATE TABLE IF NOT EXISTS AttributeIdxDetail (ID INT, Type INT, Value DECIMAL(15,2), ValueType INT DEFAULT 0, isactive INT DEFAULT 1);
CREATE TABLE IF NOT EXISTS AttributeCustomMap (id INT, MapID INT, isactive INT DEFAULT 1);
CREATE TABLE IF NOT EXISTS AttributeEventDetail (id INTEGER PRIMARY KEY, Event TEXT, isactive INT DEFAULT 1);
CREATE TABLE IF NOT EXISTS MonsterAttribute (monName VARCHAR(20) NOT NULL, type INT NOT NULL, attrType INT, valueType INT, value DECIMAL(15,2), PRIMARY KEY (monName, type, attrType, valueType));

-- SQL values ($sv_*): the table name is the command's first parameter
CREATE TABLE IF NOT EXISTS sv_values (userName TEXT, type TEXT, key TEXT, value TEXT, PRIMARY KEY (userName, type, key));
