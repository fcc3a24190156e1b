/*
 * Two transaction managers. The socket one opens a connection to the core system, stores it on the
 * session for the steps to use, runs the base completion and always disposes the connection
 * afterwards. The other one only wires the transaction, session and configuration into the base
 * class.
 */
using System.Diagnostics;
using Garsabex.Platform.Core.Models.Infrastructure;
using Garsabex.Platform.Core.Interfaces;
using Garsabex.Platform.Implementations.SymitarConnect.Models;
using Garsabex.Platform.Implementations.SymitarConnect.Client;

namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure
{
    public class SocketTransactionManager : TransactionManager
    {
        private readonly IProviderFactory factory;

        public SocketTransactionManager(IProviderFactory factory)
        {
            this.factory = factory;
        }
        public SocketTransactionManager()
        {
          
        }

        public override bool Complete()
        {
            var config = (ImpConfiguration)this.Configuration;
            var session = (ImpSession)this.Session;

            // The connection is placed on the session before base.Complete runs because the steps
            // read it from there; after the finally block the session still holds the disposed
            // connection, so nothing may use it once Complete returns.
            var connection = session.SocketConnection = new SocketConnection();
            try
            {
                if (session.SocketConnection.Open(config.BackendAddress, config.Port, config.ServerCertificateName, config.forceAccept))
                {
                    return base.Complete();
                }
                else
                {
                    Trace.TraceError("Socket Connection Failed");
                    return false;
                }
            }
            finally
            {
                connection?.Dispose();
            }
        }
    }

    public class ImpTransactionManager : TransactionManager
    {
        public ImpTransactionManager(Core.Models.Infrastructure.Transaction transaction, ImpSession session, ImpConfigurationManager configurationManager)
        {
            this.Transaction = transaction;
            this.Session = session;
            this.Configuration = configurationManager.GetConfiguration();
        }

        public override bool Complete()
        {
            return base.Complete();
        }
    }
}
