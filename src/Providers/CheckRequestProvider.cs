/*
 * Sends one check request for a member to the core system as a single socket transaction. The
 * constructor reads the configuration once and keeps it. Each call builds a new session holding
 * the member id, PIN and check, then runs it with a CheckRequest transaction through a
 * SocketTransactionManager.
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

namespace Garsabex.Platform.Implementations.SymitarConnect.Providers
{
    public class CheckRequestProvider : ICheckRequestProvider, IProvider, IProviderImp
    {
        private IMapper mapper;
        private Core.Models.Infrastructure.Configuration config;

        public CheckRequestProvider(IConfigurationManager configManager)
        {
            config = configManager.GetConfiguration();
            mapper = new ImpMapper();
        }

        /// <summary>
        /// The session and the manager live only for this call, so concurrent requests share
        /// nothing except the configuration object.
        /// </summary>
        private bool RunTransaction(string memberId, string pin, Check check, Core.Models.Infrastructure.Transaction trans)
        {
            var session = new ImpSession()
            {
                Member = new Models.Member() { MemberId = memberId },                
                Pin = pin,
                Check = check
            };

            var transactionManager = new SocketTransactionManager()
            {
                Transaction = trans,
                Session = session,
                Configuration = config
            };
           

            // A failed Complete never comes back as false: it throws an Exception whose message is
            // the session's TransactionFaultReason, so this method only ever returns true.
            if (!transactionManager.Complete())
            {
                throw new Exception(transactionManager.Session.TransactionFaultReason);
            }

            return true;
        }

        public bool CheckRequest(string memberId, string pin, Check check)
        {
            return RunTransaction(memberId, pin, check, new CheckRequest());
        }
    }
}
