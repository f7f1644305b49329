/*
 * Converts amounts between the company's local currency and other currencies, using exchange rates
 * read through the DI API bridge object for a given date, or today by default. The constructor
 * reads the local and system currency codes once. Each conversion returns the amount unchanged
 * when the currency is the local one; otherwise it looks up the rate and multiplies or divides
 * according to ExchangeRatePostingDirect, which is read lazily from the company's admin settings.
 * A conversion between two foreign currencies goes through local currency in two steps. Each
 * method returns true or false for success, and on a failed lookup the out parameter holds the
 * input value.
 */
using System;
using System.Globalization;

using SAPbobsCOM;

using BxLibCore;

namespace BxDALforSBODIAPI
{
    /// <summary>
    /// Converts between local currency and arbitrary currency.
    /// </summary>
    /// <remarks>
    /// Usage: Please keep these in mind when using this class:
    /// <list type="number">
    ///     <item>exchange rate = rate of currency per unit of local currency</item>
    ///     <item>ExchangeRatePostingDirect and direct quote use opposite values.</item>
    ///     <item>conversion to local value is as per accounting standards</item>
    ///     <item>conversion from local value may be useful in ARs that are to be collected or for budgeting</item> 
    ///     <item>set ExchangeRatePostingDirect according to the value of
    /// Fundamentals | Accounting Setup | Exchange Rate Indirect Quote</item>
    /// </list>
    /// </remarks>
    public class BxSBOCurrencyConverter
    {
        private Company myCompany;
        private SBObob myCurrencyObject;
        private string myLocalCurrency;
        private string mySystemCurrency;

        /// <summary>
        /// Read from the company's admin info on the first get and cached in the nullable field. A
        /// set overrides the cached value, and setting the field back to null makes the next get
        /// query the company again.
        /// </summary>
        public bool ExchangeRatePostingDirect
        { get
            {
                if (!myExchangeRatePostingDirect.HasValue)
                {
                    myExchangeRatePostingDirect 
                        = myCompany.GetCompanyService().GetAdminInfo().DirectIndirectRate == BoYesNoEnum.tYES;
                }
                return myExchangeRatePostingDirect.Value;
            }
            set
            { myExchangeRatePostingDirect = value; }
        }
        public bool? myExchangeRatePostingDirect = null;

        public BxSBOCurrencyConverter(Company company)
        {
            myCompany = company;
            // The bridge object is kept for the life of the converter and is used for every later
            // rate lookup; both currency codes come from the first field of its recordsets and
            // stay fixed for this instance.
            myCurrencyObject = (SBObob)myCompany.GetBusinessObject(BoObjectTypes.BoBridge);
            myLocalCurrency = myCurrencyObject.GetLocalCurrency().Fields.Item(0).Value as string;
            mySystemCurrency = myCurrencyObject.GetSystemCurrency().Fields.Item(0).Value as string;
        }

        public string LocalCurrency
        { get { return myLocalCurrency; } }

        public string SystemCurrency
        { get { return mySystemCurrency; } }

        public bool GetCurrencyRate(string currency, out decimal rate)
        {
            return GetCurrencyRate(currency, DateTime.Today, out rate);
        }

        /// <summary>
        /// Returns exchange rate for given date.
        /// </summary>
        public bool GetCurrencyRate(string currency, DateTime date, out decimal rate)
        {
            try
            {
                Recordset rs = myCurrencyObject.GetCurrencyRate(currency, date);
                if (rs.RecordCount > 0)
                {
                    // The field value is parsed from its string form using the current culture. A
                    // value that does not parse counts as a failure, the same as an empty
                    // recordset.
                    if (Decimal.TryParse(rs.Fields.Item(0).Value.ToString(), out rate))
                        return true;
                }
            }
            catch (Exception ex)
            {
                BxCoreUtility.DebugWriteLine("GetCurrencyRate error " + currency + ", " + date.ToString() + " " + ex.ToString());
            }
            // Reached on no rows, a parse failure or any exception. The rate becomes 1, so a
            // caller that ignores the return value leaves amounts unscaled.
            rate = 1.0m;
            return false;
        }

        public bool ConvertToLocalCurrency(decimal value, string currency, out decimal convertedValue)
        {
            return ConvertToLocalCurrency(value, currency, DateTime.Today, out convertedValue);
        }

        public bool ConvertToLocalCurrency(decimal value, string currency, DateTime date, out decimal convertedValue)
        {
            // The match ignores case, so 'eur' and 'EUR' are treated alike and no rate is looked
            // up for the local currency.
            if (String.Compare(currency, LocalCurrency, true, CultureInfo.InvariantCulture) == 0)
            {
                convertedValue = value;
                return true;
            }
            decimal rate;
            if (GetCurrencyRate(currency, date, out rate))
            {
                // With a rate of 1.25 per local unit, 100 foreign becomes 125 local when direct,
                // and 80 local (100 / 1.25) when indirect.
                convertedValue = ExchangeRatePostingDirect ? value * rate : value / rate;
                return true;
            }
            convertedValue = value;
            return false;
        }

        public bool ConvertFromLocalCurrency(decimal value, string currency, out decimal convertedValue)
        {
            return ConvertFromLocalCurrency(value, currency, DateTime.Today, out convertedValue);
        }

        public bool ConvertFromLocalCurrency(decimal value, string currency, DateTime date, out decimal convertedValue)
        {
            if (String.Compare(currency, LocalCurrency, true, CultureInfo.InvariantCulture) == 0)
            {
                convertedValue = value;
                return true;
            }
            decimal rate;
            if (GetCurrencyRate(currency, date, out rate))
            {
                // This inverts the to-local formula. With a rate of 1.25, 125 local becomes 100
                // foreign when direct, and 100 local becomes 125 foreign when indirect.
                convertedValue = ExchangeRatePostingDirect ? value / rate : value * rate;
                return true;
            }
            convertedValue = value;
            return false;
        }

        public bool ConvertCurrency(decimal value, string fromCurrency, string toCurrency, out decimal convertedValue)
        {
            return ConvertCurrency(value, fromCurrency, toCurrency, DateTime.Today, out convertedValue);
        }

        public bool ConvertCurrency(decimal value, string fromCurrency, string toCurrency, DateTime date, out decimal convertedValue)
        {
            // Both steps write into the same out variable. If the second step fails,
            // convertedValue holds the intermediate local amount and the method returns false.
            if (ConvertToLocalCurrency(value, fromCurrency, date, out convertedValue))
            {
                if (ConvertFromLocalCurrency(convertedValue, toCurrency, date, out convertedValue))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
