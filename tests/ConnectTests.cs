/*
 * Tests for connecting a DI company through BxUtility and for sharing it through
 * BxSBODITransactionCache. The theory checks how SBOVersionCode decides the DI language, trusted
 * or untrusted login and the server type. Other tests check the failure message for an unknown
 * company database, copying connection settings out of a Company, and a transaction cache built
 * from an application's company. They also check that an application company that is not connected
 * is refused.
 */
using System;

using BxDALforSBODIAPI;
using BxLibCore;
using SAPbobsCOM;
using Xunit;

namespace BxDALforSBODIAPI.Tests
{
    public class ConnectTests
    {
        private static BxDBConnectionParams Params(string companyDB, string sboVersionCode)
        {
            // An empty password, the language as the text "ln_German" and "sa"/"secret" as the
            // database user. "sa" is the DbUserName the theory expects when the login is
            // untrusted.
            return new BxDBConnectionParams(TestCompany.Server, companyDB, "manager", "", "ln_German", "sa", "secret") { SBOVersionCode = sboVersionCode };
        }

        /// <summary>
        /// Columns are the version code, whether the login must end up untrusted, the language the
        /// DI company should get, the server type set on the params and the DI server type
        /// expected. 15 has no named member here, so it is cast.
        /// </summary>
        [Theory]
        [InlineData("", false, SBODIVVLanguageEnum.ln_German, BxDBConnectionParams.DbServerTypeEnum.ds_HANA, BoDataServerTypes.dst_HANADB)]
        [InlineData("900000", false, SBODIVVLanguageEnum.ln_German, BxDBConnectionParams.DbServerTypeEnum.ds_HANA, BoDataServerTypes.dst_HANADB)]
        [InlineData("902001", true, SBODIVVLanguageEnum.ln_English, BxDBConnectionParams.DbServerTypeEnum.ds_HANA, BoDataServerTypes.dst_HANADB)]
        [InlineData("1000000", true, SBODIVVLanguageEnum.ln_German, BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2019, (BoDataServerTypes)15)]
        public void TheVersionCodeSetsLanguageAndTrust(string version, bool untrusted, SBODIVVLanguageEnum language,
            BxDBConnectionParams.DbServerTypeEnum serverType, BoDataServerTypes diServerType)
        {
            BxDBConnectionParams p = Params(TestCompany.DB, version);
            p.DbServerType = serverType;
            Company c = BxUtility.ConnectDICompany(p);
            Assert.True(c.Connected);
            Assert.Equal(language, (SBODIVVLanguageEnum)c.language);
            // Params never sets ForceUnTrustedConnectionWithSBODI, so ConnectDICompany must write
            // it back into p; c.UseTrusted is always its opposite.
            Assert.Equal(untrusted, p.ForceUnTrustedConnectionWithSBODI);
            Assert.Equal(!untrusted, c.UseTrusted);
            Assert.Equal(untrusted ? "sa" : null, c.DbUserName);
            Assert.Equal(diServerType, c.DbServerType);
            c.Disconnect();
        }

        [Fact]
        public void AMissingCompanyFailsWithTheDIError()
        {
            // xUnit's Assert.Throws matches the exact type, so a subclass of Exception would fail
            // this test.
            var ex = Assert.Throws<Exception>(() => BxUtility.ConnectDICompany(Params("NOSUCH", "")));
            Assert.StartsWith("Connection to company failed: ", ex.Message);
            Assert.Contains("NOSUCH", ex.Message);
        }

        [Fact]
        public void ConnectionParamsAreTakenFromTheCompany()
        {
            Company c = new CompanyClass { Server = "srv", CompanyDB = "DB", UserName = "u", Password = "pw", language = SBODIVVLanguageEnum.ln_German, DbServerType = BoDataServerTypes.dst_MSSQL2012 };
            BxDBConnectionParams p = BxUtility.ConstructDbConnectionParams(c, "sa", "sapw");
            Assert.Equal(new[] { "srv", "DB", "u", "pw", "ln_German", "sa", "sapw" }, new[] { p.Server, p.CompanyDB, p.UserName, p.Password, p.Language, p.SAUser, p.SAPassword });
            Assert.Equal(BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2012, p.DbServerType);
            // Changing the company after ConstructDbConnectionParams and calling SetDBServerType
            // again updates p. The raw value 10 maps to ds_MSSQL2016.
            c.DbServerType = (BoDataServerTypes)10;
            BxUtility.SetDBServerType(c, p);
            Assert.Equal(BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2016, p.DbServerType);
        }

        [Fact]
        public void TheApplicationsCompanyServesTheTransactions()
        {
            Company company = BxUtility.ConnectDICompany(Params(TestCompany.DB, ""));
            var cache = new BxSBODITransactionCache();
            // The application wraps the already connected company, and transactions started
            // afterwards hand out that same object.
            cache.ConnectCompanyObjectsUsingTheApplication(new SAPbouiCOM.Application(company), company);
            BxSBODITransaction tx = cache.StartTransaction(TestCompany.Params(), false);
            Assert.Same(company, tx.Company);
            Assert.False(tx.ExportImportMode);
            // Switching the mode on and then off still reads true, so once set it stays set for
            // this transaction.
            tx.ExportImportMode = true;
            tx.ExportImportMode = false;
            Assert.True(tx.ExportImportMode);
            tx.Rollback();

            // Removing the database disconnects the shared company and drops it, so GetCompany
            // gives null.
            cache.RemoveFromSharedCompanies(TestCompany.DB);
            Assert.False(company.Connected);
            Assert.Null(cache.GetCompany(TestCompany.DB));
        }

        [Fact]
        public void AnUnconnectedApplicationCompanyIsRefused()
        {
            // Never connected, so the cache must throw with this exact message.
            Company company = new CompanyClass { Server = TestCompany.Server, CompanyDB = TestCompany.DB };
            var ex = Assert.Throws<Exception>(() => new BxSBODITransactionCache().ConnectCompanyObjectsUsingTheApplication(new SAPbouiCOM.Application(company), company));
            Assert.Equal("Application company not connected", ex.Message);
        }
    }
}
