/*
 * Wraps one DI API Company connection as a unit of work. Start opens a DI transaction unless the
 * transaction is read-only, Commit and Rollback end it through EndTransaction, and Dispose rolls
 * back anything left open. Row edits, queries and user-table updates are forwarded to a lazily
 * built DAL module, which is always passed this transaction so it works inside it. When
 * InitializeAudit enables auditing, logged statements are buffered in a TxAudit object and written
 * when the transaction ends. The expected order is InitializeAudit, Start, the work, then Commit
 * or Rollback; InUse blocks a second Start until the end, and ThrowExceptionOnError can make a
 * later Commit throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using SAPbobsCOM;

using BxLibCore;

using BxDALInterfaces;
using TxDataSets;

namespace BxDALforSBODIAPI
{
    /// <summary>
    /// DI Transaction
    /// There will be only one instance of this class per running instance of the Hotel Application.
    /// (Except in the manager there may be more per instance of the Hotel application.)
    /// </summary>
    public class BxSBODITransaction : BxISBODITransaction, BxIDALTransaction, IDisposable
    {
        public virtual BxIDALModule DALModule
        {
            get
            {
                // The module is created on first access from the connection params current at that
                // moment; later changes to myDBConnectionParams do not rebuild it.
                if (myDALModule == null)
                    myDALModule = new BxSBODIDALModule(myDBConnectionParams);

                return myDALModule;
            }
        }

        public DR GetByKey<DR>(BxIDataSet dset, String key) where DR : DataRow
        {
            throw new Exception("Not implemented");
        }

        public DataRow GetByKey(DataRow row)
        {
            throw new Exception("Not implemented");
        }

        public int ApplyDataTableChanges(DataTable dataTable)
        {
            throw new Exception("Not implemented");
        }

        public int UpdateDataRow(DataRow row)
        {
            // Only BxIDataRow rows are accepted. The module is reached through a cast to
            // BxSBODIDALModule, so a DALModule override that returns another type fails at this
            // point. The result is always 1, not a count of affected rows.
            if (!(row is BxIDataRow))
                throw new Exception("UpdateDataRow only available for BxIDataRow!");

            ((BxSBODIDALModule)DALModule).UpdateDataRow(this, row.Table, (BxIDataRow)row);

            return 1;
        }

        public int RemoveDataRow(DataRow row)
        {
            if (!(row is BxIDataRow))
                throw new Exception("UpdateDataRow only available for BxIDataRow!");

            ((BxSBODIDALModule)DALModule).RemoveDataRow(this, row.Table, (BxIDataRow)row);

            return 1;
        }

        public int InsertDataRow(DataRow row)
        {
            if (!(row is BxIDataRow))
                throw new Exception("UpdateDataRow only available for BxIDataRow!");

            ((BxSBODIDALModule)DALModule).InsertDataRow(this, row.Table, (BxIDataRow)row);

            return 1;
        }

        public void UpdateDataRows(DataRow[] rows)
        {
            // Rows are processed in array order. The first exception stops the loop, and the
            // earlier rows stay applied within the open transaction.
            foreach (DataRow row in rows)
            {
                UpdateDataRow(row);
            }
        }

        public void InsertDataRows(DataRow[] rows)
        {
            foreach (DataRow row in rows)
            {
                InsertDataRow(row);
            }
        }

        private List<SqlError> myInfoMessages = new List<SqlError>();
        
        public IList<SqlError> ExecuteSQLFileInThisTransaction(string file, params string[] args)
        {
            throw new Exception("Not implemented");
        }
        
        public IList<SqlError> ExecuteSQLFileInThisTransaction(string file, bool rollbackOnErrorMessageOutput, params string[] args)
        {
            throw new Exception("Not implemented");
        }

        public IList<SqlError> ExecuteSQLFileInThisTransactionwithTimeout(string file, int timeOut, params string[] args)
        {
            throw new Exception("Not implemented");
        }

        public IList<SqlError> ExecuteSQLFileInThisTransactionwithTimeout(string file, int timeOut, bool rollbackOnErrorMessageOutput, params string[] args)
        {
            throw new Exception("Not implemented");
        }

        public List<SqlError> InfoMessages
        {
            get { return myInfoMessages; }
        }

        public void ClearInfoMessages()
        {
            // The list is replaced rather than emptied, so a reference obtained earlier through
            // InfoMessages keeps its old contents.
            myInfoMessages = new List<SqlError>();
        }

        public virtual DT QueryDataTable<DT>(String sqlCommand) where DT : DataTable, new()
        {
            return DALModule.QueryDataTable<DT>(this, sqlCommand);
        }

        public virtual DT QueryDataTable<DT>(string sqlCommand, int timeoutInSeconds) where DT : DataTable, new()
        {
            return DALModule.QueryDataTable<DT>(this, sqlCommand, timeoutInSeconds);
        }

        public virtual DT QueryDataTable<DT>(String filter, String orderBy) where DT : DataTable, new()
        {
            return DALModule.QueryDataTable<DT>(this, filter, orderBy);
        }

        public virtual DT QueryDataTable<DT>(String filter, String orderBy, int top) where DT : DataTable, new()
        {
            return DALModule.QueryDataTable<DT>(this, filter, orderBy, top);
        }

        public virtual DT QueryDataTable<DT>(String filter, String orderBy, Boolean withNoLock) where DT : DataTable, new()
        {
            return DALModule.QueryDataTable<DT>(this, filter, orderBy, withNoLock);
        }

        public virtual DT QueryDataTable<DT>(String filter, String orderBy, int top, int timeoutInSeconds) where DT : DataTable, new()
        {
            return DALModule.QueryDataTable<DT>(this, filter, orderBy, top, timeoutInSeconds);
        }

        public virtual void UpdateUserTable<DT>(DT dt) where DT : DataTable
        {
            DALModule.UpdateUserTable<DT>(this, dt);
        }

        public virtual void UpdateUserFieldsInSBOTable<DT>(DT dt, params DataColumn[] pkColumns) where DT : DataTable
        {
            DALModule.UpdateUserFieldsInSBOTable<DT>(this, dt, pkColumns);
        }

        public virtual void DeleteUserTable<DT>(DT dt) where DT : DataTable, BxLibCore.BxIUserTable
        {
            DALModule.DeleteUserTable<DT>(this, dt);
        }
        public TxISQLRecordset GetRecordset(String sql)
        {
            return new BxDALSQLRecordset(this, sql);
        }

        public bool ExportImportMode
        {
            // The setter only turns the mode on; assigning false leaves the company's current
            // export type as it is.
            get { return myCompany.XmlExportType == BoXmlExportTypes.xet_ExportImportMode; }
            set { if (value) myCompany.XmlExportType = BoXmlExportTypes.xet_ExportImportMode; }
        }

        #region properties
        public SAPbobsCOM.Company Company
        {   get
            {
                // The field is null after _ForceDisconnect. From then on, every member that goes
                // through this property, including InTransaction, throws.
                if (myCompany == null)
                    throw new Exception("DICompany not connected");
                return myCompany;
            }
        }

        public bool IsReadOnly
        {	get { return myReadOnly; }
        }

        public DateTime TransactionStarted
        {	get { return myTransactionStarted; }
        }

        public DateTime TransactionFinished
        {	get { return myTransactionFinished; }
        }

        public String StartedBy
        {	get { return myStartedBy; }
        }

        public virtual void InitializeAudit(Boolean readOnly, BxDBConnectionParams dbConnectionParams, String transactionName)
        {
            myDBConnectionParams = dbConnectionParams;
            // A read-only transaction drops any existing audit object, so nothing is logged for
            // it. Otherwise an audit object that already exists is kept.
            if (!readOnly) 
                AuditEnable(dbConnectionParams, transactionName);
            else AuditDisable();
        }

        protected virtual void CommitAudit()
        {
            // EndTransaction calls this for both commit and rollback while the DI transaction is
            // still open, so the buffered rows are written before it ends.
            if (myAudit != null)
                myAudit.InsertAuditRows(myDBConnectionParams.CompanyDB);
        }

        public virtual void AuditLogSQLStatement(String sqlStatement)
        {
            if (myAudit != null)
            {
                // The call chain of the code that logged the statement is stored with it, so each
                // audit row can be traced to where it came from.
                String callChain = BxCoreUtility.GetCallChain(2);
                myAudit.AddAuditRowToInsert(sqlStatement, callChain);
            }
        }

        public virtual void AuditLogStatement(string id, string statement, TxDataSet.VVMessageTypeEnum statementType)
        {
            if (myAudit != null)
            {
                String callChain = BxCoreUtility.GetCallChain(2);   
                myAudit.AddCustomAuditRowToInsert(id, statement, statementType, callChain);
            }
        }

        public virtual void AuditLogSQLStatement(String sqlStatement, TxDataSet.VVMessageTypeEnum messageType, string messageTable)
        {
            if (myAudit != null)
            {
                String callChain = BxCoreUtility.GetCallChain(2);
                myAudit.AddAuditRowToInsert(sqlStatement, callChain, messageType, messageTable);
            }
        }

        public void AuditEnable(BxDBConnectionParams connectionParams, String transactionName)
        {
            // An audit object that already exists is kept, so the transaction name passed in a
            // repeated call is ignored.
            if (myAudit == null)
                myAudit = new TxAudit(this, connectionParams, null, transactionName, TransactionTypeShort);
        }

        public void AuditDisable()
        {
            myAudit = null;
        }

        public bool UseAudit
        { get { return myAudit != null; } }


        public static bool UseDebugWriteLine
        {   get { return myUseDebugWriteLine; }
            set { myUseDebugWriteLine = value; }
        }

        public BxDBConnectionParams DBConnectionParams
        {   get { return myDBConnectionParams; }
        }
        #endregion

        #region constructors

        public BxSBODITransaction(SAPbobsCOM.Company company, BxDBConnectionParams dbConnectionParams)
        {
            myCompany = company;
            myDBConnectionParams = dbConnectionParams;
            // The given Company object is reused and connected only if it is not already
            // connected. The other constructor builds its own connection through ConnectDICompany.
            if (!myCompany.Connected)
                myCompany.Connect();
        }

        public BxSBODITransaction(BxDBConnectionParams dbConnectionParams)
        {
            myDBConnectionParams = dbConnectionParams;
            ConnectDICompany(dbConnectionParams);
        }
        #endregion 

        #region transaction
        public String TransactionTypeShort
        {   get { return "BXPSBO"; }
        }

        protected bool IsTransactionRollBackOnly
        {	get { return myIsTransactionRollBackOnly; }
        }

        public void SetTransactionRollBackOnly()
        {	myIsTransactionRollBackOnly = true;
        }

        public virtual void Dispose()
        {
            BxCoreUtility.DebugWriteLine("Transaction " + this.GetHashCode().ToString() + " disposed."); 
            // A transaction that is still open is rolled back and reported without throwing, so an
            // exception that ends a using block reaches the caller. The connection is kept because
            // the company object is shared. A force-disconnected transaction has nothing to roll back.
            if (myCompany != null && InTransaction)
            {
                Rollback();
                /* do not disconnect */
                BxCoreUtility.LogError("Transaction not closed.");
            }
            if (myCompany != null)
            {
            }
        }

        public Boolean InTransaction
        {   get { return (Company.Connected && Company.InTransaction); }
        }

        protected virtual void ConnectDICompany(BxDBConnectionParams dbConnectionParams)
        {
            myCompany = BxUtility.ConnectDICompany(dbConnectionParams);
        }

        public bool InUse
        {   get { return myInUse; }
        }

        public void Start(BxDBConnectionParams dbConnectionParams, Boolean readOnly)
        { 
            // The checks run in order: a transaction already started through this object, then a
            // dropped connection, then a DI transaction left open elsewhere. That open transaction
            // is rolled back once, and Start throws if it is still pending.
            if (InUse) 
                throw new Exception("Company is in use by {" + myStartedBy + "}");
            if (!Company.Connected)
                throw new Exception("Company is not connected. The last starter was {" + myStartedBy + "}");
            if (Company.InTransaction)
            {
                BxCoreUtility.LogError("Transaction is pending for {" + myStartedBy + "}, trying force rollback");
                Company.EndTransaction(BoWfTransOpt.wf_RollBack);
                if (Company.InTransaction)
                    throw new Exception("Transaction still pending after retry for {" + myStartedBy + "}");
            }
            myDBConnectionParams = dbConnectionParams;
            myReadOnly = readOnly;
            // A read-only start opens no DI transaction and keeps TransactionStarted and StartedBy
            // from the previous run. It still marks the object as in use, so Commit or Rollback is
            // needed to free it.
            if (!this.IsReadOnly)
			{
               	Company.StartTransaction();
                myTransactionStarted = GetCompanyDateTime();
                myStartedBy = BxCoreUtility.GetCallChain(1);
            }
            myInUse = true;
        }

        private DateTime GetCompanyDateTime()
        {
            return GetCompanyDateTime(this);
        }

        private static DateTime GetCompanyDateTime(BxSBODITransaction tx)
        {
			// Connection params that carry a CompanyTime value, or a missing company, use the
			// params' own clock instead of asking the DI server.
			if (tx.DBConnectionParams.CompanyTime != null || tx.Company == null)
			{
				return tx.GetDateTimeNow();
			}
            else
            {
                var adjustment = DateTime.Now;
                var t = BxCoreUtility.JoinDateTimeComposite(tx.Company.GetCompanyDate(), new BxTime(tx.Company.GetCompanyTime()));
                // The server date and time are joined, and then the second and millisecond parts
                // of the local clock are added. For example, a joined 10:15:00 with a local time
                // ending in :42.300 gives 10:15:42.300.
                t = t.AddSeconds(adjustment.Second);
                return t.AddMilliseconds(adjustment.Millisecond);
            }
        }

        public DateTime GetDateTimeNow()
        {
            return DBConnectionParams.GetDateTimeNow();
        }

        public void Commit()
        {
            EndTransaction(true);
        }

        public void Rollback()
        {
            EndTransaction(false);
        }

        protected void EndTransaction(bool commit)
        {
            // This throws before any state is changed, so the transaction stays in use and open
            // until Rollback is called.
            if(commit && IsTransactionRollBackOnly)
                throw new Exception("Cannot commit a RollBack-Only Transaction");

            // This is false for read-only starts, which never opened a DI transaction; in that
            // case only the flags below are reset.
            if (Company.InTransaction)
            {
                CommitAudit();
                Company.EndTransaction(commit ? BoWfTransOpt.wf_Commit : BoWfTransOpt.wf_RollBack);
            }
            else
            {
                if (!this.IsReadOnly && !this.IsTransactionRollBackOnly)
				{

                }
            }
            // The flags are reset for both outcomes so the object can be started again. The finish
            // time is taken after the DI transaction has ended.
            myIsTransactionRollBackOnly = false;
            myReadOnly = false;			
            myTransactionFinished = GetCompanyDateTime();
            myInUse = false;
        }

        /** Forcedisconnect the Company connection. Use only in special circumstances. Use Disconnect() for normal termination of a program. */
        public void _ForceDisconnect()
        {
            // This refuses while a DI transaction is open and leaves that transaction for the
            // caller to end.
            if (InTransaction)
            {
                // Do not rollback!
                throw new Exception("Transaction not closed.");
            }

            myCompany.Disconnect();

            // Releases the COM reference and clears the field, which is why Dispose tests
            // myCompany before it reads InTransaction.
            if (System.Runtime.InteropServices.Marshal.IsComObject(myCompany)) System.Runtime.InteropServices.Marshal.ReleaseComObject(myCompany);
            myCompany = null;
        }

        /** Disconnect the Company connection. */
        public void Disconnect()
        {
            throw new Exception("Company is not allowed to disconnect");
        }

        #endregion

        #region utility
        public void ThrowExceptionOnError(int errorCode, string text)
        {
            if (errorCode != 0)
            {
                // The description is read first, before any other DI call could replace the last
                // error.
                string errorDescription = Company.GetLastErrorDescription();
                // Marks the transaction so that a later Commit throws and only Rollback can end
                // it.
                SetTransactionRollBackOnly();

                Exception ex = new Exception(text + " Error Code" + errorCode.ToString() + " Error Description:" + errorDescription);

                throw ex;
            }
        }

        #endregion

        public virtual void UpdateUserTableCustomFields(DataTable dataTable, BxUserTableCustomRowCollection customFieldRows)
        {
            throw new Exception("Not implemented yet in DI transaction");
        }

        public virtual BxUserTableCustomRowCollection QueryUserTableCustomFieldsForCodes(DataTable dtable, List<string> codes, List<string> fields)
        {
            throw new Exception("Not implemented yet in DI transaction");
        }

        #region instance data
        protected BxIDALModule myDALModule;
        protected SAPbobsCOM.Company myCompany;

        private Boolean myReadOnly;
        private DateTime myTransactionStarted;
        private DateTime myTransactionFinished;
        private String myStartedBy;

        protected TxAudit myAudit;

        protected BxDBConnectionParams myDBConnectionParams;

        private static bool myUseDebugWriteLine = true;
        private Boolean myIsTransactionRollBackOnly = false;

        private bool myInUse = false;
        #endregion

    }
}
