// Stand-in for the SAP Business One DI API over SQLite, written for this project's tests and
// example; not SAP's code.
using System;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;

namespace SAPbobsCOM
{
    /// <summary>
    /// A company is one SQLite file, Path.Combine(Server, CompanyDB + ".db"). Every object made by
    /// the company uses its single open connection, so all of them run inside the transaction
    /// opened by StartTransaction. User name and passwords are kept but never checked.
    /// </summary>
    public class Company
    {
        internal const int ErrConnect = -1;
        internal const int ErrNotFound = -2;
        internal const int ErrExists = -3;
        internal const int ErrDatabase = -4;

        private SqliteConnection myConnection;
        private UserTables myUserTables;
        private int myLastErrorCode;
        private string myLastErrorDescription = "";

        public string Server { get; set; }
        public string CompanyDB { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool UseTrusted { get; set; }
        public string DbUserName { get; set; }
        public string DbPassword { get; set; }
        public BoDataServerTypes DbServerType { get; set; }
        /// <summary>
        /// Callers assign a value of their own language enum; it is only kept.
        /// </summary>
        public Enum language { get; set; }
        public BoXmlExportTypes XmlExportType { get; set; }
        public string BitMapPath { get; set; }

        public bool Connected
        {
            get { return myConnection != null; }
        }

        public bool InTransaction { get; private set; }

        private string DatabasePath
        {
            get { return Path.Combine(Server ?? "", (CompanyDB ?? "") + ".db"); }
        }

        /// <summary>
        /// Opens the company file, which must already exist. Returns 0, or ErrConnect with the last
        /// error set.
        /// </summary>
        public int Connect()
        {
            if (Connected) return 0;
            string path = DatabasePath;
            if (!File.Exists(path))
                return Fail(ErrConnect, "Company database not found: " + path);
            try
            {
                var connection = new SqliteConnection("Data Source=" + path + ";FailIfMissing=True");
                connection.Open();
                myConnection = connection;
            }
            catch (Exception e)
            {
                return Fail(ErrConnect, "Cannot open company database " + path + ": " + e.Message);
            }
            SetLastError(0, "");
            return 0;
        }

        /// <summary>
        /// Closing the connection rolls back an open transaction.
        /// </summary>
        public void Disconnect()
        {
            if (myConnection != null)
            {
                myConnection.Close();
                myConnection = null;
            }
            InTransaction = false;
        }

        public void GetLastError(out int errCode, out string errMsg)
        {
            errCode = myLastErrorCode;
            errMsg = myLastErrorDescription;
        }

        public int GetLastErrorCode()
        {
            return myLastErrorCode;
        }

        public string GetLastErrorDescription()
        {
            return myLastErrorDescription;
        }

        public void StartTransaction()
        {
            if (InTransaction) throw new InvalidOperationException("A transaction is already open");
            Execute("BEGIN");
            InTransaction = true;
        }

        public void EndTransaction(BoWfTransOpt endType)
        {
            if (!InTransaction) throw new InvalidOperationException("No transaction is open");
            InTransaction = false;
            Execute(endType == BoWfTransOpt.wf_Commit ? "COMMIT" : "ROLLBACK");
        }

        public DateTime GetCompanyDate()
        {
            return DateTime.Today;
        }

        /// <summary>
        /// The time of day as HHMM, e.g. 1435.
        /// </summary>
        public int GetCompanyTime()
        {
            DateTime now = DateTime.Now;
            return now.Hour * 100 + now.Minute;
        }

        public object GetBusinessObject(BoObjectTypes objectType)
        {
            switch (objectType)
            {
                case BoObjectTypes.BoRecordset: return new Recordset(this);
                case BoObjectTypes.BoBridge: return new SBObob(this);
                case BoObjectTypes.oUserTables: return new UserTablesMD(this);
            }
            throw new ArgumentException("Unknown business object type " + objectType);
        }

        public UserTables UserTables
        {
            get
            {
                if (myUserTables == null) myUserTables = new UserTables(this);
                return myUserTables;
            }
        }

        public CompanyService GetCompanyService()
        {
            return new CompanyService(this);
        }

        #region helpers for the other stand-in classes
        internal void SetLastError(int code, string description)
        {
            myLastErrorCode = code;
            myLastErrorDescription = description ?? "";
        }

        /// <summary>
        /// Sets the last error and returns its code.
        /// </summary>
        internal int Fail(int code, string description)
        {
            SetLastError(code, description);
            return code;
        }

        /// <summary>
        /// A command on the company's connection; args are bound in order as @p0, @p1, ...
        /// </summary>
        internal SqliteCommand CreateCommand(string sql, params object[] args)
        {
            if (myConnection == null) throw new InvalidOperationException("Company is not connected");
            SqliteCommand cmd = myConnection.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.Add(new SqliteParameter("@p" + i, ToDbValue(args[i])));
            }
            return cmd;
        }

        internal int Execute(string sql, params object[] args)
        {
            using (SqliteCommand cmd = CreateCommand(sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        internal object Scalar(string sql, params object[] args)
        {
            using (SqliteCommand cmd = CreateCommand(sql, args))
            {
                return cmd.ExecuteScalar();
            }
        }

        internal bool TableExists(string table)
        {
            return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @p0", table)) > 0;
        }

        /// <summary>
        /// Dates are stored as text 'yyyy-MM-dd HH:mm:ss', decimals as REAL, null as NULL.
        /// </summary>
        internal static object ToDbValue(object value)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is decimal) return (double)(decimal)value;
            return value;
        }

        /// <summary>
        /// Quotes a table or column name for SQLite, e.g. @BXROOM becomes "@BXROOM".
        /// </summary>
        internal static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
        #endregion
    }

    public class CompanyClass : Company
    {
    }
}
