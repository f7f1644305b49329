using System;

namespace BxDALInterfaces
{
    /// <summary>
    /// A forward-reading SQL recordset of a DAL transaction.
    /// </summary>
    public interface TxISQLRecordset : IDisposable
    {
        bool EoF { get; }
        void MoveFirst();
        void MoveNext();
        object GetFieldValue(string name);
        string GetFieldString(string name);
    }
}
