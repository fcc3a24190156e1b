/*
 * Reads member details, changes a PIN and sets an audio block, each as one socket transaction
 * against the core system. Every public method builds a fresh ImpSession with the member id and
 * PIN, and the PIN change also adds NewPin. It then runs the session through a
 * SocketTransactionManager with the configuration read once in the constructor, throws the fault
 * reason if Complete fails, and maps session.Member back into a platform Member.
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
    public class MemberProvider : IMemberProvider, IProvider, IProviderImp
    {
        private IMapper mapper;
        private Core.Models.Infrastructure.Configuration config;

        public MemberProvider(IConfigurationManager configManager)
        {
            config = configManager.GetConfiguration();
            mapper = new ImpMapper();
        }

        private Core.Models.Member RunTransaction(string memberId, string pin, Core.Models.Infrastructure.Transaction trans)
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
           

            if (!transactionManager.Complete())
            {
                throw new Exception(transactionManager.Session.TransactionFaultReason);
            }

            return mapper.Map<Core.Models.Member>(session.Member);
        }

        /// <summary>
        /// This overload differs only in also setting NewPin on the session. ChangePin uses it with
        /// an AccessCode transaction, so that transaction has both the current PIN and the new one.
        /// </summary>
        private Core.Models.Member RunTransaction(string memberId, string pin, Core.Models.Infrastructure.Transaction trans, string newPin)
        {
            var session = new ImpSession()
            {
                Member = new Models.Member() { MemberId = memberId },
                Pin = pin,
                NewPin = newPin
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

            return mapper.Map<Core.Models.Member>(session.Member);
        }

        public Core.Models.Member GetMember(string memberID, string pin)
        {
            return RunTransaction(memberID, pin, new MemberDetail());
        }

        /// <summary>
        /// extendedData is not passed on, so this returns exactly what the two-argument GetMember
        /// returns.
        /// </summary>
        public Core.Models.Member GetMember(string memberID, string pin, Dictionary<string, string> extendedData)
        {
            return RunTransaction(memberID, pin, new MemberDetail());
        }

        /// <summary>
        /// The mapped member is discarded. Success means the call returns, and a rejected PIN
        /// change surfaces as the thrown Exception.
        /// </summary>
        public void ChangePin(string memberID, string pin, string newPin)
        {
            RunTransaction(memberID, pin, new AccessCode(), newPin);
        }

        public bool CreateAudioBlock(string memberID, string pin)
        {
            // RunTransaction throws when the transaction fails, so false comes back only when
            // mapping session.Member gives null.
            if (RunTransaction(memberID, pin, new AudioBlock()) != null)
            {
                return true;
            }
            return false;
        }
    }
}
