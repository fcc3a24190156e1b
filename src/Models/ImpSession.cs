/*
 * Holds every input and output of one request to the core system. Each provider creates a new
 * ImpSession per call and reads Accounts, Transactions, Member or Transfer back from it after
 * SocketTransactionManager.Complete succeeds. Inputs include the member id, PIN, new PIN, target
 * account, date range, check and stop-check numbers.
 */
using Garsabex.Platform.Core.Models;
using Garsabex.Platform.Core.Models.Infrastructure;
using Garsabex.Platform.Implementations.SymitarConnect.Client;
using System;
using System.Collections.Generic;

namespace Garsabex.Platform.Implementations.SymitarConnect.Models
{
    public class ImpSession : Core.Models.Infrastructure.Session
    {
        public ISocketConnection SocketConnection { get; set; }

        public Member Member { get; set; }

        public string Pin { get; set; }

        public string NewPin { get; set; }

        public List<Account> Accounts { get; set; }

        public Account TargetAccount { get; set; }

        public List<Transaction> Transactions { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public Transfer Transfer { get; set; }

        public Check Check { get; set; }

        public string StopCheckNumber { get; set; }

        public string StopCheckRangeLastNumber { get; set; }
    }
}
