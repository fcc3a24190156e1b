/*
 * Loads the member's open loan accounts from the core system and appends them to session.Accounts.
 * It asks for all loan ids and then all close dates, pairs them by position, and for each loan
 * whose close date is all zeros sends a balance query and parses the reply by field position.
 * Loans of type 29 need one more query for maturity date and dividends. Every reply is read from
 * just after its "~K0~" marker and split on '~'. A missing marker in either list reply, or lists
 * of different lengths, stops the step with a fault reason on the session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Garsabex.Platform.Core.Interfaces;
using Garsabex.Platform.Core.Models.Infrastructure;
using Garsabex.Platform.Implementations.SymitarConnect.Models;
using Garsabex.Platform.Implementations.SymitarConnect.Client;

namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps
{
    public class GetLoans : TransctionStep
    {
        public override bool RunStep()
        {
            var session = (ImpSession)this.Session;
            var config = (ImpConfiguration)this.Configuration;
            var connection = session.SocketConnection;

            var memberCommand = string.Format(Commands.LoanIds,
                                                     Guid.NewGuid(),
                                                     session.Member.MemberId,
                                                     session.Pin,
                                                     config.SysUsername, this.Configuration.SysPassword);

            var memberOutput = connection.SendCommand(memberCommand);
            // IndexOf returns -1 when the marker is absent, which makes accountStart 3, so the < 4
            // test means no marker; when the marker is found at index 10, accountStart is 14, the
            // first character after it.
            var accountStart = memberOutput.IndexOf("~K0~") + 4;
            if (accountStart < 4)
            {
                Trace.TraceWarning(string.Format("SymitarConnect: No Account Found:{0}", memberOutput));
                session.TransactionFaultReason = "No Accounts Returned";
                return false;
            }


            var accountClosedDateCommand = string.Format(Commands.GetLoanCloseDates,
                                                     Guid.NewGuid(),
                                                     session.Member.MemberId,
                                                     session.Pin,
                                                     config.SysUsername, this.Configuration.SysPassword);

            var accountClosedDateOutput = connection.SendCommand(accountClosedDateCommand);
            var accountClosedDateStart = accountClosedDateOutput.IndexOf("~K0~") + 4;
            if (accountClosedDateStart < 4)
            {
                Trace.TraceWarning(string.Format("SymitarConnect: No Account ClosedDates Found:{0}", accountClosedDateOutput));
                session.TransactionFaultReason = "No Accounts ClosedDates Returned";
                return false;
            }

            var accounts = new List<Account>();
            var accountKeys = memberOutput.Substring(accountStart, memberOutput.Length - accountStart).Split('~');
            var accountClosedDateKeys = accountClosedDateOutput.Substring(accountClosedDateStart, accountClosedDateOutput.Length - accountClosedDateStart).Split('~');

            // Ids and close dates are matched only by index, so the two replies must have the same
            // field count; otherwise a close date could be applied to the wrong loan.
            if (accountClosedDateKeys.Length != accountKeys.Length)
            {
                Trace.TraceWarning(string.Format("SymitarConnect: Accounts ClosedDates mismatch{0}{1}", memberOutput, accountClosedDateOutput));
                session.TransactionFaultReason = " Accounts ClosedDates mismatch";
                return false;
            }

            for (int i = 0; i < accountKeys.Length; i++)
            {
                // Only loans whose close date is eight zeros, meaning never closed, are kept; any
                // other close date skips the loan without a query.
                if (accountClosedDateKeys[i] == "JCLOSEDATE=00000000")
                {
                    var account = new Account()
                    {
                        AccountNumber = accountKeys[i].Replace("JID=", ""),

                    };
                    // These two field names are passed into the balance command as extra requested
                    // fields, and the parser below expects them as the last two fields, at
                    // positions 9 and 10.
                    string commandPhrase = "~JSTATEMENTOLDBALANCE";
                    commandPhrase += "~JPASTDUEAMOUNT";


                    var balanceCommand = string.Format(Commands.GetLoanBalances,
                                                             Guid.NewGuid(),
                                                             session.Member.MemberId,
                                                             session.Pin,
                                                             account.AccountNumber,
                                                             config.SysUsername, this.Configuration.SysPassword, commandPhrase);

                    var balanceOutput = connection.SendCommand(balanceCommand);

                    var balanceOutputStart = balanceOutput.IndexOf("~K0~") + 4;
                    // When the balance reply has no marker, the loan is left out without failing
                    // the step, unlike a missing marker in the list replies.
                    if (balanceOutputStart >= 4)
                    {
                        var balanceOutputKeys = balanceOutput.Substring(balanceOutputStart, balanceOutput.Length - balanceOutputStart).Split('~');
                        // Fields are read by fixed position, each with its name prefix stripped,
                        // so the reply must list them in exactly this order with at least 11
                        // fields; a shorter reply throws IndexOutOfRangeException.
                        account.AccountDescription = balanceOutputKeys[0]?.Replace("JDESCRIPTION=", "");
                        account.AccountType = "L";
                        account.AccountSubType = balanceOutputKeys[1]?.Replace("JTYPE=", "");
                        account.CurrentBalance = double.Parse(balanceOutputKeys[2]?.Replace("J59=", "") ?? "0", CultureInfo.InvariantCulture);
                        account.AvailableBalance = double.Parse(balanceOutputKeys[3]?.Replace("JAVAILABLECREDIT=", "") ?? "0", CultureInfo.InvariantCulture);
                        // Interest values are parsed and turned back into strings, so "0012.50" is
                        // stored as "12.5", formatted in the invariant culture.
                        account.InterestPrevYTD = double.Parse(balanceOutputKeys[4]?.Replace("JINTERESTLASTYEAR=", "") ?? "0", CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                        account.InterestYTD = double.Parse(balanceOutputKeys[5]?.Replace("JINTERESTYTD=", "") ?? "0", CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                        // A due date of eight zeros means none and leaves PaymentDueDate null; any
                        // other value must be eight digits in yyyyMMdd form or ParseExact throws.
                        account.PaymentDueDate = balanceOutputKeys[6] != "JDUEDATE=00000000" ? DateTime.ParseExact(balanceOutputKeys[6]?.Replace("JDUEDATE=", ""), "yyyyMMdd", CultureInfo.InvariantCulture).ToString() : null;
                        account.PaymentAmount = double.Parse(balanceOutputKeys[7]?.Replace("JPAYMENTDUE=", "") ?? "0", CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                        // Payoff, statement and past-due amounts keep the raw text after the
                        // prefix, unlike the parsed balances above.
                        account.PayoffAmount = balanceOutputKeys[8]?.Replace("JPAYOFFAMOUNT=", "") ?? "0";
                        account.StatementBalance = balanceOutputKeys[9]?.Replace("JSTATEMENTOLDBALANCE=", "") ?? "0";
                        account.PastDueAmount = balanceOutputKeys[10]?.Replace("JPASTDUEAMOUNT=", "") ?? "0";

                        accounts.Add(account);

                        switch (account.AccountSubType)
                        {
                            //CD
                            case "29":
                                // Type 29 (marked CD) is the only loan type that gets a detail
                                // query; its reply is read as maturity date, then dividends this
                                // year, then dividends last year; an all-zero maturity date leaves
                                // MaturityDate null, and any other must be yyyyMMdd or ParseExact throws.
                                commandPhrase = "~JDIVYTD~JDIVLASTYEAR";
                                var detailCommand = string.Format(Commands.GetLoanData,
                                                         Guid.NewGuid(),
                                                         session.Member.MemberId,
                                                         session.Pin,
                                                         account.AccountNumber,
                                                         config.SysUsername, this.Configuration.SysPassword, commandPhrase);

                                var detailOutput = connection.SendCommand(detailCommand);

                                var detailOutputStart = detailOutput.IndexOf("~K0~") + 4;
                                // A detail reply without the marker leaves the detail fields unset.
                                if (detailOutputStart < 4)
                                {
                                    break;
                                }
                                var detailKeys = detailOutput.Substring(detailOutputStart, detailOutput.Length - detailOutputStart).Split('~');


                                account.MaturityDate = detailKeys[0] != "JMATURITYDATE=00000000" ? DateTime.ParseExact(detailKeys[0].Replace("JMATURITYDATE=", ""), "yyyyMMdd", CultureInfo.InvariantCulture).ToString() : null;
                                account.DividendYTD = detailKeys[1]?.Replace("JDIVYTD=", "");
                                account.DividendPrevYTD = detailKeys[2]?.Replace("JDIVLASTYEAR=", "");
                                break;
                        }

                    }

                }
            }

            // Appending rather than replacing keeps the accounts that an earlier step has already
            // placed on the session.
            if (session.Accounts == null)
            {
                session.Accounts = new List<Account>();
            }

            session.Accounts.AddRange(accounts);
            return true;
        }
    }
}
