/*
 * Grants exclusive use of named DI user tables, kept separately for each company database. Get
 * returns the one cache for a database, and UseUserTable opens a wrapper on a table and records it
 * by name until the wrapper is disposed. The wrapper forwards field access and Add, Update and
 * Remove to the DI UserTable object. It turns nonzero DI result codes into exceptions through the
 * owning transaction, which also makes that transaction rollback-only.
 */
using System;

using SAPbobsCOM;

using BxLibCore;

using BxDALInterfaces;

namespace BxDALforSBODIAPI
{
    public class BxSBOUserTableCache
    {
        private static BxDictionary<string, BxSBOUserTableCache> myInstances = new BxDictionary<string, BxSBOUserTableCache>();
        private BxDictionary<string, UserTable> myUserTables = new BxDictionary<string, UserTable>();

        public static BxSBOUserTableCache Get(string companyDB)
        {
            // A cache is created on the first request for a company database name and is never
            // removed.
            if (!myInstances.ContainsKey(companyDB))
                myInstances.Add(companyDB, new BxSBOUserTableCache());
            return myInstances[companyDB];
        }

        public BxSBOUserTableCache.UserTable UseUserTable(String utName, BxIDALTransaction tx)
        {
            // A second request for a name that is still held throws instead of waiting. The entry
            // is removed only when the wrapper's Dispose runs.
            if (myUserTables.ContainsKey(utName))
            {
                throw new Exception("UserTable " + utName + " is in use");
            }
            // The wrapper is stored only after its constructor succeeds, so a table that cannot be
            // opened leaves no entry behind.
            var ut = new BxSBOUserTableCache.UserTable(utName, tx);
            myUserTables.Add(utName, ut);
            return ut;
        }

        internal void ReleaseUserTable(UserTable ut)
        {
            myUserTables.Remove(ut.TableName);
        }

        /// <summary>
        /// Wrapper for SAPbobsCOM.UserTable
        /// </summary>
        public class UserTable : IDisposable
        {
            private SAPbobsCOM.UserTable myUserTable;
            private string myName;
            private string myCompanyDB;
            private BxSBODITransaction myTransaction;

            public String TableName { get { return myName; } }
            public Boolean InUse { get { return myTransaction != null; } }

            public String Code
            {
                get { return myUserTable.Code; }
                set { myUserTable.Code = value; }
            }

            public String Name
            {
                get { return myUserTable.Name; }
                set { myUserTable.Name = value; }
            }

            /// <summary>
            /// Any transaction that is not a BxSBODITransaction fails in this cast with an
            /// InvalidCastException.
            /// </summary>
            internal UserTable(String utName, BxIDALTransaction tx)
                : this(utName, (BxSBODITransaction)tx)
            { }

            internal UserTable(String utName, BxSBODITransaction tx)
            {
                try
                {
                    myName = utName;
                    try
                    {
                        myUserTable = tx.Company.UserTables.Item(utName);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("No UserTable found with name " + utName, ex);
                    }
                    myTransaction = tx;
                    myCompanyDB = tx.DBConnectionParams.CompanyDB;
                }
                catch (Exception ex)
                {
                    // On failure the partly built wrapper releases its COM object if one was
                    // obtained. myCompanyDB is still null at that point, so no cache entry is
                    // touched.
                    this.Dispose();
                    throw ex;
                }
            }

            // IDisposable
            public void Dispose()
            {
                myTransaction = null;
                // After Dispose, InUse reports false and the name is handed back to the cache, so
                // UseUserTable can open it again.
                if (myUserTable != null && System.Runtime.InteropServices.Marshal.IsComObject(myUserTable))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myUserTable);
                if (myCompanyDB != null)
                    BxSBOUserTableCache.Get(myCompanyDB).ReleaseUserTable(this);
            }

            public SAPbobsCOM.Fields Fields
            {
                get { return myUserTable.UserFields.Fields; }
            }

            public void Add()
            {
                ThrowExceptionOnError(myUserTable.Add(), "Cannot Add to User Table " + myName);
            }

            public void Update()
            {
                ThrowExceptionOnError(myUserTable.Update(), "Cannot Update row in User Table " + myName);
            }

            public void Remove()
            {
                ThrowExceptionOnError(myUserTable.Remove(), "Cannot Delete row from User Table " + myName);
            }

            public bool GetByKey(String code)
            {
                // This returns true or throws; a missing code never gives false.
                if (myUserTable.GetByKey(code))
                    return true;
                else
                    throw new Exception("Cannot find row for Code " + code + " in User Table" + this.TableName + 
                        ". This is a serious error since a bug in the SBO API; Exit the Application and report this bug to customer support.");
            }

            protected void ThrowExceptionOnError(int errorCode, string text)
            {
                myTransaction.ThrowExceptionOnError(errorCode, text);
            }
        }
    }
}
