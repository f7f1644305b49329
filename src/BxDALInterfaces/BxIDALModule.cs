/*
 * Sets out what a transaction forwards to its module. Each method takes the transaction to run in,
 * and the generic table type fixes which typed DataTable comes back or is written. The new()
 * constraint lets an implementation create the result table itself.
 */
using System.Data;

using BxLibCore;

namespace BxDALInterfaces
{
    /// <summary>
    /// The data access module that a transaction forwards its queries and table writes to.
    /// </summary>
    public interface BxIDALModule
    {
        DT QueryDataTable<DT>(BxIDALTransaction tx, string sqlCommand) where DT : DataTable, new();
        DT QueryDataTable<DT>(BxIDALTransaction tx, string sqlCommand, int timeoutInSeconds) where DT : DataTable, new();
        DT QueryDataTable<DT>(BxIDALTransaction tx, string filter, string orderBy) where DT : DataTable, new();
        DT QueryDataTable<DT>(BxIDALTransaction tx, string filter, string orderBy, int top) where DT : DataTable, new();
        DT QueryDataTable<DT>(BxIDALTransaction tx, string filter, string orderBy, bool withNoLock) where DT : DataTable, new();
        DT QueryDataTable<DT>(BxIDALTransaction tx, string filter, string orderBy, int top, int timeoutInSeconds) where DT : DataTable, new();
        void UpdateUserTable<DT>(BxIDALTransaction tx, DT dt) where DT : DataTable;
        void UpdateUserFieldsInSBOTable<DT>(BxIDALTransaction tx, DT dt, params DataColumn[] pkColumns) where DT : DataTable;
        /// <summary>
        /// Only tables marked BxIUserTable can be passed here, so a system table is turned away at
        /// compile time.
        /// </summary>
        void DeleteUserTable<DT>(BxIDALTransaction tx, DT dt) where DT : DataTable, BxIUserTable;
    }
}
