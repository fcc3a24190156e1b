/*
 * Defines each phone-banking transaction as a list of steps added under rising numbers. Every
 * transaction except AudioBlock and MemberDetail starts by loading accounts. GetShares and
 * GetLoans each append to session.Accounts, so share accounts come before loan accounts in that
 * list and the final action step is listed after the member's accounts are loaded. CheckRequest
 * loads only share accounts, so no loan account is listed for PostCheckRequest.
 */
using Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Steps;
using Garsabex.Platform.Core.Models.Infrastructure;

namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure.Transactions
{
    public class CheckRequest : Transaction
    {
        public CheckRequest()
        {
            this.Add(1, new GetShares());
            this.Add(2, new PostCheckRequest());
        }
    }

    public class ListAccounts : Transaction
    {
        public ListAccounts()
        {
            this.Add(1, new GetShares());
            this.Add(2, new GetLoans());
        }
    }

    public class AccessCode : Transaction
    {
        public AccessCode()
        {
            this.Add(1, new GetShares());
            this.Add(2, new GetLoans());
            this.Add(3, new ChangeAccessCode());
        }
    }

    public class MakeStopPayment : Transaction
    {
        public MakeStopPayment()
        {
            this.Add(1, new GetShares());
            this.Add(2, new GetLoans());
            this.Add(3, new StopPayment());

        }
    }

    public class ListTransactions : Transaction
    {
        public ListTransactions()
        {
            this.Add(1, new GetShares());
            this.Add(2, new GetLoans());
            this.Add(3, new GetTransactions());
        }
    }

    public class AudioBlock : Transaction
    {
        public AudioBlock()
        {
            this.Add(1, new CreateAudioBlock());
        }
    }

    public class MemberDetail : Transaction
    {
        public MemberDetail()
        {
            this.Add(1, new GetMember());
        }
    }

    public class TransferFunds : Transaction
    {
        public TransferFunds()
        {
            this.Add(1, new GetShares());
            this.Add(2, new GetLoans());
            this.Add(3, new PostTransfer());

        }
    }
}
