/*
 * Loads the member's open share accounts from the core system and appends them to
 * session.Accounts. It pairs the share id list with the close date list by position and queries
 * the balance of each share whose close date is all zeros. For known share types it sends one more
 * query for dividends, and for non-regular types also the maturity date. Replies are read after
 * their "~K0~" marker and split on '~'. A missing marker in the id, close date or any balance
 * reply ends the step with a fault reason and nothing added to the session.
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
    public class GetShares : TransctionStep
    {
        /// <summary>
        /// These are the subtypes treated as regular shares: they get dividends only, while every
        /// other subtype in the switch below also asks for a maturity date. The list must stay in
        /// step with the REGULAR cases of that switch.
        /// </summary>
        private static readonly string[] RegularShareTypes = { "1", "2", "3", "5", "7", "10", "11", "13", "30", "40", "41", "80" };

        public override bool RunStep()
        {
            var session = (ImpSession)this.Session;
            var config = (ImpConfiguration)this.Configuration;
            var connection = session.SocketConnection;

            var memberCommand = string.Format(Commands.GetShareIds,
                                                     Guid.NewGuid(),
                                                     session.Member.MemberId,
                                                     session.Pin,
                                                     config.SysUsername, this.Configuration.SysPassword);

            var memberOutput = connection.SendCommand(memberCommand);
            // IndexOf gives -1 without the marker, making accountStart 3, so the < 4 test detects
            // an absent marker.
            var accountStart = memberOutput.IndexOf("~K0~") + 4;
            if (accountStart < 4)
            {
                Trace.TraceWarning(string.Format("SymitarConnect: No Account Found:{0}", memberOutput));
                session.TransactionFaultReason = "No Accounts Returned";
                return false;
            }


            var accountClosedDateCommand = string.Format(Commands.GetShareCloseDates,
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

            // Close dates are paired with ids by index, so differing field counts stop the step
            // instead of marking the wrong share as open or closed.
            if (accountClosedDateKeys.Length != accountKeys.Length)
            {
                Trace.TraceWarning(string.Format("SymitarConnect: Accounts ClosedDates mismatch{0}{1}", memberOutput, accountClosedDateOutput));
                session.TransactionFaultReason = " Accounts ClosedDates mismatch";
                return false;
            }

            for (int i = 0; i < accountKeys.Length; i++)
            {
                // Only shares with an all-zero close date, meaning still open, are queried and
                // listed.
                if (accountClosedDateKeys[i] == "JCLOSEDATE=00000000")
                {
                    var account = new Account()
                    {
                        AccountNumber = accountKeys[i].Replace("JID=", ""),

                    };
                    var balanceCommand = string.Format(Commands.GetShareBalance,
                                                             Guid.NewGuid(),
                                                             session.Member.MemberId,
                                                             session.Pin,
                                                             account.AccountNumber,
                                                             config.SysUsername, this.Configuration.SysPassword);

                    var balanceOutput = connection.SendCommand(balanceCommand);

                    var balanceOutputStart = balanceOutput.IndexOf("~K0~") + 4;
                    // Unlike loans, one share without a balance reply fails the whole step and
                    // discards the shares collected so far, since the local list never reaches the
                    // session.
                    if (balanceOutputStart < 4)
                    {
                        Trace.TraceWarning(string.Format("SymitarConnect: No Share Balances Found:{0}", balanceOutput));
                        session.TransactionFaultReason = "No Share Balances Returned";
                        return false;
                    }
                   var balanceOutputKeys = balanceOutput.Substring(balanceOutputStart, balanceOutput.Length - balanceOutputStart).Split('~');

                    // Fields are read by fixed position: description, balance, available balance,
                    // then type; the reply needs at least four fields or indexing throws.
                    account.AccountDescription = balanceOutputKeys[0]?.Replace("JDESCRIPTION=", "");
                    account.AccountType = "S";
                    // int.Parse accepts only whole numbers, so balances must arrive as integers
                    // without a decimal point; otherwise a FormatException ends the step.
                    account.CurrentBalance = int.Parse(balanceOutputKeys[1]?.Replace("JBALANCE=", "") ?? "0");
                    account.AvailableBalance = int.Parse(balanceOutputKeys[2]?.Replace("JAVAILABLEBALANCE=", "") ?? "0");
                    account.AccountSubType = balanceOutputKeys[3]?.Replace("JTYPE=", "");
                    accounts.Add(account);

                    // Subtypes not listed here, for example 4 or 29, get no detail query and leave
                    // the dividend and maturity fields unset.
                    switch(account.AccountSubType)
                    {
                        //REGULAR
                        case "1":
                        case "2":
                        case "3":
                        case "5":
                        case "7":
                        case "10":
                        case "11":
                        case "13":
                        case "30":
                        case "40":
                        case "41":
                        case "80":
                            //MMS
                        case "6":
                            //Certificate
                        case "50":
                        case "51":
                            //IRA
                        case "60":
                        case "61":
                        case "62":
                        case "63":
                        case "64":
                        case "65":
                            //Forced
                        case "69":

                            var commandPhrase = "";
                            // Worked case: subtype 50 is not regular, so the phrase becomes
                            // ~JMATURITYDATE~JDIVYTD=~JDIVLASTYEAR= and the reply is read as
                            // maturity, dividends this year, then dividends last year. Subtype 1
                            // is regular, so the phrase is ~JDIVYTD=~JDIVLASTYEAR= and the
                            // dividends sit at positions 0 and 1.
                            if(Array.IndexOf(RegularShareTypes, account.AccountSubType) < 0)
                            {
                                commandPhrase += "~JMATURITYDATE";
                            }
                            commandPhrase += "~JDIVYTD=";
                            commandPhrase += "~JDIVLASTYEAR=";
                            var detailCommand = string.Format(Commands.GetShareData,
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

                            if (Array.IndexOf(RegularShareTypes, account.AccountSubType) < 0)
                            {

                                // An all-zero maturity date means none and leaves MaturityDate null;
                                // any other value must be yyyyMMdd or ParseExact throws.
                                account.MaturityDate = detailKeys[0] != "JMATURITYDATE=00000000" ? DateTime.ParseExact(detailKeys[0].Replace("JMATURITYDATE=", ""), "yyyyMMdd", CultureInfo.InvariantCulture).ToString() : null;

                                account.DividendYTD = detailKeys[1]?.Replace("JDIVYTD=", "");
                                account.DividendPrevYTD = detailKeys[2]?.Replace("JDIVLASTYEAR=", "");
                            }
                            else
                            {
                                account.DividendYTD = detailKeys[0]?.Replace("JDIVYTD=", "");
                                account.DividendPrevYTD = detailKeys[1]?.Replace("JDIVLASTYEAR=", "");
                            }

                            break;

                    }
                    
                }
            }

            // Appending keeps any accounts already on the session, and loan accounts added by a
            // later step go after these.
            if(session.Accounts == null)
            {
                session.Accounts = new List<Account>();
            }

            session.Accounts.AddRange(accounts);
            return true;
        }
    }
}
