// Stand-in for the SAP Business One DI API over SQLite, written for this project's tests and
// example; not SAP's code.
//
// The currency data comes from two plain tables of this stand-in:
//   OADM (MainCurncy TEXT, SysCurrncy TEXT, DirectRate TEXT)        one row; DirectRate 'Y' or 'N'
//   ORTT (Currency TEXT, RateDate DATETIME, Rate REAL)              one row per currency and day
// RateDate is text 'yyyy-MM-dd HH:mm:ss' or 'yyyy-MM-dd'; rates are matched on the date part.
using System;
using System.Globalization;

namespace SAPbobsCOM
{
    public class SBObob
    {
        private readonly Company myCompany;

        internal SBObob(Company company)
        {
            myCompany = company;
        }

        /// <summary>
        /// One row with the local currency code in field 0.
        /// </summary>
        public Recordset GetLocalCurrency()
        {
            return Query("SELECT MainCurncy FROM OADM LIMIT 1");
        }

        /// <summary>
        /// One row with the system currency code in field 0.
        /// </summary>
        public Recordset GetSystemCurrency()
        {
            return Query("SELECT SysCurrncy FROM OADM LIMIT 1");
        }

        /// <summary>
        /// The rate of the currency on that day in field 0, or no row when it is unknown.
        /// </summary>
        public Recordset GetCurrencyRate(string currency, DateTime date)
        {
            return Query("SELECT Rate FROM ORTT WHERE Currency = @p0 AND date(RateDate) = date(@p1) LIMIT 1",
                currency, date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        private Recordset Query(string sql, params object[] args)
        {
            var rs = new Recordset(myCompany);
            rs.Run(sql, args);
            return rs;
        }
    }
}
