using System.Collections.Generic;
using System.Data;

namespace BxLibCore
{
    /// <summary>
    /// Collects the values written to a row, for the log and the audit.
    /// </summary>
    public class BxDebugValueTrace
    {
        private List<string> myValues = new List<string>();

        public void Add(DataColumn column, object value)
        {
            Add(column.ColumnName, value);
        }

        public void Add(string name, object value)
        {
            myValues.Add(name + "=" + (value == null ? "(NULL)" : value.ToString()));
        }

        public override string ToString()
        {
            return string.Join(", ", myValues);
        }
    }
}
