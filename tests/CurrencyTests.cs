/*
 * Tests BxSBOCurrencyConverter against the test company's currencies: local EUR, system USD, USD
 * at 0.95 and CHF at 1.05 on RateDay. NewConverter builds the converter in a read-only transaction
 * and rolls it back at once, so every test uses the converter after that rollback. The tests check
 * the quote direction, failures that leave the amount unconverted and
 * BxUtility.ToCurrencyPrecision.
 */
using System;

using BxDALforSBODIAPI;
using SAPbobsCOM;
using Xunit;

namespace BxDALforSBODIAPI.Tests
{
    public class CurrencyTests
    {
        private static readonly DateTime RateDay = new DateTime(2026, 12, 1);

        private static BxSBOCurrencyConverter NewConverter()
        {
            BxSBODITransaction tx = TestCompany.Start(readOnly: true);
            try { return new BxSBOCurrencyConverter(tx.Company); }
            finally { tx.Rollback(); }
        }

        [Fact]
        public void RatesAndConversionsFollowTheQuoteDirection()
        {
            BxSBOCurrencyConverter c = NewConverter();
            Assert.Equal("EUR", c.LocalCurrency);
            Assert.Equal("USD", c.SystemCurrency);
            decimal v;
            // With direct posting, to-local multiplies: 100 USD × 0.95 = 95 EUR. From-local
            // divides: 95 / 0.95 = 100.
            Assert.True(c.GetCurrencyRate("USD", RateDay, out v));
            Assert.Equal(0.95m, v);
            Assert.True(c.ExchangeRatePostingDirect);

            Assert.True(c.ConvertToLocalCurrency(100m, "USD", RateDay, out v));
            Assert.Equal(95m, v);
            Assert.True(c.ConvertFromLocalCurrency(95m, "USD", RateDay, out v));
            Assert.Equal(100m, v);
            // The cross conversion goes through the local currency: 105 CHF × 1.05 gives EUR, then
            // ÷ 0.95 gives USD.
            Assert.True(c.ConvertCurrency(105m, "CHF", "USD", RateDay, out v));
            Assert.Equal(105m * 1.05m / 0.95m, v);
            // "eur" matches the local currency despite its case, so no rate is looked up and 100
            // stays 100.
            Assert.True(c.ConvertToLocalCurrency(100m, "eur", out v));
            Assert.Equal(100m, v);

            // Indirect quoting swaps the operations: to-local divides (95 / 0.95 = 100) and
            // from-local multiplies.
            c.ExchangeRatePostingDirect = false;
            Assert.True(c.ConvertToLocalCurrency(95m, "USD", RateDay, out v));
            Assert.Equal(100m, v);
            Assert.True(c.ConvertFromLocalCurrency(100m, "USD", RateDay, out v));
            Assert.Equal(95m, v);
        }

        [Fact]
        public void AnUnknownCurrencyOrDayLeavesTheValueUnconverted()
        {
            BxSBOCurrencyConverter c = NewConverter();
            decimal v;
            Assert.False(c.GetCurrencyRate("XYZ", RateDay, out v));
            // A failed lookup still sets the rate to 1 rather than 0.
            Assert.Equal(1m, v);
            Assert.False(c.ConvertToLocalCurrency(100m, "USD", RateDay.AddDays(1), out v));
            Assert.Equal(100m, v);
            // The USD leg succeeds (100 × 0.95 = 95) and the XYZ leg fails, so v keeps the partial
            // result 95.
            Assert.False(c.ConvertCurrency(100m, "USD", "XYZ", RateDay, out v));
            Assert.Equal(95m, v);
        }

        [Fact]
        public void ToCurrencyPrecisionRoundsThenTruncates()
        {
            Func<decimal, RoundingSysEnum, CurrenciesDecimalsEnum, decimal> p =
                (v, r, d) => BxUtility.ToCurrencyPrecision(v, new Currencies { Rounding = r, Decimals = d });
            // With no rounding, 1.239 at two decimals is cut to 1.23, not rounded to 1.24.
            Assert.Equal(1.23m, p(1.239m, RoundingSysEnum.rs_NoRounding, CurrenciesDecimalsEnum.cd_AmountTwoDec));
            Assert.Equal(12.35m, p(12.33m, RoundingSysEnum.rs_RoundToDot05, CurrenciesDecimalsEnum.cd_Amount));
            Assert.Equal(3m, p(2.5m, RoundingSysEnum.rs_RoundToDot50, CurrenciesDecimalsEnum.cd_Amount));
            Assert.Equal(15m, p(13.3m, RoundingSysEnum.rs_RoundToFive, CurrenciesDecimalsEnum.cd_Amount));
            Assert.Equal(1.3m, p(1.26m, RoundingSysEnum.rs_RoundToOneTenth, CurrenciesDecimalsEnum.cd_AmountTwoDec));
            // -7.99 gives -7, so the cut goes toward zero.
            Assert.Equal(-7m, p(-7.99m, RoundingSysEnum.rs_NoRounding, CurrenciesDecimalsEnum.cd_AmountOnePoint));
        }
    }
}
