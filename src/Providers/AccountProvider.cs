/*
 * Lists a member's accounts by running a ListAccounts transaction over a socket. Each call creates
 * a session from the member id and PIN and passes it to a SocketTransactionManager, along with the
 * configuration read in the constructor. After Complete succeeds, it maps the accounts that the
 * transaction left on the session into platform Account objects.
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

namespace Garsabex.Platform.Implementations.SymitarConnect.Providers
{
    public class AccountProvider : IAccountProvider, IProvider, IProviderImp
    {
        private IMapper mapper;
        private Core.Models.Infrastructure.Configuration config;

        public AccountProvider(Core.Interfaces.IConfigurationManager configManager)
        {
            config = configManager.GetConfiguration();
            mapper = new ImpMapper();
        }


        private List<Core.Models.Account> RunTransaction(string memberId, string pin, Core.Models.Infrastructure.Transaction trans)
        {
            var session = new ImpSession()
            {
                Member = new Models.Member() { MemberId = memberId },
                Pin = pin
            };

            var transactionManager = new SocketTransactionManager()
            {
                Transaction = trans,
                Session = session,
                Configuration = config
            };
           

            // On failure this throws with the session's fault reason, so callers never receive a
            // partial or empty list that stands for an error.
            if (!transactionManager.Complete())
            {
                throw new Exception(transactionManager.Session.TransactionFaultReason);
            }

            // ImpMapper turns the connector Account list on the session into platform accounts,
            // and this list is the only result the caller sees.
            return mapper.Map<List<Core.Models.Account>>(session.Accounts);
        }

        public IEnumerable<Core.Models.Account> GetAccounts(string memberId, string pin)
        {
            return RunTransaction(memberId, pin, new ListAccounts());
        }
    }
}
