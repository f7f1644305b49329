/*
 * Keeps a process-wide pool of DI transactions and the Company connections they share, reached
 * through the static Me instance. Companies are cached by company database name. When a UI
 * Application has been registered, transactions only reuse companies registered with it; otherwise
 * the first request for a database connects a new company and shares it. StartTransaction hands
 * out the first idle transaction for the requested database, or builds a new one while the pool is
 * under its limit, then initializes auditing and starts it. With the limit of 1, asking for a
 * second transaction while the first is in use, or for one on another database, throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


using BxLibCore;

using SAPbobsCOM;
using SAPbouiCOM;

using BxDALInterfaces;

namespace BxDALforSBODIAPI
{
    public class BxSBODITransactionCache
    {
        private List<BxSBODITransaction> myTransactionList = new List<BxSBODITransaction>();
        private BxDictionary<string, SAPbobsCOM.Company> mySharedCompanies = new BxDictionary<string, SAPbobsCOM.Company>();

        private SAPbouiCOM.Application myApplication;
        /// <summary>
        /// This is the upper bound on pooled transactions across all company databases. The pool
        /// only shrinks through Clear.
        /// </summary>
        private int myMaxTransactions = 1;

        public BxSBODITransactionCache()
		{
        }

        private void AddSharedCompany(String companyDB, SAPbobsCOM.Company company)
        {
            if (mySharedCompanies == null)
            {
                mySharedCompanies = new BxDictionary<string, SAPbobsCOM.Company>();
            }
            // A second registration for the same database replaces the stored company without
            // disconnecting or releasing the previous one.
            if (!mySharedCompanies.ContainsKey(companyDB))
                mySharedCompanies.Add(companyDB, company);
            else mySharedCompanies[companyDB] = company;
        }

        public SAPbobsCOM.Company GetCompany(String companyDB)
        {
            if (!mySharedCompanies.ContainsKey(companyDB))
                return null;

            return mySharedCompanies[companyDB];
        }

        protected static BxSBODITransactionCache myInstance = new BxSBODITransactionCache();

        public static BxSBODITransactionCache Me
        {
            get { return myInstance; }
        }

        public void ConnectCompanyObjectsUsingTheApplication(SAPbouiCOM.Application app, SAPbobsCOM.Company diCompany)
        {
            // Only the first call registers anything. Later calls are ignored, even with a
            // different application or company.
            if (myApplication == null)
            {
                myApplication = app;

                AddSharedCompany(diCompany.CompanyDB, diCompany);

                SAPbobsCOM.Company c = GetCompany(diCompany.CompanyDB);

                // The check runs after registration, so a failing call still leaves the
                // application and company recorded.
                if (c == null || !c.Connected)
                {
                    throw new Exception("Application company not connected");
                }
            }
        }

        protected SAPbobsCOM.Company ConnectApplicationCompany()
        {
            if (myApplication != null)
            {
                SAPbobsCOM.Company c = null;
                try
                {
                    // Any COMException is rethrown wrapped with a message. The method returns null
                    // when no application is registered.
                    c = (SAPbobsCOM.Company)myApplication.Company.GetDICompany();
                    return c;
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    if (c == null)
                        throw new Exception("Cannot connect to Company, c = null", ex);
                    else
                        throw new Exception("Cannot connect to Company. " + c.GetLastErrorCode().ToString() + ":" + c.GetLastErrorDescription(), ex);
                }
            }
            return null;
        }

        protected void DisconnectTransactions()
        {
            foreach (BxSBODITransaction tx in myTransactionList)
            {
                tx.Disconnect();
            }
        }

        public BxSBODITransaction StartTransaction(BxDBConnectionParams dbConnectionParams, Boolean readOnly)
        {
            return StartTransaction(dbConnectionParams, readOnly, null);
        }

        public BxSBODITransaction StartTransaction(BxDBConnectionParams dbConnectionParams, Boolean readOnly, string transactionName)
        {
            BxSBODITransaction tx = FindFirstUnusedTransaction(dbConnectionParams.CompanyDB);

            if (tx == null)
            {
                // The count covers transactions for every database, not only the requested one.
                if (myTransactionList.Count < myMaxTransactions)
                {
                    tx = BuildNewTransaction(dbConnectionParams);
                }
                else
                {
                    throw new Exception("Max number of transactions " + myMaxTransactions.ToString() + " exhausted");
                }
            }

            // Auditing is set up before Start, so the read-only flag decides whether an audit
            // object exists when the work begins.
            tx.InitializeAudit(readOnly, dbConnectionParams, transactionName);
            tx.Start(dbConnectionParams, readOnly);
            return tx;
        }

        protected BxSBODITransaction BuildNewTransaction(BxDBConnectionParams dbConnectionParams)
        {
            BxSBODITransaction tx = null;

            if (myApplication != null)
            {
                string debug =
                    "Transaction List Count = " + myTransactionList.Count.ToString() + ", " +
                    "Max Transactions = " + myMaxTransactions.ToString() + ", " +
                    "Company DB = " + dbConnectionParams.CompanyDB;

                SAPbobsCOM.Company com = GetCompany(dbConnectionParams.CompanyDB);

                // In application mode no new connection is made. The company must already be
                // registered and connected.
                if (com == null || !com.Connected)
                {
                    BxCoreUtility.DebugWriteLine("Connection failure! " + debug);
                    throw new Exception("Cannot connect to Company.");
                }

                tx = new BxSBODITransaction(com, dbConnectionParams);
                BxCoreUtility.DebugWriteLine("Transaction " + tx.GetHashCode().ToString() + " connected. " + debug);
            }
            else
            {
                // Use cached Company object
                if (GetCompany(dbConnectionParams.CompanyDB) != null)
                {
                    tx = new BxSBODITransaction(GetCompany(dbConnectionParams.CompanyDB), dbConnectionParams);
                }
                else
                {
                    // The new transaction connects its own company, which is then shared so that
                    // later transactions for the same database reuse it.
                    tx = new BxSBODITransaction(dbConnectionParams);
                    AddSharedCompany(dbConnectionParams.CompanyDB, tx.Company);
                }
            }

            AddToTransactionList(tx);

            return tx;
        }

        public void Clear(SAPbobsCOM.Company diCompany)
        {
            DisconnectTransactions();
            myTransactionList.Clear();

            // The company is registered again after the list is cleared, so the next
            // StartTransaction builds a new transaction on it.
            AddSharedCompany(diCompany.CompanyDB, diCompany);

            SAPbobsCOM.Company c = GetCompany(diCompany.CompanyDB);

            if (c == null || !c.Connected)
            {
                throw new Exception("Application company not connected");
            }
        }

        public void RemoveFromSharedCompanies(string companyName)
        {
            SAPbobsCOM.Company c = GetCompany(companyName);
            if (c != null)
            {
                // The company is disconnected, removed from the cache, and its COM reference
                // released. Transactions that still hold it are left as they are.
                if (c.Connected)
                {
                    c.Disconnect();
                }
                mySharedCompanies.Remove(companyName);
                if (Marshal.IsComObject(c)) Marshal.ReleaseComObject(c);
                c = null;
            }
        }

        private void AddToTransactionList(BxSBODITransaction t)
        {
            myTransactionList.Add(t);
        }

        public Boolean IsCached(BxSBODITransaction t)
        {
            return myTransactionList.Contains(t);
        }

        protected BxSBODITransaction FindFirstUnusedTransaction(String companyDB)
		{
            foreach (BxSBODITransaction tx in myTransactionList)
			{
                // The first free transaction on the requested company database is returned.
                if (!tx.InUse && tx.Company.CompanyDB == companyDB)
                    return tx;
			}
			return null;
        }
    }
}
