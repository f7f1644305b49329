/*
 * Implements the DAL module over the DI API. It starts transactions through the shared
 * BxSBODITransactionCache and sends row inserts, updates and removals to BxDataTableSBODIAdapter.
 * The QueryDataTable overloads build a SELECT over the non-transient columns and end in the
 * sqlCommand overload. That overload fills the typed table either by walking the recordset row by
 * row or by reshaping the recordset's XML for DataTable.ReadXml. If the XML route throws, it logs
 * a warning, resets its counter and rebuilds the table by walking the rows. All public row and
 * query entries first check the transaction type.
 */
namespace BxDALforSBODIAPI
{
    using BxDALInterfaces;
    using BxLibCore;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The Data Abstraction Layer class that implements the access methods
    /// </summary>
    public class BxSBODIDALModule : BxDALModule, BxIDALModule, IDisposable
    {
        /// <summary>
        /// Counts XML-route queries since the last fallback; it is reported in the fallback warning
        /// and then reset to zero.
        /// </summary>
        private int mySuccessfulQueryCounter = 0;

        /// <summary>
        /// Static, so it switches every instance; when true, queries always walk the recordset row
        /// by row.
        /// </summary>
        public static bool DoNotUseGetAsXML { get; set; }
        public BxSBODIDALModule(BxDBConnectionParams dbConnectionParams) : base(dbConnectionParams)
        {
        }

        public BxIDALTransaction StartTransaction() { return StartTransaction(readOnly: false); }
        public BxIDALTransaction StartReadOnlyTransaction() { return StartTransaction(readOnly: true); }
        public BxIDALTransaction StartTransaction(bool readOnly)
        {
            BxIDALTransaction tx =  BxSBODITransactionCache.Me.StartTransaction(myDBConnectionParams, readOnly);
            return tx;
        }
        protected virtual void CheckTransactionType(BxIDALTransaction tx)
        {
            // Any transaction that is not a BxISBODITransaction is rejected before the casts
            // further on.
            if (!(tx is BxISBODITransaction)) { throw new Exception("BxSBODIDALModule can only be used with a transaction of type BxISBODITransaction!"); }
        }

        public override void RemoveDataRow(BxIDALTransaction tx, DataTable dt, BxIDataRow r)
        {
            CheckTransactionType(tx);
            BxCoreUtility.NullifyEmptyStrings((DataRow)r);
            BxDataTableSBODIAdapter.Remove((BxSBODITransaction)tx, dt, (DataRow)r);
        }
        public virtual void InsertDataRow(BxIDALTransaction tx, DataTable dt, BxIDataRow r)
        {
            CheckTransactionType(tx);
            BxCoreUtility.NullifyEmptyStrings((DataRow)r);

            BxDataTableSBODIAdapter.Add((BxSBODITransaction)tx, dt, (DataRow)r);

        }

        public virtual void UpdateDataRow(BxIDALTransaction tx, DataTable dt, BxIDataRow r)
        {
            CheckTransactionType(tx);
            BxCoreUtility.NullifyEmptyStrings((DataRow)r);
                BxDataTableSBODIAdapter.Update((BxSBODITransaction)tx, dt, (DataRow)r);
        }

        /// <summary>
        /// Added rows are inserted before Modified rows are updated; Deleted and Unchanged rows are
        /// ignored. Row states are not accepted afterwards.
        /// </summary>
        public void UpdateUserTable<DT>(BxIDALTransaction tx, DT dt) where DT : DataTable
        {
            CheckTransactionType(tx);
            var inserts = new List<DataRow>();
            var updates = new List<DataRow>();

            foreach (DataRow rw in dt.Rows)
            {
                switch (rw.RowState)
                {
                    case DataRowState.Modified:
                        updates.Add(rw);
                        break;
                    case DataRowState.Added:
                        inserts.Add(rw);
                        break;
                }
            }

            foreach (DataRow r in inserts)
            {
                InsertDataRow(tx, dt, (BxIDataRow)r);
            }

            foreach (DataRow r in updates)
            {
                UpdateDataRow(tx, dt, (BxIDataRow)r);
            }
        }

