/*
 * Carries the settings of one company connection. The constructor values can't change once set,
 * while the version code, server type, connection flag and company clock stay writable, and each
 * instance owns its own BxLogger.
 */
using System;

namespace BxLibCore
{
    /// <summary>
    /// The settings of a connection to a company database.
    /// </summary>
    public class BxDBConnectionParams
    {
        /// <summary>
        /// Members take 0 to 7 in declaration order, so ds_HANA is 3 and an unset DbServerType is
        /// ds_MSSQL2005.
        /// </summary>
        public enum DbServerTypeEnum
        {
            ds_MSSQL2005,
            ds_MSSQL2008,
            ds_MSSQL2012,
            ds_HANA,
            ds_MSSQL2016,
            ds_MSSQL2017,
            ds_MSSQL2019,
            ds_MSSQL2022
        }

        public BxDBConnectionParams(string server, string companyDB, string userName, string password,
            string language, string saUser, string saPassword)
        {
            Server = server;
            CompanyDB = companyDB;
            UserName = userName;
            Password = password;
            Language = language;
            SAUser = saUser;
            SAPassword = saPassword;
        }

        /// <summary>
        /// The seven-argument constructor leaves Timeout at 0.
        /// </summary>
        public BxDBConnectionParams(string server, string companyDB, string userName, string password,
            string language, string saUser, string saPassword, int timeout)
            : this(server, companyDB, userName, password, language, saUser, saPassword)
        {
            Timeout = timeout;
        }

        public string Server { get; private set; }
        public string CompanyDB { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public string Language { get; private set; }
        public string SAUser { get; private set; }
        public string SAPassword { get; private set; }
        public int Timeout { get; private set; }

        /// <summary>
        /// The DI API version code, such as "902000". It may be empty.
        /// </summary>
        public string SBOVersionCode { get; set; }
        /// <summary>
        /// False unless set.
        /// </summary>
        public bool ForceUnTrustedConnectionWithSBODI { get; set; }
        public DbServerTypeEnum DbServerType { get; set; }

        /// <summary>
        /// A fixed clock for the company; null means the local clock.
        /// </summary>
        public DateTime? CompanyTime { get; set; }

        /// <summary>
        /// Created along with the params object, so each BxDBConnectionParams has its own logger,
        /// which cannot be replaced.
        /// </summary>
        public BxLogger Logger { get; } = new BxLogger();

        /// <summary>
        /// With CompanyTime set, every call returns that same value; otherwise it returns the local
        /// DateTime.Now.
        /// </summary>
        public DateTime GetDateTimeNow()
        {
            return CompanyTime ?? DateTime.Now;
        }
    }
}
