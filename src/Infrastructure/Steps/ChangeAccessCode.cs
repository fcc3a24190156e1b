/*
 * Replaces the member's JAUDIOACCESS value in two round trips over the session's socket
 * connection: an inquiry, then a change request that carries session.NewPin. Both commands are
 * built from the member id, the session pin and the configured system credentials, and each gets a
 * fresh Guid as its first format argument. The change request is sent only after the inquiry
 * response contains "~K0" after its first character. Any failure logs a warning, sets
 * session.TransactionFaultReason and returns false; true means both commands passed.
 */
using Garsabex.Platform.Core.Models.Infrastructure;
using Garsabex.Platform.Implementations.SymitarConnect.Client;
using Garsabex.Platform.Implementations.SymitarConnect.Models;
using System;
using System.Diagnostics;

namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps
{
    public class ChangeAccessCode : TransctionStep
    {
        public override bool RunStep()
        {
            var session = (ImpSession)Session;
            var configuration = (ImpConfiguration)Configuration;
            var socketConnection = session.SocketConnection;

            var requestFields = "";

            // First do an inquiry of the audio access
            requestFields += "~HPREFERENCE";
            requestFields += $"~JAUDIOACCESS=ALL"; // return the audio code of the member

            var inquireAccessCodeCommand = string.Format(Client.Commands.AccessCodeInquiry, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername, configuration.SysPassword, requestFields);

            var inquireAccessCodeResponse = socketConnection.SendCommand(inquireAccessCodeCommand);
            // A null response makes this comparison false and goes to the else branch, and "~K0"
            // found at position 0 is also treated as a failure.
            if (inquireAccessCodeResponse?.IndexOf("~K0") > 0)
            {
                requestFields = "";

                var newPin = $"{session.NewPin}";
                // The interpolation turns a null NewPin into an empty string, so Contains cannot
                // throw. A tilde would start a new field in the tilde-delimited request, so such a
                // pin is refused before the change is sent.
                if (newPin.Contains("~"))
                {
                    Trace.TraceWarning("SymitarConnect: ChangeAccessCode Failed: invalid access code");

                    session.TransactionFaultReason = "ChangeAccessCode Failed";
                    return false;
                }

                // Then change audio access pin
                requestFields += "~HPREFERENCE=0";
                requestFields += $"~JAUDIOACCESS={newPin}";

                var changeAccessCodeCommand = string.Format(Client.Commands.ChangeAccessCode, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername, configuration.SysPassword, requestFields);

                var changeAccessCodeResponse = socketConnection.SendCommand(changeAccessCodeCommand);
                if (changeAccessCodeResponse?.IndexOf("~K0") < 0)
                {
                    // The logged message starts one character past the first "~K", which drops the
                    // tilde: "...~K5..." gives "K5...". If "~K" is absent, -1 + 1 gives 0 and the
                    // whole response is logged.
                    var errorIndex = changeAccessCodeResponse?.IndexOf("~K") + 1;
                    var message = changeAccessCodeResponse.Substring((int)errorIndex);
                    Trace.TraceWarning($"SymitarConnect: ChangeAccessCode Failed:{message}");

                    session.TransactionFaultReason = "ChangeAccessCode Failed";
                    return false;
                }
            }
            else
            {
                Trace.TraceWarning($"SymitarConnect: ChangeAccessCode Failed:{inquireAccessCodeResponse}");

                session.TransactionFaultReason = "ChangeAccessCode Failed";
                return false;
            }

            return true;
        }
    }
}
