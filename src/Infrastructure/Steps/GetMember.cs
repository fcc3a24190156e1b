/*
 * Sends one GetMember command for the session's member and copies the returned last and first
 * names onto session.Member. Failure is reported by throwing rather than by returning false:
 * session.TransactionFaultReason is set first, then ArgumentNullException is thrown for a blank
 * response and AuthenticationException for one without "~K0~". If neither happens, the step
 * returns true.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps
{
    using System;
    using System.Diagnostics;
    using System.Security.Authentication;
    using Garsabex.Platform.Core.Models.Infrastructure;
    using Client;
    using Garsabex.Platform.Implementations.SymitarConnect.Models;

    public class GetMember : TransctionStep
    {
        public override bool RunStep()
        {
            var session = (ImpSession)Session;
            var configuration = (ImpConfiguration)Configuration;
            var socketConnection = session.SocketConnection;
            var command = string.Format(Client.Commands.GetMember, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername,  Configuration.SysPassword);
            
            Trace.TraceInformation("SymitarConnect: Get Member Command sent");

            var response = socketConnection.SendCommand(command);
            if (string.IsNullOrWhiteSpace(response))
            {
                Trace.TraceError($"SymitarConnect: No Response: {response}");
                session.TransactionFaultReason = "No Response";
                throw new ArgumentNullException();
            }

            Trace.TraceInformation($"SymitarConnect: Get Member Response: {response}");
            // IndexOf gives -1 when "~K0~" is missing, which becomes 3 here. Any match gives at
            // least 4, so the check below catches only the missing case.
            var index = response.IndexOf("~K0~") + 4;
            if (index < 4)
            {
                Trace.TraceWarning($"SymitarConnect: No Member Found: {response}");
                session.TransactionFaultReason = "No Member Returned";
                throw new AuthenticationException();
            }

            var parts = response.Substring(index, response.Length - index).Split('~');
            // The names are read by position: the first field after "~K0~" is taken as the last
            // name and the second as the first name. The response must therefore list them in that
            // order and hold at least two fields, or the indexer throws.
            session.Member.FirstName = parts[1].Replace("JFIRST=", "");
            session.Member.LastName = parts[0].Replace("JLAST=", "");
            
            return true;
        }

    }
}
