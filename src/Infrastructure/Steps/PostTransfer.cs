/*
 * Posts a transfer between two of the session's accounts, both under the same member id. The
 * amount is sent in cents and the scheduled date as the effective date. Each side must match
 * exactly one session account by both number and type, or Single throws. A null response, or one
 * lacking "~K0~", sets session.TransactionFaultReason and returns false.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps
{
    using System;
    using System.Diagnostics;
    using Garsabex.Platform.Core.Models.Infrastructure;

    using System.Linq;

    using Client;
    using Garsabex.Platform.Implementations.SymitarConnect.Models;

    public class PostTransfer : TransctionStep
    {
        public override bool RunStep()
        {
            var session = (ImpSession)Session;
            var configuration = (ImpConfiguration)Configuration;
            var socketConnection = session.SocketConnection;

            // field JTRDATE seems to only want MMddyyyy
            // field JTREFFECTDATE seem to only want yyyyMMdd

            var requestFields = "";
            var transfer = session.Transfer;

            var sourceAccount = session.Accounts.Single(a => a.AccountNumber == transfer.SourceAccount.AccountNumber && a.AccountType == transfer.SourceAccount.AccountType);
            requestFields += $"~JTRFMACCT={session.Member.MemberId}";
            requestFields += $"~JTRFMID={sourceAccount.AccountNumber}";
            requestFields += $"~JTRFMTYPE={sourceAccount.AccountType}";

            // The receiving side is written with the same member id as the source, so the transfer
            // always stays within one member's accounts.
            var receivingAccount = session.Accounts.Single(b => b.AccountNumber == transfer.ReceivingAccount.AccountNumber && b.AccountType == transfer.ReceivingAccount.AccountType);
            requestFields += $"~JTRTOACCT={session.Member.MemberId}";
            requestFields += $"~JTRTOID={receivingAccount.AccountNumber}";
            requestFields += $"~JTRTOTYPE={receivingAccount.AccountType}";
            // The amount is rounded to the nearest cent before the cast, so 12.347 becomes 1235
            // cents rather than 1234.
            var amount = (int)Math.Round(transfer.Amount * 100);
            requestFields += $"~JTRAMOUNT={amount}";
            // Only the year, month and day of ScheduledDate are sent; any time part is dropped.
            requestFields += $"~JTREFFECTDATE={transfer.ScheduledDate:yyyyMMdd}";
            requestFields += "~JTRDATE";

            var postTransferCommand = string.Format(Client.Commands.PostTransfer, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername, Configuration.SysPassword, requestFields);

            var postTransferResponse = socketConnection.SendCommand(postTransferCommand);
            if ((postTransferResponse?.IndexOf("~K0~") ?? -1) < 0)
            {
                Trace.TraceWarning($"SymitarConnect: PostTransfer Failed:{postTransferResponse}");
                session.TransactionFaultReason = "PostTransfer Failed";
                return false;
            }

            return true;
        }
    }
}
