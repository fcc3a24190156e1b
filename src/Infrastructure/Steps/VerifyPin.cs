/*
 * Checks the session pin with one VerifyPin command. The step returns true only when the response
 * ends in "K0"; otherwise it logs the response, sets session.TransactionFaultReason and returns
 * false.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps
{
    using System;
    using System.Diagnostics;
    using Garsabex.Platform.Core.Models.Infrastructure;
    using Client;
    using Garsabex.Platform.Implementations.SymitarConnect.Models;

    public class VerifyPin : TransctionStep
    {
        public override bool RunStep()
        {
            var session = (ImpSession)Session;
            var configuration = (ImpConfiguration)Configuration;
            var socketConnection = session.SocketConnection;
            // The interpolation turns a null pin into an empty string, so Contains cannot throw. A
            // pin containing a tilde is refused without sending any command.
            if ($"{session.Pin}".Contains("~"))
            {
                Trace.TraceWarning("SymitarConnect: VerifyPin Failed: invalid pin");
                session.TransactionFaultReason = "VerifyPin Failed";
                return false;
            }

            var command = string.Format(Client.Commands.VerifyPin, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername,  Configuration.SysPassword);
         
            var response = socketConnection.SendCommand(command);
            // Only the end of the response is tested, so any text after "K0" makes the check fail.
            if (response.EndsWith("K0"))
            {
                return true;
            }

            Trace.TraceWarning($"SymitarConnect: VerifyPin Failed:{response}");
            session.TransactionFaultReason = "VerifyPin Failed";
            return false;
        }

    }
}
