/*
 * Posts a check request drawn on the session account whose number matches session.Check. The
 * request sends the member id, the account number and type, and the amount in whole cents. A null
 * response, or one without "~K0~", sets session.TransactionFaultReason and returns false;
 * otherwise the step returns true.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps
{
    using System;
    using System.Diagnostics;
    using Garsabex.Platform.Core.Models;
    using Garsabex.Platform.Core.Models.Infrastructure;

    using System.Linq;

    using Client;
    using Garsabex.Platform.Implementations.SymitarConnect.Models;

    public class PostCheckRequest : TransctionStep
    {
        public override bool RunStep()
        {
            var session = (ImpSession)Session;
            var configuration = (ImpConfiguration)Configuration;
            var socketConnection = session.SocketConnection;

            // field JTRDATE seems to only want MMddyyyy
            // field JTREFFECTDATE seem to only want yyyyMMdd

            var requestFields = "";
            var check = session.Check;

            // Only the account number is matched. Single therefore throws if no session account
            // has that number, or if two share it under different types.
            var account = session.Accounts.Single(a => a.AccountNumber == check.AccountNumber );
            
            requestFields += $"~JTRFMACCT={session.Member.MemberId}";
            requestFields += $"~JTRFMID={account.AccountNumber}";
            requestFields += $"~JTRFMTYPE={account.AccountType}";
            // The cast truncates toward zero, so 12.349 becomes 1234 cents rather than being
            // rounded.
            var amount = (int)(check.Amount * 100);
            requestFields += $"~JTRAMOUNT={amount}";
            // JTRDATE is listed with no value, unlike the fields above.
            requestFields += "~JTRDATE";

            var postCheckRequestCommand = string.Format(Client.Commands.PostCheckRequest, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername, Configuration.SysPassword, requestFields);

            var postCheckRequestResponse = socketConnection.SendCommand(postCheckRequestCommand);
            if ((postCheckRequestResponse?.IndexOf("~K0~") ?? -1) < 0)
            {
                Trace.TraceWarning($"SymitarConnect: PostCheckRequest Failed:{postCheckRequestResponse}");
                session.TransactionFaultReason = "PostCheckRequest Failed";
                return false;
            }

            return true;
        }

    }
}
