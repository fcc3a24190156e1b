/*
 * Represents one transaction line as the core system returns it, collected in session.Transactions
 * and mapped into platform transactions. Apart from the Pending flag, every field, amount and
 * dates included, is a string.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Models
{
    public class Transaction
    {
        public string AccountNumber { get; set; }

        public string TransactionId { get; set; }

        public string TransactionCode { get; set; }

        public string TransactionDescription { get; set; }

        public string TransactionType { get; set; }

        public string TransactionDate { get; set; }

        public string TransactionAmount { get; set; }

        public string CheckNumber { get; set; }

        public string PostedDate { get; set; }

        public bool Pending { get; set; }
    }
}
