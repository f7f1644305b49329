/*
 * Serves as the base of the data access modules. It holds the connection settings and leaves
 * RemoveDataRow to subclasses, which DeleteUserTable calls row by row. UpdateUserFieldsInSBOTable
 * builds its own UPDATE statements and sends them through the transaction's GetRecordset.
 */
using System;
using System.Data;

using BxDALInterfaces;

namespace BxLibCore
{
    /// <summary>
    /// The base of the data access modules.
    /// </summary>
    public abstract class BxDALModule : IDisposable
    {
        protected BxDBConnectionParams myDBConnectionParams;

        protected BxDALModule(BxDBConnectionParams dbConnectionParams)
        {
            myDBConnectionParams = dbConnectionParams;
        }

        public abstract void RemoveDataRow(BxIDALTransaction tx, DataTable dt, BxIDataRow r);

        /// <summary>
        /// Writes the user-defined fields of each modified row, matching the row on pkColumns.
        /// </summary>
        public void UpdateUserFieldsInSBOTable<DT>(BxIDALTransaction tx, DT dt, params DataColumn[] pkColumns) where DT : DataTable
        {
            foreach (DataRow row in dt.Rows)
            {
                // Added, Deleted and Unchanged rows are skipped.
                if (row.RowState != DataRowState.Modified) continue;
                string setClause = "";
                foreach (DataColumn c in dt.Columns)
                {
                    // Only U_ columns are written, so system fields such as Code and Name never
                    // change here.
                    if (BxCoreUtility.IsTransientColumn(c) || !BxCoreUtility.IsUserDefinedField(c)) continue;
                    if (!BxCoreUtility.IsEmpty(setClause)) setClause += ", ";
                    setClause += BxCoreUtility.ClauseEQForUpdate(c, row[c]);
                }
                // A table with no user fields produces no statement.
                if (BxCoreUtility.IsEmpty(setClause)) continue;
                string whereClause = "";
                foreach (DataColumn c in pkColumns)
                {
                    if (!BxCoreUtility.IsEmpty(whereClause)) whereClause += " AND ";
                    // A key value that writes as NULL becomes IS NULL, giving for example [Code] =
                    // '201' or [Code] IS NULL.
                    whereClause += BxCoreUtility.ClauseEQ(c, row[c]);
                }
                // An empty pkColumns throws only once a modified row has something to write.
                if (BxCoreUtility.IsEmpty(whereClause)) throw new Exception("No key columns given to update " + dt.TableName);
                // The recordset is disposed at once, and nothing is read from it.
                using (tx.GetRecordset("UPDATE " + BxCoreUtility.QDBTableName(dt) + " SET " + setClause + " WHERE " + whereClause)) { }
            }
        }

        /// <summary>
        /// Removes from the database every row of the table that is not already Deleted.
        /// </summary>
        public void DeleteUserTable<DT>(BxIDALTransaction tx, DT dt) where DT : DataTable, BxIUserTable
        {
            foreach (DataRow row in dt.Rows)
            {
                // Rows already Deleted are skipped. Every other row must be a BxIDataRow, such as
                // RoomRow, or the cast throws.
                if (row.RowState != DataRowState.Deleted)
                    RemoveDataRow(tx, dt, (BxIDataRow)row);
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
