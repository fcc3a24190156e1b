/*
 * Moves funds between accounts as one TransferFunds socket transaction. For each call the platform
 * Transfer is mapped into the connector's own Transfer and placed on a new ImpSession with the
 * member id and PIN. That session runs through a SocketTransactionManager using the configuration
 * read in the constructor. After a successful Complete, only the transfer id is taken back from
 * the session.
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
using Garsabex.Platform.Core.Enums;

namespace Garsabex.Platform.Implementations.SymitarConnect.Providers
{
    public class TransferProvider : ITransferProvider, IProvider, IProviderImp
    {
        private IMapper mapper;
        private Core.Models.Infrastructure.Configuration config;

        public TransferProvider(IConfigurationManager configManager)
        {
            config = configManager.GetConfiguration();
            mapper = new ImpMapper();
        }

        private TransferDetails RunTransaction(string memberId, string pin, Core.Models.Transfer transfer, Core.Models.Infrastructure.Transaction trans)
        {
            var session = new ImpSession()
            {
                Member = new Models.Member() { MemberId = memberId },
                Pin = pin,
                Transfer = mapper.Map<Implementations.SymitarConnect.Models.Transfer>(transfer)
            };

            var transactionManager = new SocketTransactionManager()
            {
                Transaction = trans,
                Session = session,
                Configuration = config
            };

            // A failed transfer throws with the session's fault reason instead of returning
            // TransferDetails.
            if (!transactionManager.Complete())
            {
                throw new Exception(transactionManager.Session.TransactionFaultReason);
            }

            // The id is read from the same Transfer object that was sent, so the caller gets
            // whatever TransferId the transaction left on it, which could be null.
            return new TransferDetails() { TransferId = session.Transfer.TransferId };
        }

        public TransferDetails DoTransfer(string memberId, string pin, Core.Models.Transfer transfer)
        {
            return RunTransaction(memberId, pin, transfer, new TransferFunds());
        }
    }
}
