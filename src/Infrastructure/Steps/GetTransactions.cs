/*
 * Loads the transaction history of session.TargetAccount into session.Transactions. A list command
 * returns one record handle per tilde-separated field after "~K0~". Each handle then gets its own
 * detail request, whose labelled fields are parsed into a Transaction. Transactions with a missing
 * or "0" amount are left out, and withdrawals coded "T" with a positive transfer code are recoded
 * "X". A list or detail response without "~K0~" sets session.TransactionFaultReason and returns
 * false.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Diagnostics;

    using Garsabex.Platform.Core.Models.Infrastructure;

    using System.Linq;

    using Client;
    using Garsabex.Platform.Implementations.SymitarConnect.Models;
    using Account = Models.Account;
    using Transaction = Models.Transaction;

    public class GetTransactions : TransctionStep
    {
        public override bool RunStep()
        {
            var session = (ImpSession)Session;
            var configuration = (ImpConfiguration)Configuration;
            var socketConnection = session.SocketConnection;
            // Single requires exactly one session account with the target's number and type; none
            // or several throw InvalidOperationException.
            var account = session.Accounts.Single(x => x.AccountNumber == session.TargetAccount.AccountNumber && x.AccountType == session.TargetAccount.AccountType);

            // Accounts of type "S" are queried as SHARE and every other type as LOAN, and the
            // detail requests below use the same mapping.
            var command = string.Format(Client.Commands.GetTansactions, Guid.NewGuid(), session.Member.MemberId, session.Pin, account.AccountType == "S" ? "SHARE" : "LOAN", account.AccountNumber, configuration.SysUsername, Configuration.SysPassword);

            Trace.TraceInformation("SymitarConnect: Get Transactions Command sent");

            var response = socketConnection.SendCommand(command);
            
            // A missing "~K0~" gives -1 + 4 = 3, so only that case falls below 4.
            var index = response.IndexOf("~K0~") + 4;
            if (index < 4)
            {
                Trace.TraceWarning($"SymitarConnect: No Transactions Found: {response}");
                session.TransactionFaultReason = "No Transactions Returned";
                return false;
            }

            Trace.TraceInformation($"SymitarConnect: Get Transactions Response: {response}");

            var parts = response.Substring(index, response.Length - index).Split('~');
            // The list is replaced before the loop, so a failed detail request returns false with
            // the list holding only the transactions added up to that point.
            session.Transactions = new List<Transaction>();
            // Every field after "~K0~" is treated as a record handle, so one detail command is
            // sent per field.
            foreach (var part in parts)
            {
                var transaction = new Transaction();
               
                // Only the "JRECORDHANDLE=" label is removed. The rest of the field is sent back
                // as the handle and later stored as TransactionId.
                var recordHandle = part.Replace("JRECORDHANDLE=", "");
                  
                var requestFields = "";

                requestFields += "~JTRANAMOUNT";    // Amount
                requestFields += "~JDRAFTNUMBER";   // Check Number
                requestFields += "~JEFFECTIVEDATE"; // Transaction Date
                requestFields += "~JPOSTDATE";      // Posted Date
                requestFields += "~J20";            // Description
                requestFields += "~J21";            // Transaction Type (Deposit(D), Withdrawal(W))
                requestFields += "~J22";            // Transaction Code (Share Withdrawal(S), Transfer(T), Draft Paid(D), ACH Debit(8), Cash Withdrawal(T)
                requestFields += "~JTRANSFERCODE";  // If 0 then (NST), greater then 0 then (TM)
                
                var transactionCommand = string.Format(Client.Commands.GetTransactionDetail, Guid.NewGuid(), session.Member.MemberId, session.Pin, account.AccountType == "S" ? "SHARE" : "LOAN", account.AccountNumber, recordHandle, configuration.SysUsername, Configuration.SysPassword, requestFields);

                Trace.TraceInformation("SymitarConnect: Get Transaction Detail Command sent");

                var transactionResponse = socketConnection.SendCommand(transactionCommand);

                var transactionIndex = transactionResponse.IndexOf("~K0~") + 4;
                if (transactionIndex < 4)
                {
                    Trace.TraceWarning($"SymitarConnect: Error Getting TransDetail:{transactionResponse}");
                    session.TransactionFaultReason = "Error Transaction Detail";
                    return false;
                }

                Trace.TraceInformation($"SymitarConnect: Get Transaction Detail Response: {transactionResponse}");
                
                var transactionParts = transactionResponse.Substring(transactionIndex, transactionResponse.Length - transactionIndex).Split('~');

                // Each lookup takes the first field whose text contains the name and strips the
                // label with its equals sign. A name that is not found gives -1, and the fallback
                // value is used instead.
                var i = Array.IndexOf(transactionParts, transactionParts.FirstOrDefault(t => t.Contains("J3")));
                transaction.AccountNumber = i > 0 ? transactionParts[i].Replace("J3=", "") : "";
                i = Array.IndexOf(transactionParts, transactionParts.FirstOrDefault(t => t.Contains("JTRANAMOUNT")));
                transaction.TransactionAmount = i > 0 ? transactionParts[i].Replace("JTRANAMOUNT=", "") : null;

                // Cant figure out why symitar has a transaction with 0 amount but just skip it.
                if(transaction.TransactionAmount == null || transaction.TransactionAmount == "0")
                    continue;

                i = Array.IndexOf(transactionParts, transactionParts.FirstOrDefault(t => t.Contains("JDRAFTNUMBER")));
                transaction.CheckNumber = i > 0 ? transactionParts[i].Replace("JDRAFTNUMBER=", "") : null;
                i = Array.IndexOf(transactionParts, transactionParts.FirstOrDefault(t => t.Contains("JEFFECTIVEDATE")));
                // Dates arrive as yyyyMMdd and are rewritten in the invariant culture's general
                // form: month/day/year followed by a midnight time of 00:00:00.
                transaction.TransactionDate = i > 0 ? DateTime.ParseExact(transactionParts[i].Replace("JEFFECTIVEDATE=", ""), "yyyyMMdd", CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) : null;
                i = Array.IndexOf(transactionParts, transactionParts.FirstOrDefault(t => t.Contains("JPOSTDATE")));
                transaction.PostedDate = i > 0 ? DateTime.ParseExact(transactionParts[i].Replace("JPOSTDATE=", ""), "yyyyMMdd", CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) : null;
                i = Array.IndexOf(transactionParts, transactionParts.FirstOrDefault(t => t.Contains("J20")));
                transaction.TransactionDescription = i > 0 ? transactionParts[i].Replace("J20=", "") : null;
                i = Array.IndexOf(transactionParts, transactionParts.FirstOrDefault(t => t.Contains("J21")));
                transaction.TransactionType = i > 0 ? transactionParts[i].Replace("J21=", "") : null;
                i = Array.IndexOf(transactionParts, transactionParts.FirstOrDefault(t => t.Contains("J22")));
                transaction.TransactionCode = i > 0 ? transactionParts[i].Replace("J22=", "") : null;
                i = Array.IndexOf(transactionParts, transactionParts.FirstOrDefault(t => t.Contains("JTRANSFERCODE")));
                var transferCode = i > 0 ? transactionParts[i].Replace("JTRANSFERCODE=", "") : null;

                // A missing transfer code counts as 0. A present value must be an integer, or
                // int.Parse throws and the step fails with an exception.
                transferCode = transferCode ?? "0";
                // Example: type "W", code "T" and transfer code 3 become code "X"; with transfer
                // code 0, the code stays "T".
                if (int.Parse(transferCode) > 0 && transaction.TransactionCode == "T" && transaction.TransactionType == "W")
                {
                        transaction.TransactionCode = "X"; // TRANSFER TO MEMBER
                        
                        
                }

                transaction.TransactionId = recordHandle;
                session.Transactions.Add(transaction);
            }

            return true;
        }
    }
}
