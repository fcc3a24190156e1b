/*
 * Places a stop payment on one check, or on a range of checks, drawn on the session's share
 * account, and then posts the fee. This takes three commands, and each response must contain "~K0"
 * before the next command is sent. The inquiry reads the account's hold record: an empty or absent
 * JLOCATOR selects a new item (JFMTYPE 0), and any other value selects maintenance of the existing
 * one (JFMTYPE 1). Each failure logs the response from its first "~K", minus the tilde, sets
 * session.TransactionFaultReason and returns false.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps
{
    using System;
    using System.Diagnostics;
    using Garsabex.Platform.Core.Models.Infrastructure;

    using System.Linq;

    using Client;
    using Garsabex.Platform.Implementations.SymitarConnect.Models;

    // https://www.documentation.symitar.com/Documentation/Symitar/Symitar/16/Normal/Document.htm#operator/opelr25e.htm

    public class StopPayment : TransctionStep
    {
        public override bool RunStep()
        {
            var session = (ImpSession)Session;
            var configuration = (ImpConfiguration)Configuration;
            var socketConnection = session.SocketConnection;

            var request = "";
            // Only a share account (type "S") with the target's number qualifies; Single throws if
            // there is none or more than one.
            var account = session.Accounts.Single(a => a.AccountNumber == session.TargetAccount.AccountNumber && a.AccountType == "S");
            var newStopPaymentStarPointItem = false;

            // STEP 1: INQUIRY
            request = "";
            request += $"~HACCOUNT#{session.Member.MemberId}:SHARE#{account.AccountNumber}:HOLD";
            request += "~JTYPE";
            request += "~JEFFECTIVEDATE";
            request += "~JEXPIRATIONDATE";
            request += "~JREFERENCE1";
            request += "~JREFERENCE2";
            request += "~JLOCATOR";
            request += "~JSTOPPAYCODE";

            var stopPaymentInquiry = string.Format(Client.Commands.InquireStopPayment, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername,  Configuration.SysPassword, request);
            Trace.TraceInformation("SymitarConnect: StopPayment Inquiry Command sent");

            var stopPaymentInquiryResponse = socketConnection.SendCommand(stopPaymentInquiry);
            Trace.TraceInformation($"SymitarConnect: StopPayment Inquiry Response: {stopPaymentInquiryResponse}");

            var index = stopPaymentInquiryResponse.IndexOf("~K0");
            if (index < 0)
            {
                // The message starts one character past "~K", which drops the tilde. If "~K" is
                // absent, -1 + 1 gives 0 and the full response is logged.
                var errorIndex = stopPaymentInquiryResponse?.IndexOf("~K")+1;
                var message = stopPaymentInquiryResponse.Substring((int) errorIndex);
                Trace.TraceWarning($"SymitarConnect: StopPayment Inquiry Failed: {message}");
               
                session.TransactionFaultReason = "StopPayment Inquiry Failed";
                return false;
            }

            // The split starts at "~K0" itself, so element 0 is empty and element 1 holds the
            // status, which keeps any found field at an index above 0.
            var responseParts = stopPaymentInquiryResponse.Substring(index, (stopPaymentInquiryResponse.Length - index)).Split('~');
            var i = Array.IndexOf(responseParts, responseParts.FirstOrDefault(t => t.Contains("JLOCATOR")));
            // A missing JLOCATOR field and a blank one both mark the request as a new item.
            if (string.IsNullOrWhiteSpace(i > 0 ? responseParts[i].Replace("JLOCATOR=", "") :"")){
                newStopPaymentStarPointItem = true;
            }

            // PAD ON THE LEFT WITH ZERO TO GET TO 10 DIGITS.
            var checkNumber = session.StopCheckNumber;
            // Example: "1234" becomes "0000001234". A number that is already ten or more
            // characters long is left unchanged.
            checkNumber = checkNumber.PadLeft(10, '0');

            // Without a range end, the stop covers a single check, and the start number doubles as
            // the end.
            var stopCheckRangeLastNumber = session.StopCheckRangeLastNumber ?? session.StopCheckNumber;
            stopCheckRangeLastNumber = stopCheckRangeLastNumber.PadLeft(10, '0');

            // A tilde would start a new field in the tilde-delimited request, so such numbers are
            // refused before any change is sent.
            if (checkNumber.Contains("~") || stopCheckRangeLastNumber.Contains("~"))
            {
                Trace.TraceWarning("SymitarConnect: StopPayment File Maintenance Failed: invalid check number");

                session.TransactionFaultReason = "StopPayment File Maintenance Failed";
                return false;
            }

            // STEP 2: FILE MAINTENANCE
            request = "";
            var fmType = newStopPaymentStarPointItem ? 0 : 1;
            request += $"~JFMTYPE={fmType}";
            request += $"~HSHARE#{account.AccountNumber}:HOLD";
            request += $"~JREFERENCE1={checkNumber}";
            // JREFERENCE2 is sent only for a real range. Because the comparison is made after
            // padding, "1234" and "01234" are equal and count as a single check.
            if (stopCheckRangeLastNumber != checkNumber)
            {
                request += $"~JREFERENCE2={stopCheckRangeLastNumber}";
            }
            request += "~JTYPE=7";
            request += "~JSTOPPAYCODE=0";

            var stopPaymentFileMaintenance = string.Format(Client.Commands.StopPaymentFileMaintenance, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername,  Configuration.SysPassword, request);
            Trace.TraceInformation("SymitarConnect: StopPayment File Maintenance Command sent");

            var stopPaymentFileMaintenanceResponse = socketConnection.SendCommand(stopPaymentFileMaintenance);
            Trace.TraceInformation($"SymitarConnect: StopPayment File Maintenance Response: {stopPaymentFileMaintenanceResponse}");

            if (stopPaymentFileMaintenanceResponse.IndexOf("~K0") < 0)
            {
                var errorIndex = stopPaymentFileMaintenanceResponse?.IndexOf("~K") + 1;
                var message = stopPaymentFileMaintenanceResponse.Substring((int)errorIndex);
                Trace.TraceWarning($"SymitarConnect: StopPayment File Maintenance Failed:{message}");

                session.TransactionFaultReason = "StopPayment File Maintenance Failed";
                return false;
            }

            // STEP 3: POST SPOT FEE
            request = "";
            request += $"~JTRFMTYPE={account.AccountType}";
            request += $"~JTRFMID={account.AccountNumber}";

            // The padded start check number is passed as an extra format argument after the
            // request fields.
            var spotDecisioningCommand = string.Format(Client.Commands.PostStopPaymentFee, Guid.NewGuid(), session.Member.MemberId, session.Pin, configuration.SysUsername,  Configuration.SysPassword, request, checkNumber);

            var spotDecisioningResponse = socketConnection.SendCommand(spotDecisioningCommand);
            Trace.TraceInformation($"SymitarConnect: StopPayment Post Stop Payment Fee Response: {spotDecisioningResponse}");
            // When this fee step fails, the stop from step 2 has already been sent, and nothing
            // here reverses it.
            if (spotDecisioningResponse.IndexOf("~K0") < 0)
            {
                var errorIndex = spotDecisioningResponse?.IndexOf("~K") + 1;
                var message = spotDecisioningResponse.Substring((int)errorIndex);
                Trace.TraceWarning($"SymitarConnect: StopPayment  Post Stop Payment Fee Failed:{message}");

                session.TransactionFaultReason = "StopPayment  Post Stop Payment Fee Failed";
                return false;
            }

            return true;
        }
    }
}
