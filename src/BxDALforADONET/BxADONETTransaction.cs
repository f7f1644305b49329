/*
 * Begins a transaction on a connection that the caller has already opened and binds every command
 * it creates to that transaction.
 */
using System;
using System.Data.Common;

namespace BxDALforADONET
{
    /// <summary>
    /// A transaction on an open ADO.NET connection that the caller hands in.
    /// </summary>
    public class BxADONETTransaction : IDisposable
    {
        private DbConnection myConnection;
        private DbTransaction myTransaction;

        public BxADONETTransaction(DbConnection connection)
        {
            myConnection = connection;
            myTransaction = connection.BeginTransaction();
        }

        internal DbCommand CreateCommand(string sql)
        {
            DbCommand cmd = myConnection.CreateCommand();
            // Providers such as SqlClient refuse a command on a connection with a pending
            // transaction unless Transaction is set.
            cmd.Transaction = myTransaction;
            cmd.CommandText = sql;
            return cmd;
        }

        public void Commit()
        {
            myTransaction.Commit();
        }

        public void Rollback()
        {
            myTransaction.Rollback();
        }

        public void Dispose()
        {
            // Only the transaction is disposed; the connection stays with the caller.
            myTransaction.Dispose();
        }
    }
}
