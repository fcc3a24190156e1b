/*
 * Writes a warning code into one of eight warning slots on the member record and then freezes the
 * account, using three commands sent in order over the session's socket connection. The slot
 * inquiry must contain "~K0". Its fields are scanned for slots 1 to 8, taking the first empty slot
 * or else the slot with the earliest expiration. The warning write must succeed before the freeze
 * is sent. Each failure logs a warning, sets session.TransactionFaultReason to "CreateAudioBlock
 * Failed" and returns false.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using Client;
    using Core.Models.Infrastructure;
    using Models;

    public class CreateAudioBlock : TransctionStep
    {
        public override bool RunStep()
        {
            var session = (ImpSession)Session;
            var configuration = (ImpConfiguration)Configuration;
            var socketConnection = session.SocketConnection;

            var requestFields = "";

            // requestFields is still empty at this point, so the inquiry carries no extra fields.
            var checkOpenWarningSlotsCommand = string.Format(Client.Commands.CheckOpenWarningSlots, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername, configuration.SysPassword, requestFields);

            var checkOpenWarningSlotsResponse = socketConnection.SendCommand(checkOpenWarningSlotsCommand);
            
            var index = checkOpenWarningSlotsResponse.IndexOf("~K0");
            if (index < 0)
            {
                Trace.TraceWarning($"SymitarConnect: CreateAudioBlock Failed:{checkOpenWarningSlotsResponse}");
                session.TransactionFaultReason = "CreateAudioBlock Failed";
                return false;
            }

            var slotNumber = 0;
            // Starts at the largest possible date, so the first parsed expiration always replaces
            // it.
            var expireDate = DateTime.MaxValue;
            // Skips "~K0" and the character after it, so the split starts at the first returned
            // field.
            index = index + 4;
            var opernWarningSlotsResponseParts = checkOpenWarningSlotsResponse.Substring(index, (checkOpenWarningSlotsResponse.Length - index)).Split('~');

            for (var i = 1; i < 9; i++)
            {
                var target = $@"JWARNINGEXPIRATION:{i}";
                // Each of slots 1 to 8 must appear in the response. If one is missing, j is -1 and
                // the indexer on the next line throws.
                var j = Array.IndexOf(opernWarningSlotsResponseParts, opernWarningSlotsResponseParts.FirstOrDefault(t => t.Contains(target)));
                var currentWarning = opernWarningSlotsResponseParts[j].Replace(target + "=", "");
                if (currentWarning == "00000000")
                {
                    // A free slot is taken at once
                    slotNumber = i;
                    break;
                }
                // Any value other than eight zeros must parse as yyyyMMdd, or ParseExact throws.
                // Only a strictly earlier date replaces the current pick, so on a tie the lower
                // slot is kept: if slots 2 and 5 share the earliest date, slot 2 is chosen.
                var warningExpirationDate = DateTime.ParseExact(currentWarning, "yyyyMMdd", CultureInfo.InvariantCulture);
                if (DateTime.Compare(warningExpirationDate, expireDate) < 0)
                {
                    slotNumber = i;
                    expireDate = warningExpirationDate;
                }
            }

            if (slotNumber > 0)
            {
                requestFields += $"~JWARNINGCODE:{slotNumber}=67";
                var createWarningOnSlotCommand = string.Format(Client.Commands.CreateWarningOnSlot, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername, configuration.SysPassword, requestFields);

                var createWarningOnSlotResponse = socketConnection.SendCommand(createWarningOnSlotCommand);
                // A null response counts as a failure through the ?? -1 fallback, and the freeze
                // below is then never sent.
                if ((createWarningOnSlotResponse?.IndexOf("~K0") ?? -1) < 0)
                {
                    Trace.TraceWarning($"SymitarConnect: CreateAudioBlockFailed:{createWarningOnSlotResponse}");

                    session.TransactionFaultReason = "CreateAudioBlock Failed";
                    return false;
                }

                // freeze account
                var freezeAccountCommand = string.Format(Client.Commands.FreezeAccount, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername, configuration.SysPassword);

                var freezeAccountResponse = socketConnection.SendCommand(freezeAccountCommand);
                if ((freezeAccountResponse?.IndexOf("~K0") ?? -1) < 0)
                {
                    Trace.TraceWarning($"SymitarConnect: CreateAudioBlockFailed:{freezeAccountResponse}");

                    session.TransactionFaultReason = "CreateAudioBlock Failed";
                    return false;
                }

            }

            return true;
        }
    }
}
