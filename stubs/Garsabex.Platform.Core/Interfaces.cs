/*
 * Stand-in for the banking platform's interfaces, which the platform hands to the connector when it
 * loads it. Written from the connector's callers, with only the members they use.
 */
using System;
using System.Collections.Generic;
using Garsabex.Platform.Core.Models;
using Configuration = Garsabex.Platform.Core.Models.Infrastructure.Configuration;

namespace Garsabex.Platform.Core.Interfaces
{
    public interface IConfigurationManager
    {
        Configuration GetConfiguration();
    }

    public interface IProvider
    {
    }

    public interface IProviderImp
    {
    }

    public interface IAccountProvider
    {
        IEnumerable<Account> GetAccounts(string memberId, string pin);
    }

    public interface IMemberProvider
    {
        Member GetMember(string memberID, string pin);

        Member GetMember(string memberID, string pin, Dictionary<string, string> extendedData);

        void ChangePin(string memberID, string pin, string newPin);

        bool CreateAudioBlock(string memberID, string pin);
    }

    public interface ITransferProvider
    {
        TransferDetails DoTransfer(string memberId, string pin, Transfer transfer);
    }

    public interface ITransactionProvider
    {
        List<Transaction> GetTransactions(string memberId, string pin, string accountNumber, DateTime? startDate = default(DateTime?), DateTime? endDate = default(DateTime?));

        List<Transaction> GetTransactions(string memberId, string pin, string accountNumber, int numberToReturn, ExtendedData extendedData);

        void StopPayment(string memberId, string pin, string accountNumber, string checkNumber, string rangeLastNumber);
    }

    public interface ICheckRequestProvider
    {
        bool CheckRequest(string memberId, string pin, Check check);
    }
}

namespace Garsabex.Common.Core.Interfaces
{
    public interface ISecurity
    {
        string Decrypt(string value);
    }
}
