-- The example company: a user table of rooms, the stand-in's currency tables,
-- employees, and the user-field metadata (CUFD) with its valid values (UFD1).
CREATE TABLE [@BXROOM] (
    Code NVARCHAR(50) PRIMARY KEY,
    Name NVARCHAR(100),
    U_Floor INTEGER,
    U_Rate NUMERIC(19,6),
    U_CleanedOn DATETIME,
    U_CheckIn TIME
);
CREATE TABLE OADM (MainCurncy NVARCHAR(3), SysCurrncy NVARCHAR(3), DirectRate NVARCHAR(1));
INSERT INTO OADM VALUES ('EUR', 'USD', 'Y');
CREATE TABLE ORTT (Currency NVARCHAR(3), RateDate DATETIME, Rate REAL);
INSERT INTO ORTT VALUES ('USD', '2026-12-01 00:00:00', 0.95);
INSERT INTO ORTT VALUES ('CHF', '2026-12-01 00:00:00', 1.05);
CREATE TABLE OHEM (empID INTEGER PRIMARY KEY, firstName NVARCHAR(50), lastName NVARCHAR(50), picture NVARCHAR(200));
INSERT INTO OHEM VALUES (1, 'Jan', 'Novak', 'novak.jpg');
CREATE TABLE CUFD (TableID NVARCHAR(20), FieldID INTEGER, AliasID NVARCHAR(50), Descr NVARCHAR(100));
INSERT INTO CUFD VALUES ('@BXROOM', 0, 'Floor', 'Floor');
INSERT INTO CUFD VALUES ('@BXROOM', 1, 'Rate', 'Rate');
CREATE TABLE UFD1 (TableID NVARCHAR(20), FieldID INTEGER, IndexID INTEGER, FldValue NVARCHAR(254), Descr NVARCHAR(100));
INSERT INTO UFD1 VALUES ('@BXROOM', 0, 0, '1', 'Ground floor');
INSERT INTO UFD1 VALUES ('@BXROOM', 0, 1, '2', 'First floor');
