namespace TxDataSets
{
    public class TxDataSet
    {
        /// <summary>
        /// The kinds of statement that the audit records.
        /// </summary>
        public enum VVMessageTypeEnum
        {
            dsvmtSQL,
            dsvmtInfo,
            dsvmtModify,
            dsvmtDelete
        }
    }
}
