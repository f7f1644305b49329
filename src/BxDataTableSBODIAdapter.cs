/*
 * Writes single DataRows to Business One tables through the DI API. Add and Update take one of two
 * paths: generated INSERT or UPDATE SQL for user tables once the parsed SBOVersionCode reaches
 * SBOVersion_SQLUpdate, or otherwise a UserTable object borrowed from BxSBOUserTableCache. On the
 * object path, Code and Name are set directly and other user-defined columns are copied into its
 * Fields. Columns holding null-like values are skipped on that path, so
 * FixUpNullValuesAfterAddOrUpdate then runs an UPDATE that sets them to NULL. Every object-path
 * call is timed, logged and audited on the transaction, with a message type that matches the
 * operation.
 */
namespace BxDALforSBODIAPI
{
    using System;
    using System.Data;
    using TxDataSets;
    using System.Collections.Generic;
    using BxLibCore;
    using BxDALInterfaces;

    public class BxDataTableSBODIAdapter
    {
        public const string COL_Code = "Code";
        public const string COL_Name = "Name";
        /// <summary>
        /// The transaction's SBOVersionCode is parsed to an int and compared with this; at or above
        /// it, Add and Update use direct SQL for user tables.
        /// </summary>
        public const int SBOVersion_SQLUpdate = 800230;//Business One 8.8 Patch 18 
        //https://help.sap.com/viewer/936c8e2cf671437d87e20e7f70c05be9/9.2.11/en-US/7019f4d37cb9430081aa7f5d4bb6ae51.html

        public static void FixUpNullValuesAfterAddOrUpdate(BxSBODITransaction tx, DataTable dt, DataRow dataRow)
        {
            // Primary-key columns seed the skip list, so they are never nulled. For a row with key
            // Code "A1", U_Qty DBNull and U_Date a null date, this builds one "UPDATE <table> SET
            // <U_Qty>, <U_Date> WHERE <Code>" statement. If no column needs nulling, nothing runs;
            // if the table has no primary key, it throws. The using block disposes the recordset
            // right after it runs.
            List<DataColumn> fieldsToRemove = new List<DataColumn>(dt.PrimaryKey);
            string setClause = "";

            foreach (DataColumn c in dt.Columns)
            {
                if (BxCoreUtility.IsTransientColumn(c)) { continue; }
                if (!MustWriteNullToDatabase(dataRow[c.ColumnName])) continue;
                if (fieldsToRemove.Contains(c)) continue;
                if (!BxCoreUtility.IsEmpty(setClause)) { setClause += ", "; }
                setClause += BxCoreUtility.ClauseEQForUpdate(c, DBNull.Value);
            }

            if (BxCoreUtility.IsEmpty(setClause)) return;

            string whereClause = "";
            foreach (DataColumn c in dt.PrimaryKey)
            {
                if (!BxCoreUtility.IsEmpty(whereClause)) whereClause += " AND ";
                whereClause += BxCoreUtility.ClauseEQ(c, dataRow[c.ColumnName]);
            }
            if (BxCoreUtility.IsEmpty(whereClause)) throw new Exception("Couldn't build where clause because no PK defined in Data Model.");

            string q = "UPDATE " + BxCoreUtility.QDBTableName(dt) + " SET " + setClause + " WHERE " + whereClause;
            using (tx.GetRecordset(q)) { };
        }

        /// <summary>
        /// True for DBNull, or for int, double, long or DateTime values that the BxCoreUtility null
        /// checks treat as null. Any other type, including string, is never treated as null here.
        /// </summary>
        public static bool MustWriteNullToDatabase(Object v)
        {
            return (v is DBNull
                || (v is int && BxCoreUtility.IsNullInt((int)v))
                || (v is double && BxCoreUtility.IsNullDouble((double)v))
                || (v is long && BxCoreUtility.IsNullLong((long)v))
                || (v is DateTime && BxCoreUtility.IsNullDate((DateTime)v))
                );
        }

