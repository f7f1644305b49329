/*
 * Tests the life of the pooled DI transaction: commit and rollback, reuse of the same object, the
 * one-transaction limit, read-only mode, the rollback-only state after an error, dispose, and
 * audit rows. Effects are checked by reading the company file directly with TestCompany.Scalar,
 * not through the transaction. Each test ends the transaction it starts, because otherwise the
 * next Start would be refused.
 */
using System;

using BxDALforSBODIAPI;
using BxDALInterfaces;
using Xunit;

namespace BxDALforSBODIAPI.Tests
{
    public class TransactionTests
    {
        private static long Rooms(string code)
        {
            // Gives 0 when no room with that code exists.
            return (long)TestCompany.Scalar("SELECT COUNT(*) FROM [@BXROOM] WHERE Code = @p0", code);
        }

        [Fact]
        public void CommitKeepsRollbackDropsAndThePoolReusesTheTransaction()
        {
            BxSBODITransaction tx = TestCompany.Start();
            Assert.True(tx.InTransaction);
            Assert.True(BxSBODITransactionCache.Me.IsCached(tx));
            // Getting a recordset for an INSERT already runs the statement, so the recordset is
            // disposed right away.
            using (tx.GetRecordset(TestCompany.InsertRoomSql("T1", "kept"))) { }
            tx.Commit();
            // Commit returns the transaction to the pool instead of destroying it, so the next
            // Start gets back the same object.
            Assert.False(tx.InUse);
            Assert.Equal(1, Rooms("T1"));

            BxSBODITransaction again = TestCompany.Start();
            Assert.Same(tx, again);
            using (again.GetRecordset(TestCompany.InsertRoomSql("T2", "dropped"))) { }
            again.Rollback();
            Assert.Equal(0, Rooms("T2"));
        }

        [Fact]
        public void ASecondStartWhileOneIsOpenIsRefused()
        {
            BxSBODITransaction tx = TestCompany.Start();
            try
            {
                // A second Start while the first is still open throws, and the first transaction
                // stays open.
                var ex = Assert.Throws<Exception>(() => TestCompany.Start());
                Assert.Equal("Max number of transactions 1 exhausted", ex.Message);
                Assert.True(tx.InTransaction);
            }
            finally { tx.Rollback(); }
        }

        [Fact]
        public void AReadOnlyTransactionStartsNoDITransaction()
        {
            // A read-only transaction is taken from the pool and marked in use, but it opens no DI
            // transaction and writes no audit rows; Commit only releases it.
            BxIDALTransaction tx = new BxSBODIDALModule(TestCompany.Params()).StartReadOnlyTransaction();
            var sbo = (BxSBODITransaction)tx;
            Assert.True(sbo.IsReadOnly && sbo.InUse);
            Assert.False(sbo.InTransaction);
            Assert.False(sbo.UseAudit);
            tx.Commit();
            Assert.False(sbo.InUse || sbo.IsReadOnly);
        }

        [Fact]
        public void AfterADIErrorOnlyRollbackEndsTheTransaction()
        {
            BxSBODITransaction tx = TestCompany.Start();
            // Error code -2 makes ThrowExceptionOnError throw and also marks the transaction
            // rollback-only.
            Assert.Throws<Exception>(() => tx.ThrowExceptionOnError(-2, "Failed"));
            var ex = Assert.Throws<Exception>(() => tx.Commit());
            Assert.Equal("Cannot commit a RollBack-Only Transaction", ex.Message);
            // The refused Commit leaves the transaction in use; only the Rollback below frees the
            // pool slot.
            Assert.True(tx.InUse);
            tx.Rollback();
            Assert.False(tx.InUse);
            // Starting and committing again proves the slot was released.
            TestCompany.Start().Commit();
        }

        [Fact]
        public void DisposingAnOpenTransactionRollsItBackAndKeepsTheCallersError()
        {
            BxSBODITransaction tx = TestCompany.Start();
            // The cast to Action selects the Assert.Throws overload for a lambda that returns
            // nothing.
            var ex = Assert.Throws<InvalidOperationException>((Action)(() =>
            {
                // Disposing an open transaction rolls it back, and the exception thrown inside the
                // block reaches the caller unchanged.
                using (tx)
                {
                    using (tx.GetRecordset(TestCompany.InsertRoomSql("T3", "open"))) { }
                    throw new InvalidOperationException("failed inside");
                }
            }));
            Assert.Equal("failed inside", ex.Message);
            Assert.False(tx.InUse);
            Assert.Equal(0, Rooms("T3"));
        }

        [Fact]
        public void AuditRowsAreWrittenAtCommitAndGoneAtRollback()
        {
            BxSBODITransaction tx = TestCompany.Start();
            // The SQL strings are kept so that the audit rows can be matched against them word for
            // word.
            string kept = TestCompany.InsertRoomSql("A1", "audited"), dropped = TestCompany.InsertRoomSql("A2", "rolled back");
            using (tx.GetRecordset(kept)) { }
            tx.Commit();
            tx = TestCompany.Start();
            using (tx.GetRecordset(dropped)) { }
            tx.Rollback();

            const string count = "SELECT COUNT(*) FROM BXAUDIT WHERE Statement = @p0";
            Assert.Equal(1L, TestCompany.Scalar(count, kept));
            Assert.Equal(0L, TestCompany.Scalar(count, dropped));
            // The audit user is the DI user name given in TestCompany.Params.
            Assert.Equal("manager", TestCompany.Scalar("SELECT UserName FROM BXAUDIT WHERE Statement = @p0", kept));
            // The inserts into BXAUDIT are not themselves audited.
            Assert.Equal(0L, TestCompany.Scalar("SELECT COUNT(*) FROM BXAUDIT WHERE Statement LIKE @p0", "INSERT INTO BXAUDIT%"));
        }
    }
}
