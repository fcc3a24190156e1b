/*
 * Tests how ImpMapper turns the connector's raw account and transaction records, whose fields hold
 * letter codes and cent amounts, into the platform's typed models. Account type, subtype and
 * transfer access must follow from the type letter and subtype code. Amounts must become decimals
 * in whole units, with blank or non-numeric text read as zero. Transaction type and code must
 * follow from their letters, with null or unknown letters falling back to Debit and Other.
 */
using Garsabex.Platform.Core.Enums;
using Garsabex.Platform.Implementations.SymitarConnect.Mapping;
using Xunit;

namespace SymitarConnect.Tests
{
    public class MappingTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test case, so no mapper state carries from
        /// one row to the next.
        /// </summary>
        private readonly ImpMapper mapper = new ImpMapper();

        /// <summary>
        /// "8" and "08" expect different results (Money_Market/ExternalTransfers against
        /// Savings/Unknown), so the subtype is matched as text, not as a number. The unknown type
        /// "X" expects Savings and Unknown. Every row expects AccountSubType.Loan, the enum's first
        /// value.
        /// </summary>
        [Theory]
        [InlineData("S", "50", AccountType.Loan, AccountSubType.Loan, AccountAccess.ExternalTransfers)]
        [InlineData("S", "25", AccountType.CD, AccountSubType.Loan, AccountAccess.Blocked)]
        [InlineData("S", "8", AccountType.Money_Market, AccountSubType.Loan, AccountAccess.ExternalTransfers)]
        [InlineData("S", "6", AccountType.Savings, AccountSubType.Loan, AccountAccess.Internal)]
        [InlineData("S", "97", AccountType.Savings, AccountSubType.Loan, AccountAccess.Blocked)]
        [InlineData("S", "08", AccountType.Savings, AccountSubType.Loan, AccountAccess.Unknown)]
        [InlineData("L", "8", AccountType.Money_Market, AccountSubType.Loan, AccountAccess.ExternalTransfers)]
        [InlineData("L", "29", AccountType.Loan, AccountSubType.Loan, AccountAccess.Internal)]
        [InlineData("L", "91", AccountType.CD, AccountSubType.Loan, AccountAccess.Blocked)]
        [InlineData("L", "7", AccountType.Savings, AccountSubType.Loan, AccountAccess.Unknown)]
        [InlineData("X", "1", AccountType.Savings, AccountSubType.Loan, AccountAccess.Unknown)]
        public void AccountTypesComeFromTheTypeAndSubtypeCodes(string type, string subType, AccountType accountType, AccountSubType accountSubType, AccountAccess access)
        {
            // The source is the connector's own Account model, whose type and subtype are strings.
            var account = this.mapper.Map<Garsabex.Platform.Core.Models.Account>(new Garsabex.Platform.Implementations.SymitarConnect.Models.Account { AccountType = type, AccountSubType = subType });

            Assert.Equal((accountType, accountSubType, access), (account.AccountType, account.AccountSubType, account.AccountTransferAccess));
        }

        [Fact]
        public void AccountAmountsAreCentsAndYearToDateFollowsTheTypeCode()
        {
            // CurrentBalance is set as a number while the other amounts are strings. The blank
            // PastDueAmount is expected to map to 0.
            var source = new Garsabex.Platform.Implementations.SymitarConnect.Models.Account { CurrentBalance = -500, PastDueAmount = " ", InterestYTD = "1999", DividendYTD = "7" };

            // The same source is mapped twice, changing only the type letter. This shows which
            // year-to-date field is used: InterestYTD for "L" and DividendYTD for "S".
            source.AccountType = "L";
            var loan = this.mapper.Map<Garsabex.Platform.Core.Models.Account>(source);
            source.AccountType = "S";
            var share = this.mapper.Map<Garsabex.Platform.Core.Models.Account>(source);

            // -500 cents gives -5.00, and InterestYTD "1999" gives 19.99.
            Assert.Equal((-5.00m, 0m, 19.99m), (loan.CurrentBalance, loan.PastDueAmount, loan.IntOrDivYTD));
            Assert.Equal(0.07m, share.IntOrDivYTD);
        }

        /// <summary>
        /// A null type letter expects Debit, and the unknown code letter "Q" expects Other.
        /// </summary>
        [Theory]
        [InlineData("P", "A", TransactionType.Credit, TransactionCode.AutomatedTellerMachine)]
        [InlineData("D", "K", TransactionType.Credit, TransactionCode.Check)]
        [InlineData("W", "B", TransactionType.Debit, TransactionCode.Fee)]
        [InlineData(null, "Q", TransactionType.Debit, TransactionCode.Other)]
        public void TransactionTypesAndCodesComeFromTheirLetters(string type, string code, TransactionType transactionType, TransactionCode transactionCode)
        {
            // CheckNumber "n/a" is expected to map to 0. TransactionAmount "-1250" cents is
            // expected to map to -12.50.
            var transaction = this.mapper.Map<Garsabex.Platform.Core.Models.Transaction>(new Garsabex.Platform.Implementations.SymitarConnect.Models.Transaction { TransactionType = type, TransactionCode = code, CheckNumber = "n/a", TransactionAmount = "-1250" });

            Assert.Equal((transactionType, transactionCode, 0, -12.50m), (transaction.TransactionType, transaction.TransactionCode, transaction.CheckNumber, transaction.TransactionAmount));
        }
    }
}