        /// <summary>
        /// A top of 0 adds no TOP clause.
        /// </summary>
        public virtual DT QueryDataTable<DT>(BxIDALTransaction tx, string filter, string orderBy)
            where DT : DataTable, new()
        {
            CheckTransactionType(tx);
            return QueryDataTable<DT>(tx, filter, orderBy, 0);
        }

        public virtual DT QueryDataTable<DT>(BxIDALTransaction tx, string filter, string orderBy, bool withNoLock)
            where DT : DataTable, new()
        {
            CheckTransactionType(tx);
            return QueryDataTable<DT>(tx, filter, orderBy, 0, withNoLock);
        }

        public virtual DT QueryDataTable<DT>(BxIDALTransaction tx, string filter, string orderBy, int top)
            where DT : DataTable, new()
        {
            return QueryDataTable<DT>(tx, filter, orderBy, top, false);
        }

        /// <summary>
        /// For columns Code, Name and one transient column, with top 10, filter "U_A=1" and orderBy
        /// "Code", this gives "SELECT TOP 10 &lt;Code&gt;, &lt;Name&gt; FROM &lt;table&gt; WHERE
        /// U_A=1 ORDER BY Code". Filter and orderBy are inserted verbatim.
        /// </summary>
        public virtual DT QueryDataTable<DT>(BxIDALTransaction tx, string filter, string orderBy, int top, bool withNoLock)
            where DT : DataTable, new()
        {
            CheckTransactionType(tx);
            DT dt = new DT();
            String cols = "";
            foreach (DataColumn c in dt.Columns)
            {
                if (BxCoreUtility.IsTransientColumn(c)) { continue; }
                if (!BxCoreUtility.IsEmpty(cols)) cols += ", ";
                cols += BxCoreUtility.DBColumnName(c);
            }
            string q = "SELECT ";

            if (top > 0) q += "TOP " + BxCoreUtility.IntToString(top) + " ";
            q += cols + " FROM " + BxCoreUtility.QDBTableName(dt);
            if (withNoLock) q += " WITH (NOLOCK) ";
            if (!BxCoreUtility.IsEmpty(filter)) q += " WHERE " + filter;
            if (!BxCoreUtility.IsEmpty(orderBy)) q += " ORDER BY " + orderBy;
            return QueryDataTable<DT>(tx, q);
        }

        public virtual DT QueryDataTable<DT>(BxIDALTransaction tx, string filter, string orderBy, int top, int timeoutInSeconds)
           where DT : DataTable, new()
        {
            CheckTransactionType(tx);
            return QueryDataTable<DT>((BxSBODITransaction)tx, filter, orderBy, top);
        }

