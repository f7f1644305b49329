using System;

namespace BxDALInterfaces
{
    /// <summary>
    /// The transaction as the DAL passes it around.
    /// </summary>
    public interface BxIDALTransaction : IDisposable
    {
        TxISQLRecordset GetRecordset(string sql);
        void Commit();
        void Rollback();
    }
}
