/*
 * Describes a session shape that keeps member details flat as SSN, customer key, names, date of
 * birth and a PIN-change flag, rather than inside a Member object. Compared with ImpSession, it
 * adds NumberToReturn and RangeLastNumber and holds one Account instead of a target account plus a
 * list. It also has no date range or check fields.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Models
{
    using Core.Models.Infrastructure;
    using Garsabex.Platform.Core.Models;
    using Garsabex.Platform.Implementations.SymitarConnect.Client;
    using System;
    using System.Collections.Generic;

    public class SocketSession : Session
    {
        public ISocketConnection SocketConnection { get; set; }

        public string SSN { get; set; }

        public string CustomerKey { get; set; }

        public string Pin { get; set; }

        public string NewPin { get; set; }

        public List<Account> Accounts { get; set; }

        public int NumberToReturn { get; set; }

        public Transfer Transfer { get; set; }

        public Account Account { get; set; }

        public List<Transaction> Transactions { get; set; }

        public bool IsPinChangeRequired { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string RangeLastNumber { get; set; }

        public DateTime Dob { get; set; }
    }
}
