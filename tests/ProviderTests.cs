/*
 * Runs the SymitarConnect providers end to end against a CoreServer loaded from data.json. xUnit
 * builds a new class instance for each test and calls Dispose after it, so each test gets its own
 * server and a Platform whose config points at that server's port. Tests resolve providers from
 * the Platform's kernel and call them with the shared member credentials. They then check the
 * mapped results, or read the server's live member JSON through core.Member to see what the
 * providers wrote. Some tests edit that JSON first to set up cases the shipped data lacks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using CoreStandIn;
using Garsabex.Common.Core;
using Garsabex.Platform.Core.Enums;
using Garsabex.Platform.Core.Interfaces;
using Garsabex.Platform.Core.Models;
using Garsabex.Platform.Implementations.SymitarConnect.Client;
using Garsabex.Platform.Implementations.SymitarConnect.Infrastructure;
using Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps;
using Garsabex.Platform.Implementations.SymitarConnect.Models;
using Transfer = Garsabex.Platform.Core.Models.Transfer;
using Newtonsoft.Json.Linq;
using Ninject;
using Xunit;

namespace SymitarConnect.Tests
{
    /// <summary>
    /// One test a job: each runs through the providers that BootStrapper binds, against the core
    /// stand-in on its shipped data, started on a free port for that test alone.
    /// </summary>
    public class ProviderTests : IDisposable
    {
        /// <summary>
        /// Every test signs in as this member; tests that expect failure use 9999 as a PIN the
        /// member does not have.
        /// </summary>
        private const string MemberId = "100001";
        private const string Pin = "1234";
        private readonly CoreServer core;
        private readonly Platform platform;

        public ProviderTests()
        {
            // Port 0 is passed and the port actually used is read back from core.Port for the
            // Platform's config.
            this.core = new CoreServer(Path.Combine(AppContext.BaseDirectory, "data.json"), 0);
            this.platform = new Platform(this.core.Port);
        }

        /// <summary>
        /// Only the core server is torn down here, after each test.
        /// </summary>
        public void Dispose() => this.core.Dispose();

        /// <summary>
        /// Returns the member's entry in the named list whose ID matches, and throws if none does.
        /// Edits the providers make to the core show up in it, so tests read balances and holds
        /// straight from it.
        /// </summary>
        private JObject Record(string list, string id) => (JObject)this.core.Member(MemberId)[list].First(r => (string)r["ID"] == id);

        /// <summary>
        /// Gives the member loan 0004 of type 29, the one loan type with a detail query, and no
        /// maturity date (eight zeros).
        /// </summary>
        private void AddShareSecuredLoan() => ((JArray)this.core.Member(MemberId)["LOAN"]).Add(JObject.Parse(
            @"{ ID: '0004', CLOSEDATE: '00000000', DESCRIPTION: 'Share Secured', TYPE: '29', 59: '300000', AVAILABLECREDIT: '0', INTERESTLASTYEAR: '0', INTERESTYTD: '0',
                DUEDATE: '00000000', PAYMENTDUE: '0', PAYOFFAMOUNT: '300000', STATEMENTOLDBALANCE: '300000', PASTDUEAMOUNT: '0', MATURITYDATE: '00000000', DIVYTD: '0', DIVLASTYEAR: '0' }"));

        [Fact]
        public void GetAccountsListsOpenSharesThenOpenLoansMapped()
        {
            var accounts = this.platform.Provider<IAccountProvider>().GetAccounts(MemberId, Pin).ToList();

            // Shares come before loans in the result. In the stored JSON, amounts are whole cents:
            // share 0000 holds BALANCE 152500, which maps to CurrentBalance 1525.00.
            Assert.Equal(new[] { "0000", "0009", "0010", "0001", "0003" }, accounts.Select(a => a.AccountNumber));
            var savings = accounts[0];
            Assert.Equal(("Primary Savings", AccountType.Savings, AccountAccess.ExternalTransfers), (savings.AccountDescription, savings.AccountType, savings.AccountTransferAccess));
            Assert.Equal((1525.00m, 1500.00m, 12.50m, 23.10m), (savings.CurrentBalance, savings.AvailableBalance, savings.IntOrDivYTD, savings.IntOrDivPrevYTD));
            Assert.Equal(AccountType.Checking, accounts[2].AccountType);
            var loan = accounts[3];
            // Loan 0001 maps to Credit and Credit_Card, and gets only internal transfer access,
            // unlike the savings share.
            Assert.Equal((AccountType.Credit, AccountSubType.Credit_Card, AccountAccess.Internal), (loan.AccountType, loan.AccountSubType, loan.AccountTransferAccess));
            Assert.Equal((12500.00m, 350.00m, 12620.00m, 12850.00m, 380.00m), (loan.CurrentBalance, loan.PaymentAmount, loan.PayoffAmount, loan.StatementBalance, loan.IntOrDivYTD));
            Assert.Equal((AccountSubType.Mastercard, 4360.00m, 15.00m), (accounts[4].AccountSubType, accounts[4].AvailableBalance, accounts[4].PastDueAmount));
            Assert.All(accounts, a => Assert.Equal(AccountStatusType.Open, a.AccountStatus));

            this.AddShareSecuredLoan();
            // Loans follow shares, so the loan added last is read with Last(). Its type maps to
            // AccountType.Loan, and its 300000 cents map to 3000.00.
            var shareSecured = this.platform.Provider<IAccountProvider>().GetAccounts(MemberId, Pin).Last();
            Assert.Equal(("0004", AccountType.Loan, 3000.00m), (shareSecured.AccountNumber, shareSecured.AccountType, shareSecured.CurrentBalance));
        }

        [Fact]
        public void GetMemberReadsTheNameWithEitherOverload()
        {
            var members = this.platform.Provider<IMemberProvider>();

            // The second overload is called with null as its third argument, and both calls must
            // give the same member.
            foreach (var member in new[] { members.GetMember(MemberId, Pin), members.GetMember(MemberId, Pin, null) })
            {
                Assert.Equal((MemberId, "Ada", "Byron"), (member.MemberId, member.FirstName, member.LastName));
            }
        }

        [Fact]
        public void AWrongPinOrAMemberThatDoesNotExistThrows()
        {
            Assert.Throws<AuthenticationException>(() => this.platform.Provider<IMemberProvider>().GetMember(MemberId, "9999"));
            Assert.Throws<AuthenticationException>(() => this.platform.Provider<IMemberProvider>().GetMember("999999", Pin));
            // A wrong PIN gives AuthenticationException from the member provider, but a plain
            // Exception with this message from the account provider.
            Assert.Equal("No Accounts Returned", Assert.Throws<Exception>(() => this.platform.Provider<IAccountProvider>().GetAccounts(MemberId, "9999")).Message);
        }

        [Fact]
        public void ChangePinReplacesTheAudioAccessCode()
        {
            var members = this.platform.Provider<IMemberProvider>();

            // A new PIN containing '~' is refused. The next line still signs in with the old PIN,
            // so the refused change left it in place.
            Assert.Equal("ChangeAccessCode Failed", Assert.Throws<Exception>(() => members.ChangePin(MemberId, Pin, "56~8")).Message);
            members.ChangePin(MemberId, Pin, "5678");

            Assert.Equal("Ada", members.GetMember(MemberId, "5678").FirstName);
            // After the change only the new PIN is accepted.
            Assert.Throws<AuthenticationException>(() => members.GetMember(MemberId, Pin));
        }

        [Fact]
        public void CreateAudioBlockPutsCode67OnAFreeSlotAndFreezesTheMember()
        {
            Assert.True(this.platform.Provider<IMemberProvider>().CreateAudioBlock(MemberId, Pin));

            var member = this.core.Member(MemberId);
            // The block writes warning code 67 to slot 1 and sets FROZEN to 1.
            Assert.Equal(("67", "1"), ((string)member["WARNINGCODE:1"], (string)member["FROZEN"]));

            // A slot whose warning expires is used only when no slot is free.
            member["WARNINGCODE:1"] = "12";
            member["WARNINGEXPIRATION:1"] = "20270101";
            Assert.True(this.platform.Provider<IMemberProvider>().CreateAudioBlock(MemberId, Pin));
            // Slot 1 keeps code 12, and the second block goes to slot 2.
            Assert.Equal(("12", "67"), ((string)member["WARNINGCODE:1"], (string)member["WARNINGCODE:2"]));
        }

        [Fact]
        public void GetTransactionsOfAShareMapsEachRecordAndSkipsZeroAmounts()
        {
            var transactions = this.platform.Provider<ITransactionProvider>().GetTransactions(MemberId, Pin, "0000", new DateTime(2026, 12, 1), new DateTime(2026, 12, 31));

            // ID 7002 is missing from the expected list, as the test name says zero-amount records
            // are skipped.
            Assert.Equal(new[] { "7001", "7003", "7004", "7005" }, transactions.Select(t => t.TransactionId));
            var first = transactions[0];
            Assert.Equal(("0000", "GROCERY MART", 45.23m, TransactionType.Debit, TransactionCode.PointOfSale), (first.AccountNumber, first.TransactionDescription, first.TransactionAmount, first.TransactionType, first.TransactionCode));
            Assert.Equal((TransactionType.Credit, TransactionCode.ElectronicTransferIn), (transactions[1].TransactionType, transactions[1].TransactionCode));
            // A draft carries its check number, parsed here as 1042.
            Assert.Equal((TransactionCode.Draft, 1042), (transactions[2].TransactionCode, transactions[2].CheckNumber));
            // A transfer-coded withdrawal of code T is a transfer to another member.
            Assert.Equal(TransactionCode.Miscellaneous, transactions[3].TransactionCode);

            // The core's amounts read the same whatever the service's culture.
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-sensitive parse of the
            // core's amounts would not give 45.23.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(45.23m, this.platform.Provider<ITransactionProvider>().GetTransactions(MemberId, Pin, "0000", new DateTime(2026, 12, 1), new DateTime(2026, 12, 31))[0].TransactionAmount);
            }
            finally
            {
                // Restoring the culture in finally keeps de-DE from leaking into later code on
                // this thread, even when the assertion fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GetTransactionsByCountReadsALoanNamedInExtendedData()
        {
            // The count argument of 2 limits the result to two records. ExtendedData names the
            // account as a loan, so loan 0001 is read instead of a share.
            var transactions = this.platform.Provider<ITransactionProvider>().GetTransactions(MemberId, Pin, "0001", 2, new ExtendedData { ["AccountType"] = "Loan" });

            Assert.Equal(new[] { "8001", "8002" }, transactions.Select(t => t.TransactionId));
            Assert.Equal((350.00m, TransactionType.Credit, TransactionCode.CreditTransaction), (transactions[0].TransactionAmount, transactions[0].TransactionType, transactions[0].TransactionCode));
        }

        [Fact]
        public void StopPaymentCreatesAHoldThenRevisesItAndTakesTheFee()
        {
            var transactions = this.platform.Provider<ITransactionProvider>();

            transactions.StopPayment(MemberId, Pin, "0000", "1050", null);
            var hold = (JObject)this.Record("SHARE", "0000")["HOLD"];
            // The check number is stored zero-padded to ten digits. REFERENCE2 stays null when no
            // end of range is given.
            Assert.Equal(("0000001050", null, "7"), ((string)hold["REFERENCE1"], (string)hold["REFERENCE2"], (string)hold["TYPE"]));
            // The hold's locator is kept to prove that the second call revises this same hold and
            // does not create another.
            var locator = (string)hold["LOCATOR"];

            transactions.StopPayment(MemberId, Pin, "0000", "1060", "1065");
            hold = (JObject)this.Record("SHARE", "0000")["HOLD"];
            Assert.Equal((locator, "0000001060", "0000001065"), ((string)hold["LOCATOR"], (string)hold["REFERENCE1"], (string)hold["REFERENCE2"]));
            // The share started at 152500 cents, so 5000 cents, 50.00, have been taken across the
            // two calls.
            Assert.Equal("147500", (string)this.Record("SHARE", "0000")["BALANCE"]);

            // As with the PIN, a '~' in the check number makes the core reject the maintenance.
            Assert.Equal("StopPayment File Maintenance Failed", Assert.Throws<Exception>(() => transactions.StopPayment(MemberId, Pin, "0000", "10~1", null)).Message);
        }

        [Fact]
        public void DoTransferMovesTheAmountInWholeCents()
        {
            var accounts = this.platform.Provider<IAccountProvider>().GetAccounts(MemberId, Pin).ToList();
            var transfers = this.platform.Provider<ITransferProvider>();

            // accounts[0] is share 0000, accounts[2] is share 0010 and accounts[3] is loan 0001,
            // in the order GetAccounts returned them.
            transfers.DoTransfer(MemberId, Pin, new Transfer { SourceAccount = accounts[0], ReceivingAccount = accounts[3], Amount = 19.99m });

            // 19.99 is 1999 cents, so BALANCE goes from 152500 to 150501 and AVAILABLEBALANCE from
            // 150000 to 148001.
            Assert.Equal(("150501", "148001"), ((string)this.Record("SHARE", "0000")["BALANCE"], (string)this.Record("SHARE", "0000")["AVAILABLEBALANCE"]));
            // The loan balance drops by the same 1999 cents, from 1250000 to 1248001.
            Assert.Equal("1248001", (string)this.Record("LOAN", "0001")["59"]);
            var over = new Transfer { SourceAccount = accounts[2], ReceivingAccount = accounts[0], Amount = 842.51m };
            // Share 0010 holds 84250 cents, so 842.51 is one cent too much, and the failed
            // transfer leaves its balance unchanged.
            Assert.Equal("PostTransfer Failed", Assert.Throws<Exception>(() => transfers.DoTransfer(MemberId, Pin, over)).Message);
            Assert.Equal("84250", (string)this.Record("SHARE", "0010")["BALANCE"]);

            // A loan that maps to AccountType.Loan is found again among the member's loans.
            this.AddShareSecuredLoan();
            var shareSecured = this.platform.Provider<IAccountProvider>().GetAccounts(MemberId, Pin).Last();
            transfers.DoTransfer(MemberId, Pin, new Transfer { SourceAccount = accounts[0], ReceivingAccount = shareSecured, Amount = 10.00m });
            // Paying 10.00 into the added loan takes 1000 cents off its 300000.
            Assert.Equal("299000", (string)this.Record("LOAN", "0004")["59"]);
        }

        [Fact]
        public void CheckRequestTakesTheAmountFromTheShare()
        {
            var checks = this.platform.Provider<ICheckRequestProvider>();

            Assert.True(checks.CheckRequest(MemberId, Pin, new Check { AccountNumber = "0000", Amount = 100.00m }));

            // 100.00 is 10000 cents taken off 152500.
            Assert.Equal("142500", (string)this.Record("SHARE", "0000")["BALANCE"]);
            // The same one-cent overdraft on share 0010 makes the check request fail.
            Assert.Equal("PostCheckRequest Failed", Assert.Throws<Exception>(() => checks.CheckRequest(MemberId, Pin, new Check { AccountNumber = "0010", Amount = 842.51m })).Message);
        }

        [Fact]
        public void VerifyPinRunsOverAConnectionTheCallerOpened()
        {
            // The configuration is read through the same manager type the service uses, with
            // Base64Security, so the connection opens with the values Platform wrote.
            var configurationManager = new ImpConfigurationManager(this.platform.BasePath, new Base64Security());
            var config = (ImpConfiguration)configurationManager.GetConfiguration();

            foreach (var (pin, verified) in new[] { (Pin, true), ("9999", false) })
            {
                // Each pass opens and disposes its own connection, so the failed PIN check does
                // not reuse the first pass's socket.
                using var connection = this.platform.Kernel.Get<ISocketConnection>();
                Assert.True(connection.Open(config.BackendAddress, config.Port, config.ServerCertificateName, config.forceAccept));
                var transaction = new Garsabex.Platform.Core.Models.Infrastructure.Transaction();
                // The transaction holds the single VerifyPin step, keyed 1, and the session hands
                // it the caller's open connection.
                transaction.Add(1, new VerifyPin());
                var session = new ImpSession { Member = new Garsabex.Platform.Implementations.SymitarConnect.Models.Member { MemberId = MemberId }, Pin = pin, SocketConnection = connection };

                Assert.Equal(verified, new ImpTransactionManager(transaction, session, configurationManager).Complete());
                // A successful check leaves TransactionFaultReason null, and a failed one sets it
                // to the step's failure message.
                Assert.Equal(verified ? null : "VerifyPin Failed", session.TransactionFaultReason);
            }
        }

        [Fact]
        public void TlsWithASelfSignedCertificateWorksOnlyWithForceAccept()
        {
            // This CoreServer takes a certificate name as a third argument, and the Platforms
            // below use the same name to connect over TLS.
            using var secure = new CoreServer(Path.Combine(AppContext.BaseDirectory, "data.json"), 0, "core.test");

            Assert.Equal("Ada", new Platform(secure.Port, "core.test", 1).Provider<IMemberProvider>().GetMember(MemberId, Pin).FirstName);
            // With forceAccept 0 the same connection fails, so only forceAccept 1 lets the member
            // be read.
            Assert.ThrowsAny<Exception>(() => new Platform(secure.Port, "core.test", 0).Provider<IMemberProvider>().GetMember(MemberId, Pin));
        }
    }
}