        public virtual DT QueryDataTable<DT>(BxIDALTransaction tx, string sqlCommand)
            where DT : DataTable, new()
        {
            CheckTransactionType(tx);
            DT dt = new DT();
            // Each non-transient column is read by its database name and converted to the column's
            // type by GetDataSetTypedValueFromSBORecordset.
            if (DoNotUseGetAsXML)
            {
                using (TxISQLRecordset rs = ((BxSBODITransaction)tx).GetRecordset(sqlCommand))
                    while (!rs.EoF)
                    {
                        DataRow dr = dt.NewRow();
                        foreach (DataColumn c in dt.Columns)
                        {
                            if (BxCoreUtility.IsTransientColumn(c)) { continue; }
                            object v = BxCoreUtility.GetDataSetTypedValueFromSBORecordset(rs.GetFieldValue(BxCoreUtility.DBColumnName(c)), c);
                            dr[c.ColumnName] = v;
                        }
                        dt.Rows.Add(dr);
                        rs.MoveNext();
                    }
            }
            else
            {
                try{//if GetAsXML() throws some problems
                    using (TxISQLRecordset rs = ((BxSBODITransaction)tx).GetRecordset(sqlCommand))
                    {
                        BxDALSQLRecordset r = (BxDALSQLRecordset)rs;
                        // An empty recordset skips ReadXml and leaves the table empty, which still
                        // counts as a success.
                        if (r.RecordCount() > 0)
                        {
                            string XMLRS = r.GetAsXML();
                            XDocument XDOC = new XDocument();
                            XDOC = XDocument.Parse(XMLRS); //Parse XMLresponse
                            string docName = BxCoreUtility.TableName(dt);
                            // The first element named after the table's database name is taken.
                            // Its wrapper is renamed DocumentElement, and each row element takes
                            // the DataTable's name, the layout ReadXml reads as one record per
                            // child. With database name U1 and TableName Items,
                            // <U1><row>…</row></U1> becomes
                            // <DocumentElement><Items>…</Items></DocumentElement>.
                            XMLRS = XDOC.Descendants(XName.Get(docName)).First().ToString(); //First convert to string
                            XMLRS = XMLRS.Replace("<" + docName + ">", "<DocumentElement>")
                                .Replace("</" + docName + ">", "</DocumentElement>")
                                .Replace("<row>", "<" + dt.TableName + ">")
                                .Replace("</row>", "</" + dt.TableName + ">");
                            XDOC = XDocument.Parse(XMLRS);
                            foreach (DataColumn c in dt.Columns)
                            {
                                if (BxCoreUtility.IsTransientColumn(c)) { continue; }

                                var items = XDOC.Descendants(BxCoreUtility.DBColumnName(c));
                                // Empty elements are removed so that ReadXml leaves those columns
                                // DBNull instead of parsing empty text.
                                items.Where(node => BxCoreUtility.IsEmpty(node.Value)).Remove();

                                if (c.DataType == BxCoreUtility.DATACOLUMNTYPE_DATE)
                                {
                                    // All is used only to visit every node; the lambda returns
                                    // true so none is skipped. Each date is rewritten in the
                                    // yyyy-MM-ddTHH:mm:ss form that ReadXml parses.
                                    items.All(node =>
                                            {
                                                node.Value = BxCoreUtility.DateParse(node.Value).ToString("yyyy-MM-ddTHH:mm:ss");
                                                return true;
                                            });
                                }
                            }
                            XMLRS = string.Join("", XDOC.Elements().Select(o => o.ToString()));
                            var XDS = new System.IO.StringReader(XMLRS);
                            dt.ReadXml(XDS);
                        }
                    }
                    mySuccessfulQueryCounter++;
                }
                catch(Exception ex)
                {//if Rs GetAsXML() fails we execute the previous way
                    myDBConnectionParams.Logger.Log(EventLogEntryType.Warning,
                    "SBO DI QueryDataTable RecordSet with GetAsXML() has failed. Number of successful queries is: "
                    + mySuccessfulQueryCounter.ToString() + " - "+ ex.Message + ex.StackTrace,null, null, null, null, null, null, null, null,
                    sqlCommand, null);
                    mySuccessfulQueryCounter = 0;
                    // A fresh table drops any rows a partial ReadXml may have loaded before the
                    // query runs again.
                    dt = new DT();
                    using (TxISQLRecordset rs = ((BxSBODITransaction)tx).GetRecordset(sqlCommand))
                        while (!rs.EoF)
                        {
                            System.Data.DataRow dr = dt.NewRow();
                            foreach (System.Data.DataColumn c in dt.Columns)
                            {
                                if (BxCoreUtility.IsTransientColumn(c)) { continue; }
                                object v = BxCoreUtility.GetDataSetTypedValueFromSBORecordset(rs.GetFieldValue(BxCoreUtility.DBColumnName(c)), c);
                                dr[c.ColumnName] = v;
                            }
                            dt.Rows.Add(dr);
                            rs.MoveNext();
                        }
                }
            }

            // Marks every loaded row Unchanged, so UpdateUserTable on the result sends only later
            // edits.
            dt.AcceptChanges();
            return dt;
        }

        public virtual DT QueryDataTable<DT>(BxIDALTransaction tx, string sqlCommand, int timeoutInSeconds)
            where DT : DataTable, new()
        {
            CheckTransactionType(tx);
            return QueryDataTable<DT>(tx, sqlCommand);
        }
    }
}
