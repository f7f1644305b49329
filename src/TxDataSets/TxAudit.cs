using System;
using System.Collections.Generic;

using BxDALInterfaces;
using BxLibCore;

namespace TxDataSets
{
    /// <summary>
    /// The audit of a write transaction: its statements are kept as rows and written into BXAUDIT
    /// (see TxAudit.sql) inside the transaction, so they are committed or rolled back with it.
    /// </summary>
    public class TxAudit
    {
        private class AuditRow
        {
            public string Id, Statement, CallChain, MessageTable;
            public TxDataSet.VVMessageTypeEnum MessageType;
            public DateTime Created;
        }

        private BxIDALTransaction myTransaction;
        private BxDBConnectionParams myConnectionParams;
        private string myUserName;
        private string myTransactionName;
        private string myTransactionType;
        private List<AuditRow> myRows = new List<AuditRow>();

        /// <summary>
        /// A null userName audits the UserName of the connection parameters.
        /// </summary>
        public TxAudit(BxIDALTransaction tx, BxDBConnectionParams connectionParams, string userName, string transactionName, string transactionType)
        {
            myTransaction = tx;
            myConnectionParams = connectionParams;
            myUserName = userName ?? connectionParams.UserName;
            myTransactionName = transactionName;
            myTransactionType = transactionType;
        }

        public void AddAuditRowToInsert(string sql, string callChain)
        {
            AddAuditRowToInsert(sql, callChain, TxDataSet.VVMessageTypeEnum.dsvmtSQL, null);
        }

        public void AddAuditRowToInsert(string sql, string callChain, TxDataSet.VVMessageTypeEnum messageType, string messageTable)
        {
            AddRow(null, sql, messageType, messageTable, callChain);
        }

        public void AddCustomAuditRowToInsert(string id, string statement, TxDataSet.VVMessageTypeEnum statementType, string callChain)
        {
            AddRow(id, statement, statementType, null, callChain);
        }

        private void AddRow(string id, string statement, TxDataSet.VVMessageTypeEnum messageType, string messageTable, string callChain)
        {
            myRows.Add(new AuditRow
            {
                Id = id, Statement = statement, MessageType = messageType, MessageTable = messageTable,
                CallChain = callChain, Created = myConnectionParams.GetDateTimeNow()
            });
        }

        /// <summary>
        /// Writes the pending rows through the transaction and empties the list. The audit's own
        /// INSERTs pass through the audited recordset too; they are dropped, so they do not feed
        /// the audit.
        /// </summary>
        public void InsertAuditRows(string companyDB)
        {
            List<AuditRow> rows = myRows;
            myRows = new List<AuditRow>();
            foreach (AuditRow r in rows)
            {
                string sql = "INSERT INTO BXAUDIT (TransactionName, TransactionType, UserName, CreateDate, MessageType, MessageTable, StatementId, Statement, CallChain) VALUES ("
                    + BxCoreUtility.ToSQLString(myTransactionName) + ", " + BxCoreUtility.ToSQLString(myTransactionType) + ", "
                    + BxCoreUtility.ToSQLString(myUserName) + ", " + BxCoreUtility.ToSQLLiteral(r.Created) + ", "
                    + BxCoreUtility.ToSQLString(r.MessageType.ToString()) + ", " + BxCoreUtility.ToSQLString(r.MessageTable) + ", "
                    + BxCoreUtility.ToSQLString(r.Id) + ", " + BxCoreUtility.ToSQLString(r.Statement) + ", "
                    + BxCoreUtility.ToSQLString(r.CallChain) + ")";
                using (myTransaction.GetRecordset(sql)) { }
            }
            myRows.Clear();
        }
    }
}
