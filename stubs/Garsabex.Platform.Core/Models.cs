/*
 * Stand-in for the banking platform's models and enums, with the members that the connector's
 * providers and mappings use. Money is decimal.
 */
using System;
using System.Collections.Generic;
using Garsabex.Platform.Core.Enums;

namespace Garsabex.Platform.Core.Models
{
    public class Account
    {
        public string AccountNumber { get; set; }

        public string AccountDescription { get; set; }

        public AccountType AccountType { get; set; }

        public AccountSubType AccountSubType { get; set; }

        public AccountStatusType AccountStatus { get; set; }

        public AccountAccess AccountTransferAccess { get; set; }

        public decimal AvailableBalance { get; set; }

        public decimal CurrentBalance { get; set; }

        public decimal PaymentAmount { get; set; }

        public decimal PastDueAmount { get; set; }

        public decimal PayoffAmount { get; set; }

        public decimal IntOrDivYTD { get; set; }

        public decimal IntOrDivPrevYTD { get; set; }

        public decimal StatementBalance { get; set; }
    }

    public class Member
    {
        public string MemberId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }

    public class Transaction
    {
        public string TransactionId { get; set; }

        public string AccountNumber { get; set; }

        public string TransactionDescription { get; set; }

        public string TransactionDate { get; set; }

        public string PostedDate { get; set; }

        public TransactionType TransactionType { get; set; }

        public TransactionCode TransactionCode { get; set; }

        public decimal TransactionAmount { get; set; }

        public int CheckNumber { get; set; }
    }

    public class Transfer
    {
        public Account SourceAccount { get; set; }

        public Account ReceivingAccount { get; set; }

        public decimal Amount { get; set; }

        public DateTime? ScheduledDate { get; set; }
    }

    public class TransferDetails
    {
        public string TransferId { get; set; }
    }

    public class Check
    {
        public string AccountNumber { get; set; }

        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Extra values a caller passes by name; a name it lacks reads as null.
    /// </summary>
    public class ExtendedData : Dictionary<string, string>
    {
        public new string this[string key]
        {
            get { return this.TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }
    }
}

namespace Garsabex.Platform.Core.Enums
{
    public enum AccountType { Normal, Savings, Checking, Money_Market, CD, Credit, Loan }

    public enum AccountSubType { Loan, Credit_Card, Mastercard }

    public enum AccountAccess { Unknown, Internal, ExternalTransfers, Blocked }

    public enum AccountStatusType { Open, Closed }

    public enum TransactionType { Debit, Credit }

    public enum TransactionCode
    {
        Other, AutomatedTellerMachine, Fee, Cash, Draft, ElectronicTransferOut, CheckFile, Transfer, Reversal, Interest,
        Check, ElectronicTransferIn, OnlineBillPay, DebitTransaction, CreditTransaction, PointOfSale, AdvanceCredit,
        AdvanceDebit, Miscellaneous
    }
}