        public static void SetFieldValuesFromDataTableRow(SAPbobsCOM.Fields fields, DataTable dt, DataRow dataRow, BxDebugValueTrace trace, bool ignoreNulls)
        {
            // Only false is accepted; Add and Update both pass false.
            if (ignoreNulls) throw new Exception("IgnoreNulls can never be true because SBO DI API bug");

            foreach (DataColumn c in dt.Columns)
            {
                bool writeNulls = true;

                // Transient columns and columns that are not user-defined are skipped; the callers
                // set Code and Name themselves.
                if (BxCoreUtility.IsTransientColumn(c) || !BxCoreUtility.IsUserDefinedField(c)) continue;
                try {
                    SAPbobsCOM.Field f = fields.Item(c.ColumnName);

                    object v = dataRow[c.ColumnName];
                    // Null-like values are left off the field; the follow-up UPDATE in
                    // FixUpNullValuesAfterAddOrUpdate writes them as NULL.
                    if (MustWriteNullToDatabase(v)) writeNulls=false;

                    if (writeNulls) {
                        // Decimals are assigned as doubles. For time-subtype fields, the value's
                        // text is parsed to an int and written in BxTime.SBODBFormat.
                        if (v is decimal) v = Convert.ToDouble(v);
                        if (f.SubType == SAPbobsCOM.BoFldSubTypes.st_Time) v = new BxTime(BxCoreUtility.IntParse(v.ToString())).SBODBFormat;
                        try {
                            // The value is traced before assignment, so the log text the callers
                            // build lists every value sent, including one whose assignment fails.
                            trace.Add(c,v);//Logging
                            f.Value = v;
                        } catch (Exception e) {
                            if (v == null) v = "(NULL)";
                            throw new Exception("Cannot set value " + (v != null ? v.ToString() : null) + " of type " + v.GetType().Name + " for field " + f.Name + " in User Table " + dt.TableName, e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception for this column, whether from the field lookup or from the
                    // assignment, is wrapped in this message naming the column and table.
                    throw new Exception("No field found for Column " + c.ColumnName + " in User Table " + dt.TableName, e);
                }
            }
        }

        public static void Add(BxSBODITransaction tx, DataTable dt, DataRow dataRow)
        {
            // Rows still holding a temporary code cannot be inserted, on either path.
            if (BxCoreUtility.HasTemporaryCode(dataRow))
                throw new Exception("Cannot insert a row with a temporary code:" + dataRow[COL_Code].ToString());
            
            if(BxCoreUtility.IsUserTable(dt) && //Direct SQL with INSERT INTO is only available on UserTables
               BxCoreUtility.IntParse(tx.DBConnectionParams.SBOVersionCode) >= SBOVersion_SQLUpdate)
            {

                string q = BxCoreUtility.GenerateInsertSQLStatementForDataRow(dataRow);
                using (tx.GetRecordset(q)) { }
            } else {
                using (BxSBOUserTableCache.UserTable ut = BxSBOUserTableCache.Get(tx.DBConnectionParams.CompanyDB).UseUserTable(BxCoreUtility.TableName(dt), tx))
                {
                    BxDebugValueTrace trace = new BxDebugValueTrace();

                    // A null Code or Name becomes an empty string on the user table object.
                    ut.Code = dataRow[COL_Code] == null ? "" : dataRow[COL_Code].ToString();
                    trace.Add(COL_Code, dataRow[COL_Code]);

                    ut.Name = dataRow[COL_Name] == null ? "" : dataRow[COL_Name].ToString();
                    trace.Add(COL_Name, dataRow[COL_Name]);

                    SetFieldValuesFromDataTableRow(ut.Fields, dt, dataRow, trace, false);

                    // One description string serves both the diagnostics log and the audit entry,
                    // tagged dsvmtInfo.
                    string p = ut.TableName + ".Add(" + trace + ")";
                    BxSqlDiagnostics diag = new BxSqlDiagnostics();

                    diag.Start();
                    ut.Add();
                    diag.Stop();

                    diag.Log(true, false, p);
                    tx.AuditLogSQLStatement(p, TxDataSet.VVMessageTypeEnum.dsvmtInfo, BxCoreUtility.QDBTableName(dt));

                    FixUpNullValuesAfterAddOrUpdate(tx, dt, dataRow);
                }
            }
        }
        /// <summary>
        /// On the object path, the row is found by Code through GetByKey and Code itself is never
        /// reassigned; a missing row throws.
        /// </summary>
        public static void Update(BxSBODITransaction tx, DataTable dt, DataRow dataRow)
        {
            if(BxCoreUtility.IsUserTable(dt) && //Direct SQL is only available on UserTables
               BxCoreUtility.IntParse(tx.DBConnectionParams.SBOVersionCode) >= SBOVersion_SQLUpdate)
            {

                string q = BxCoreUtility.GenerateUpdateSQLStatementForDataRow(dataRow);
                using (tx.GetRecordset(q)) { }
            } else {
                using (BxSBOUserTableCache.UserTable ut = BxSBOUserTableCache.Get(tx.DBConnectionParams.CompanyDB).UseUserTable(BxCoreUtility.TableName(dt), tx))
                {
                    if (ut.GetByKey(dataRow[COL_Code].ToString()))
                    {
                        BxDebugValueTrace trace = new BxDebugValueTrace();

                        ut.Name = dataRow[COL_Name] == null ? "" : dataRow[COL_Name].ToString();
                        trace.Add(COL_Name, dataRow[COL_Name]);

                        SetFieldValuesFromDataTableRow(ut.Fields, dt, dataRow, trace, false);

                        string p = ut.TableName + ".Update(" + trace + ") for Code = " + dataRow[COL_Code]?.ToString();
                        BxSqlDiagnostics diag = new BxSqlDiagnostics();

                        diag.Start();
                        ut.Update();
                        diag.Stop();

                        diag.Log(true, false, p);
                        tx.AuditLogSQLStatement(p, TxDataSet.VVMessageTypeEnum.dsvmtModify, BxCoreUtility.QDBTableName(dt));

                        FixUpNullValuesAfterAddOrUpdate(tx, dt, dataRow);
                    }
                    else
                        throw new Exception("Cannot find row for Code " + dataRow[COL_Code]?.ToString() + " in User Table " + ut.TableName);
                }
            }
        }
        /// <summary>
        /// Always uses the UserTable object whatever the version; the row is found by Code, and a
        /// missing row throws.
        /// </summary>
        public static void Remove(BxSBODITransaction tx, DataTable dt, DataRow dataRow)
        {
            using (BxSBOUserTableCache.UserTable ut = BxSBOUserTableCache.Get(tx.DBConnectionParams.CompanyDB).UseUserTable(BxCoreUtility.TableName(dt), tx))
            {
                if (ut.GetByKey(dataRow[COL_Code].ToString()))
                {
                    string p = ut.TableName + ".Remove() for Code = " + dataRow[COL_Code]?.ToString();
                    BxSqlDiagnostics diag = new BxSqlDiagnostics();

                    diag.Start();
                    ut.Remove();
                    diag.Stop();

                    diag.Log(true, false, p);
                    tx.AuditLogSQLStatement(p, TxDataSet.VVMessageTypeEnum.dsvmtDelete, BxCoreUtility.QDBTableName(dt));
                }
                else
                    throw new Exception("Cannot find row for Code " + dataRow[COL_Code]?.ToString() + " in User Table " + ut.TableName);
            }
        }
    }
}
