using System;

namespace BxLibCore
{
    /// <summary>
    /// A failed statement, keeping the SQL for the caller.
    /// </summary>
    public class BxDALException : Exception
    {
        private string mySQLStatement;

        public BxDALException(string message, Exception innerException, string sqlStatement, object parameters)
            : base(message + ": " + sqlStatement, innerException)
        {
            mySQLStatement = sqlStatement;
        }

        public string SQLStatement
        {
            get { return mySQLStatement; }
        }
    }
}
