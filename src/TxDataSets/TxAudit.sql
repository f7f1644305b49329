-- The audit rows of write transactions, written by TxAudit.InsertAuditRows.
CREATE TABLE BXAUDIT (
    ID INTEGER PRIMARY KEY,
    TransactionName NVARCHAR(100),
    TransactionType NVARCHAR(20),
    UserName NVARCHAR(50),
    CreateDate DATETIME,
    MessageType NVARCHAR(20),
    MessageTable NVARCHAR(50),
    StatementId NVARCHAR(50),
    Statement NTEXT,
    CallChain NTEXT
);
