/*
 * Wraps one SAPbobsCOM Recordset for SQL access through a company connection. The COM recordset is
 * created on first use through the Recordset property. That property also clears the cached Fields
 * whenever the recordset is created or replaced. DoQuery prepares the statement, times it, logs it
 * and audits it on the transaction, and wraps any failure in a BxDALException. Close and Dispose
 * release the COM object, so a later access creates a new one. Constructors given SQL run it at
 * once and move to the first row; if that throws, they release the recordset before rethrowing.
 */
namespace BxDALforSBODIAPI
{
    using BxDALInterfaces;
    using BxLibCore;
    using System;
    using System.Runtime.InteropServices;

    public class BxDALSQLRecordset : TxISQLRecordset
    {
        public string Name;

        private string mySQLStatement;
        private SAPbobsCOM.Recordset myRecordset;
        /// <summary>
        /// Cache for the recordset's Fields collection; cleared to null whenever the recordset is
        /// created or replaced, so it cannot outlive its recordset.
        /// </summary>
        public SAPbobsCOM.Fields myFields;
        private SAPbobsCOM.Company myCompany;
        private BxSBODITransaction myTransaction;

        #region Wrappers for the API
        public bool EoF => Recordset.EoF;
        public bool BoF => Recordset.BoF;

        public string GetAsXML()
        {
            return Recordset.GetAsXML();
        }
        public SAPbobsCOM.Fields Fields
        {
            get
            {
                if (myFields == null) myFields = Recordset.Fields;
                return myFields;
            }
        }
        public void MoveFirst()
        {
            Recordset.MoveFirst();
        }
        public void MoveNext()
        {
            Recordset.MoveNext();
        }
        public void MoveLast()
        {
            Recordset.MoveLast();
        }
        public void MovePrevious()
        {
            Recordset.MovePrevious();
        }
        public int RecordCount()
        {
            return Recordset.RecordCount;
        }



        public Object GetFieldValue(string name)
        {
            return Fields.Item(name).Value;
        }
        public string GetFieldString(string name)
        {
            return (string)GetFieldValue(name);
        }
        /// <summary>
        /// A null value yields 0; short and int are widened. Any other value must be a boxed long,
        /// because unboxing needs the exact type; a boxed int 7 returns 7L, while a boxed decimal
        /// throws InvalidCastException.
        /// </summary>
        public long GetFieldLong(string name)
        {
            object v = GetFieldValue(name);
            if (v == null) return 0;
            if (v is short) return (short)v;
            if (v is int) return (int)v;
            return (long)v;
        }
        public int GetFieldInt(string name)
        {
            object v = GetFieldValue(name);
            if (v == null) return 0;
            if (v is short) return (short)v;
            if (v is int) return (int)v;
            return (int)(long)v;
        }
        public short GetFieldShort(string name)
        {
            object v = GetFieldValue(name);
            if (v == null) return 0;
            if (v is short) return (short)v;
            if (v is int) return (short)(int)v;
            return (short)(long)v;
        }
        /// <summary>
        /// Doubles are returned as they are; any other non-null value must be a boxed decimal,
        /// converted through BxCoreUtility.DecimalToDouble.
        /// </summary>
        public double GetFieldDouble(string name)
        {
            object v = GetFieldValue(name);
            if (v == null) return 0.0;
            if (v is double) return (double)v;
            //converting decimal to double.
            return BxCoreUtility.DecimalToDouble((decimal)v);
        }
        public decimal GetFieldDecimal(string name)
        {
            object v = GetFieldValue(name);
            if (v == null) return 0.0M;
            if (v is decimal) return (decimal)v;
            //converting to decimal.
            return BxCoreUtility.DoubleToDecimal((double)v);
        }
        public DateTime GetFieldDate(string name)
        {
            return (DateTime)GetFieldValue(name);
        }
        
        /// <summary>
        /// The time field is read as a boxed int and handed to the BxTime constructor.
        /// </summary>
        public BxTime GetFieldTime(string name)
        {
            return new BxTime((int)GetFieldValue(name));
        }
        public bool GetFieldBool(string name)
        {
            return (BxCoreUtility.BoolParse(GetFieldValue(name)));
        }



        public void SetFieldValue(string name, object newValue)
        {
            Fields.Item(name).Value = newValue;
        }
        #endregion
        
        /// <summary>
        /// Asks the company for a new recordset business object; only the Recordset getter calls
        /// this, and only when no recordset is held.
        /// </summary>
        protected SAPbobsCOM.Recordset GetRecordset()
        {
            return (SAPbobsCOM.Recordset)myCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
        }
        private SAPbobsCOM.Recordset Recordset
        {
            get
            {
                if (myRecordset == null)
                {
                    myRecordset = GetRecordset();
                    myFields = null;
                }
                return myRecordset;
            }
            set { myRecordset = value; myFields = null; }
        }

