/*
 * Connector form of a funds transfer, mapped from the platform Transfer; TransferId is read back
 * after the transaction completes.
 */
using System;

namespace Garsabex.Platform.Implementations.SymitarConnect.Models
{
    public class Transfer
    {
        public Account SourceAccount { get; set; }

        public Account ReceivingAccount { get; set; }

        public double Amount { get; set; }

        public DateTime ScheduledDate { get; set; }

        public string TransferId { get; set; }
    }
}
