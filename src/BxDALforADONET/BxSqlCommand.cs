using System.Data.Common;

namespace BxDALforADONET
{
    /// <summary>
    /// A statement run on the connection and inside the transaction of a BxADONETTransaction.
    /// </summary>
    public class BxSqlCommand
    {
        private DbCommand myCommand;

        public BxSqlCommand(string sql, BxADONETTransaction transaction)
        {
            myCommand = transaction.CreateCommand(sql);
        }

        /// <summary>
        /// The first column of the first row, or null when there is no row.
        /// </summary>
        public object ExecuteScalar()
        {
            return myCommand.ExecuteScalar();
        }

        public DbDataReader ExecuteReader()
        {
            return myCommand.ExecuteReader();
        }
    }
}