        /// <summary>
        /// Wraps each name in square brackets without other changes, so {"Code","Name"} becomes
        /// {"[Code]","[Name]"}.
        /// </summary>
        private static string[] EscapeSQLNames(string[] names)
        {
            var r= new string[names.Length];
            int i = 0;
            foreach (string s in names) r[i++] = "[" + s + "]";
            return r;
        }

        /// <summary>
        /// For example, fields {"Code","Name"}, tables {"T1"} and where {"A=1","B=2"} give "SELECT
        /// [Code],[Name] FROM [T1] WHERE A=1 AND B=2". Only field and table names are bracketed,
        /// and those two arrays must be non-null. A null or empty where, group-by or having array
        /// leaves that clause out.
        /// </summary>
        public static string BuildQueryString(string[] fieldNames, string[] tableNames, string[] whereAndClauses, string[] groupBy, string[] havingAnd)
        {
            string q = "SELECT ";

            q += String.Join(",",EscapeSQLNames(fieldNames));

            q += " FROM " + String.Join(",", EscapeSQLNames(tableNames));
            if ((whereAndClauses != null) && (whereAndClauses.Length > 0)) q += " WHERE " + String.Join(" AND ", whereAndClauses);
            if ((groupBy != null) && (groupBy.Length > 0)) q += " GROUP BY " + String.Join(",", groupBy);
            if ((havingAnd != null) && (havingAnd.Length > 0)) q += " HAVING " + String.Join(" AND ", havingAnd);

            return q;
        }

        public SAPbobsCOM.Company Company { get {return myCompany;} }

        /// <summary>
        /// Casts the interface to BxSBODITransaction; any other implementation throws
        /// InvalidCastException here.
        /// </summary>
        public BxDALSQLRecordset(BxIDALTransaction tx, string sql)
            : this((BxSBODITransaction)tx,sql)
        {
        }

        public BxDALSQLRecordset(BxSBODITransaction tx, string sql)
            : this(tx.Company, sql, tx)
        {
        }

        /// <summary>
        /// Throws when the recordset was built without a transaction, as _NewBxDALSQLRecordset
        /// does; the message carries the last prepared statement.
        /// </summary>
        public BxIDALTransaction Transaction
        {
            get
            {
                if (myTransaction == null) throw new Exception("No transaction object defined for this query " + mySQLStatement);
                return myTransaction;
            }
        }

        /// <summary>
        /// With null SQL this only stores the company and transaction, and no COM object exists
        /// until first use.
        /// </summary>
        protected BxDALSQLRecordset(SAPbobsCOM.Company company, string sql, BxSBODITransaction tx = null)
        {
            try
            {
                myCompany = company;
                // The transaction is known before the query runs, so DoQuery audits it.
                myTransaction = tx;
                if (sql != null)
                {
                    DoQuery(sql);
                    MoveFirst();
                }
            }
            catch (Exception e)
            {
                Dispose();
                throw e;
            }
        }

        public static BxDALSQLRecordset _NewBxDALSQLRecordset(SAPbobsCOM.Company company, string sql)
        {
            return new BxDALSQLRecordset(company, sql);
        }

        /// <summary>
        /// Always throws; statements go through DoQuery.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
             throw new Exception("Use DoQuery instead");
        }

        public void DoQuery(string sql)
        {
            DoQuery(sql, true);
        }

        /// <summary>
        /// The prepared statement is stored first so that exceptions and the Transaction error can
        /// report it. The finally block stops the timer, logs and audits on success and on failure
        /// alike. Debug output needs both the parameter and the static
        /// BxSBODITransaction.UseDebugWriteLine to be true.
        /// </summary>
        public void DoQuery(string sql, bool useDebugWriteLine)
        {
            mySQLStatement = BxCoreUtility.PrepareSql(sql);
            bool error = false;
            BxSqlDiagnostics diag=new BxSqlDiagnostics();

            try
            {
                diag.Start();
                Recordset.DoQuery(mySQLStatement);
            }
            catch (Exception e)
            {
                error = true;
                throw new BxDALException("DAL Exception occured", e, mySQLStatement, null);
            }
            finally
            {
                diag.Stop();
                diag.Log(useDebugWriteLine && BxSBODITransaction.UseDebugWriteLine, error, mySQLStatement);
                if (myTransaction != null && myTransaction.UseAudit)
                    myTransaction.AuditLogSQLStatement(mySQLStatement);
            }
        }

        /// <summary>
        /// Releases the COM reference. Assigning null through the property also clears the Fields
        /// cache. A second call finds no recordset and does nothing.
        /// </summary>
        public void Close()
        {
            if (myRecordset != null)
            {
                if (Marshal.IsComObject(myRecordset)) Marshal.ReleaseComObject(myRecordset);
                Recordset = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
