/*
 * Holds one account as the core system describes it. It is used for the session's account list,
 * for TransactionProvider's TargetAccount and for the two ends of a Transfer. Only the two
 * balances are doubles, and every other field, including amounts and dates, stays a string.
 * TransactionProvider sets AccountType to "L" or "S".
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Models
{
    public class Account
    {
        public string AccountId { get; set; }

        public string AccountNumber { get; set; }

        public string AccountType { get; set; }

        public string AccountSubType { get; set; }

        public string AccountStatus { get; set; }

        public string AccountTransferAccess { get; set; }

        public string AccountDescription { get; set; }

        public double CurrentBalance { get; set; }

        public double AvailableBalance { get; set; }

        public string InterestPrevYTD { get; set; }

        public string InterestYTD { get; set; }

        public string DividendPrevYTD { get; set; }

        public string DividendYTD { get; set; }    
        
        public string MaturityDate { get; set; }

        public string PaymentDueDate { get; set; }  
        
        public string PaymentAmount { get; set; }

        public string PastDueAmount { get; set; }  
        
        public string PayoffAmount { get; set; }  
        
        public string StatementBalance { get; set; }      
    }
}
