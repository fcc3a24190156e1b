/*
 * Does the platform's part and no more, so that each job of the connector runs from the command
 * line: a Ninject kernel, the stand-in ISecurity, BootStrapper.Initalize on this program's folder
 * (where config.json is copied), and one provider call a verb. See README.md for the verbs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Garsabex.Common.Core;
using Garsabex.Common.Core.Interfaces;
using Garsabex.Platform.Core.Enums;
using Garsabex.Platform.Core.Interfaces;
using Garsabex.Platform.Core.Models;
using Garsabex.Platform.Implementations.SymitarConnect;
using Garsabex.Platform.Implementations.SymitarConnect.Client;
using Garsabex.Platform.Implementations.SymitarConnect.Infrastructure;
using Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps;
using Ninject;
using Imp = Garsabex.Platform.Implementations.SymitarConnect.Models;

namespace Example
{
    /// <summary>
    /// Maps command-line verbs onto the connector's provider calls; Main turns the outcome into an
    /// exit code.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns 0 on success, 2 for a usage error and 1 for any other failure.
        /// IndexOutOfRangeException means a usage error: it comes from reading an argument the
        /// command line lacks (a[0] with no arguments at all) or from Run's default case for an
        /// unknown verb.
        /// </summary>
        public static int Main(string[] args)
        {
            // ISecurity is bound before Initalize runs. VerifyPin later resolves it again from
            // this same kernel.
            var kernel = new StandardKernel();
            kernel.Bind<ISecurity>().To<Base64Security>();
            // The same folder is handed to ImpConfigurationManager in VerifyPin, so both read the
            // one config.json copied beside the program.
            new BootStrapper(kernel).Initalize(AppContext.BaseDirectory);
            try
            {
                Run(kernel, args);
                return 0;
            }
            catch (IndexOutOfRangeException)
            {
                Console.WriteLine("usage: member|accounts|transactions|recent|transfer|checkrequest|stoppayment|changepin|audioblock|verifypin ID PIN ... (see README.md)");
                return 2;
            }
            catch (Exception e)
            {
                Console.WriteLine($"failed: {e.GetType().Name}: {e.Message}");
                return 1;
            }
        }

        /// <summary>
        /// a[0] is the verb, a[1] the member id and a[2] the PIN for every verb. Each provider is
        /// resolved by the binding name "SymitarConnect". Optional trailing arguments are detected
        /// from a.Length.
        /// </summary>
        private static void Run(IKernel kernel, string[] a)
        {
            switch (a[0])
            {
                case "member":
                    var member = kernel.Get<IMemberProvider>("SymitarConnect").GetMember(a[1], a[2]);
                    Console.WriteLine($"{member.MemberId} {member.FirstName} {member.LastName}");
                    break;
                case "accounts":
                    foreach (var account in kernel.Get<IAccountProvider>("SymitarConnect").GetAccounts(a[1], a[2]))
                    {
                        Console.WriteLine($"{account.AccountNumber} {account.AccountDescription}: {account.AccountType} {account.AccountSubType} {account.AccountTransferAccess}, balance {account.CurrentBalance:0.00}, available {account.AvailableBalance:0.00}");
                    }

                    break;
                case "transactions":
                    // Both dates are passed only when both are given (more than five arguments).
                    // With just a start date (five arguments), both stay null.
                    Print(kernel.Get<ITransactionProvider>("SymitarConnect").GetTransactions(a[1], a[2], a[3], a.Length > 5 ? Date(a[4]) : (DateTime?)null, a.Length > 5 ? Date(a[5]) : (DateTime?)null));
                    break;
                case "recent":
                    // a[4] is the number of transactions, parsed with the current culture. An
                    // optional a[5] reaches the provider as the "AccountType" entry of
                    // ExtendedData.
                    Print(kernel.Get<ITransactionProvider>("SymitarConnect").GetTransactions(a[1], a[2], a[3], int.Parse(a[4]), a.Length > 5 ? new ExtendedData { ["AccountType"] = a[5] } : null));
                    break;
                case "transfer":
                    // The amount is parsed with the invariant culture, so "12.50" means twelve and
                    // a half on any machine. The accounts go through Account below, so each may
                    // carry a :TYPE suffix.
                    var transfer = new Transfer { SourceAccount = Account(a[3]), ReceivingAccount = Account(a[4]), Amount = decimal.Parse(a[5], CultureInfo.InvariantCulture), ScheduledDate = a.Length > 6 ? Date(a[6]) : (DateTime?)null };
                    kernel.Get<ITransferProvider>("SymitarConnect").DoTransfer(a[1], a[2], transfer);
                    Console.WriteLine($"transferred {transfer.Amount:0.00} from {a[3]} to {a[4]}");
                    break;
                case "checkrequest":
                    var check = new Check { AccountNumber = a[3], Amount = decimal.Parse(a[4], CultureInfo.InvariantCulture) };
                    // Prints the boolean the provider returns, not a check number.
                    Console.WriteLine($"check of {check.Amount:0.00} requested from {a[3]}: {kernel.Get<ICheckRequestProvider>("SymitarConnect").CheckRequest(a[1], a[2], check)}");
                    break;
                case "stoppayment":
                    // An optional a[5] is passed as the last check number of a range. Without it,
                    // null is passed.
                    kernel.Get<ITransactionProvider>("SymitarConnect").StopPayment(a[1], a[2], a[3], a[4], a.Length > 5 ? a[5] : null);
                    Console.WriteLine($"stop payment placed on {a[3]} for check {a[4]}{(a.Length > 5 ? " to " + a[5] : "")}");
                    break;
                case "changepin":
                    kernel.Get<IMemberProvider>("SymitarConnect").ChangePin(a[1], a[2], a[3]);
                    Console.WriteLine("PIN changed");
                    break;
                case "audioblock":
                    Console.WriteLine($"audio block placed: {kernel.Get<IMemberProvider>("SymitarConnect").CreateAudioBlock(a[1], a[2])}");
                    break;
                case "verifypin":
                    VerifyPin(kernel, a[1], a[2]);
                    Console.WriteLine("PIN verified");
                    break;
                default:
                    // Thrown so that an unknown verb reaches Main's usage message and exit code 2.
                    throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Verifies a PIN without any provider. It opens its own socket from the connector's
        /// configuration and runs a transaction whose only step is VerifyPin.
        /// </summary>
        private static void VerifyPin(IKernel kernel, string memberId, string pin)
        {
            var configurationManager = new ImpConfigurationManager(AppContext.BaseDirectory, kernel.Get<ISecurity>());
            // The cast throws InvalidCastException if the manager returns another Configuration
            // type; Main reports that with exit code 1.
            var config = (Imp.ImpConfiguration)configurationManager.GetConfiguration();
            // The using block disposes the connection whether verification succeeds or throws.
            using (var connection = kernel.Get<ISocketConnection>())
            {
                if (!connection.Open(config.BackendAddress, config.Port, config.ServerCertificateName, config.forceAccept))
                {
                    throw new Exception("Socket Connection Failed");
                }

                var transaction = new Garsabex.Platform.Core.Models.Infrastructure.Transaction();
                transaction.Add(1, new VerifyPin());
                // The session is the only way the step receives the member id, the PIN and the
                // open connection.
                var session = new Imp.ImpSession { Member = new Imp.Member { MemberId = memberId }, Pin = pin, SocketConnection = connection };
                // When Complete reports failure, the reason left on the session becomes the
                // exception message. Main prints it and returns 1.
                if (!new ImpTransactionManager(transaction, session, configurationManager).Complete())
                {
                    throw new Exception(session.TransactionFaultReason);
                }
            }
        }

        /// <summary>
        /// Only the exact yyyy-MM-dd form is accepted. Anything else throws FormatException, which
        /// Main reports with exit code 1.
        /// </summary>
        private static DateTime Date(string value) => DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// An account given as NUMBER or NUMBER:TYPE, TYPE an AccountType name.
        /// </summary>
        private static Account Account(string value)
        {
            // Parts after a second colon are ignored.
            var parts = value.Split(':');
            // "0001:Savings" gives number 0001 and type Savings, while "0001" alone gives Normal.
            // The type name is matched case-sensitively, and an unknown name makes Enum.Parse
            // throw ArgumentException.
            return new Account { AccountNumber = parts[0], AccountType = parts.Length > 1 ? (AccountType)Enum.Parse(typeof(AccountType), parts[1]) : AccountType.Normal };
        }

        private static void Print(List<Transaction> transactions)
        {
            foreach (var t in transactions)
            {
                // Amounts print with two decimals. The check number prints even when it is 0.
                Console.WriteLine($"{t.TransactionId} {t.TransactionDate} {t.TransactionType} {t.TransactionCode} {t.TransactionAmount:0.00} check {t.CheckNumber} {t.TransactionDescription}");
            }
        }
    }
}
