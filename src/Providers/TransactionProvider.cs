/*
 * Lists an account's transactions and places stop payments, each as one socket transaction. The
 * two private RunTransaction overloads build an ImpSession with the member, PIN, a target account
 * and a date range. One of them adds an account type for listing, and the other adds check numbers
 * for stop payments. Each runs the session through a SocketTransactionManager, throws the
 * session's fault reason when Complete fails, and maps session.Transactions into platform
 * transactions.
 */
using Garsabex.Platform.Core.Interfaces;
using Garsabex.Platform.Core.Models;
using Garsabex.Platform.Core.Models.Infrastructure;
using Garsabex.Platform.Implementations.SymitarConnect.Infrastructure;
using Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Transactions;
using Garsabex.Platform.Implementations.SymitarConnect.Mapping;
using Garsabex.Platform.Implementations.SymitarConnect.Models;
using AutoMapper;
using System;
using System.Collections.Generic;
using Garsabex.Platform.Core.Enums;

namespace Garsabex.Platform.Implementations.SymitarConnect.Providers
{
    public class TransactionProvider : ITransactionProvider, IProvider, IProviderImp
    {
        private IMapper mapper;

        private Core.Models.Infrastructure.Configuration config;

        public TransactionProvider(IConfigurationManager configManager)
        {
            config = configManager.GetConfiguration();
            mapper = new ImpMapper();
        }

        /// <summary>
        /// The account type reaches the session as a letter: only AccountType.Loan becomes "L", and
        /// every other value, including Normal, becomes "S".
        /// </summary>
        private List<Core.Models.Transaction> RunTransaction(string memberId, string pin, string accountNumber, DateTime startDate, DateTime endDate, Core.Models.Infrastructure.Transaction trans, AccountType accountType)
        {
            var session = new ImpSession()
            {
                Member = new Models.Member() { MemberId = memberId },
                Pin = pin,
                TargetAccount = new Models.Account() { AccountNumber = accountNumber, AccountType = (accountType == AccountType.Loan ? "L" : "S") },
                EndDate = endDate,
                StartDate = startDate
            };

            var transactionManager = new SocketTransactionManager()
            {
                Transaction = trans,
                Session = session,
                Configuration = config
            };

            if (!transactionManager.Complete())
            {
                throw new Exception(transactionManager.Session.TransactionFaultReason);
            }

            return mapper.Map<List<Core.Models.Transaction>>(session.Transactions);
        }

        /// <summary>
        /// The stop-payment overload leaves the target account's type unset. It carries the first
        /// check number, plus rangeLastNumber when a range of checks is stopped, which stays null
        /// for a single check.
        /// </summary>
        private List<Core.Models.Transaction> RunTransaction(string memberId, string pin, string accountNumber, DateTime startDate, DateTime endDate, Core.Models.Infrastructure.Transaction trans, string checkNumber, string rangeLastNumber = null)
        {
            var session = new ImpSession()
            {
                Member = new Models.Member() { MemberId = memberId },
                Pin = pin,
                TargetAccount = new Models.Account() { AccountNumber = accountNumber },
                EndDate = endDate,
                StartDate = startDate,
                StopCheckNumber = checkNumber,
                StopCheckRangeLastNumber = rangeLastNumber
            };

            var transactionManager = new SocketTransactionManager()
            {
                Transaction = trans,
                Session = session,
                Configuration = config
            };

            if (!transactionManager.Complete())
            {
                throw new Exception(transactionManager.Session.TransactionFaultReason);
            }

            return mapper.Map<List<Core.Models.Transaction>>(session.Transactions);
        }

        public List<Core.Models.Transaction> GetTransactions(string memberId, string pin, string accountNumber, DateTime? startDate = default(DateTime?), DateTime? endDate = default(DateTime?))
        {
            // A missing start or end date becomes the current time, so a call with no dates sends
            // a range that starts and ends now.
            return RunTransaction(memberId, pin, accountNumber, startDate ?? DateTime.Now, endDate ?? DateTime.Now, new ListTransactions(), AccountType.Normal);
        }

        public List<Core.Models.Transaction> GetTransactions(string memberId, string pin, string accountNumber, int numberToReturn, Core.Models.ExtendedData extendedData)
        {
            var accountType = default(AccountType);
            // When extendedData is null or has no value for "AccountType", "0" is parsed, and a
            // value that does not parse also leaves accountType at its default. In both cases the
            // session gets "S", and only a value that parses to Loan sends "L".
            Enum.TryParse(extendedData?["AccountType"] ?? "0", out accountType);
            var list = RunTransaction(memberId, pin, accountNumber, DateTime.Now, DateTime.Now, new ListTransactions(), accountType);
            // Zero or a negative count returns the whole list. Otherwise the list is cut from the
            // front: asking for 5 of 3 transactions returns all 3, and asking for 5 of 12 returns
            // the first 5.
            if (numberToReturn > 0)
            {
                return list.GetRange(0, (numberToReturn < list.Count ? numberToReturn : list.Count));
            }
            return list;
        }

        public void StopPayment(string memberId, string pin, string accountNumber, string checkNumber, string rangeLastNumber)
        {
            // The transaction list that comes back is ignored, and a rejected stop payment is
            // reported only through the thrown Exception.
            RunTransaction(memberId, pin, accountNumber, DateTime.Now, DateTime.Now, new MakeStopPayment(), checkNumber, rangeLastNumber);
        }
    }
}
