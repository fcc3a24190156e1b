/*
 * Registers an AutoMapper profile that turns the core system's transaction record into the
 * platform's transaction model. Most members map by name, and four are converted by the static
 * helpers. The single-letter type and code strings become enums, the amount string is read as
 * whole cents and scaled to a decimal, and the check number string becomes an int. The helpers
 * never throw on bad input and fall back to defaults instead.
 */
using AutoMapper;
using Garsabex.Platform.Core.Enums;
using Garsabex.Platform.Core.Models;
using System.Globalization;

namespace Garsabex.Platform.Implementations.SymitarConnect.Mapping
{
    public class TransactionToCoreTransaction : Profile
    {
        public TransactionToCoreTransaction()
        {
            // Only these four members are overridden; every other destination member relies on
            // AutoMapper's same-name convention.
            CreateMap<Models.Transaction, Core.Models.Transaction>()
                .ForMember(dest => dest.CheckNumber, opts => opts.MapFrom(src => ParseCheckNumber(src)))
                .ForMember(dest => dest.TransactionType, opts => opts.MapFrom(src => GetTransactionType(src)))
                .ForMember(dest => dest.TransactionCode, opts => opts.MapFrom(src => GetTransactionCode(src)))
                .ForMember(dest => dest.TransactionAmount, opts => opts.MapFrom(src => ConvertAmount(src.TransactionAmount)));
        }

        private static TransactionType GetTransactionType(Models.Transaction input)
        {
            // Debit is the default, so null, empty or any letter other than P or D maps to Debit,
            // while both P and D map to Credit.
            var result = TransactionType.Debit;

            switch (input.TransactionType)
            {
                case "P":
                    result = TransactionType.Credit;
                    break;
                case "D":
                    result = TransactionType.Credit;
                    break;
            }

            return result;
        }

        private static TransactionCode GetTransactionCode(Models.Transaction input)
        {
            // Any letter not listed below, such as J, L, N, Q, S or U, and a null code all fall
            // through to Other.
            var result = TransactionCode.Other;
            switch (input.TransactionCode)
            {
                case "A":
                    result = TransactionCode.AutomatedTellerMachine;
                    break;
                case "B":
                    result = TransactionCode.Fee;
                    break;
                case "C":
                    result = TransactionCode.Cash;
                    break;
                case "D":
                    result = TransactionCode.Draft;
                    break;
                case "E":
                    result = TransactionCode.ElectronicTransferOut;
                    break;
                case "F":
                    result = TransactionCode.CheckFile;
                    break;
                case "G":
                    result = TransactionCode.Transfer;
                    break;
                case "H":
                    result = TransactionCode.Reversal;
                    break;
                case "I":
                    result = TransactionCode.Interest;
                    break;
                case "K":
                    result = TransactionCode.Check;
                    break;              
                case "M":
                    result = TransactionCode.ElectronicTransferIn;
                    break;
                case "O":
                    result = TransactionCode.OnlineBillPay;
                    break;
                case "P":
                    result = TransactionCode.DebitTransaction;
                    break;
                case "R":
                    result = TransactionCode.CreditTransaction;
                    break;              
                case "T":
                    result = TransactionCode.PointOfSale;
                    break;
                case "V":
                    result = TransactionCode.AdvanceCredit;
                    break;
                case "W":
                    result = TransactionCode.AdvanceDebit;
                    break;
                case "X":
                    result = TransactionCode.Miscellaneous;
                    break;
            }

            return result;
        }

        private static decimal ConvertAmount(string amount)
        {
            if (!string.IsNullOrWhiteSpace(amount))
            {
                // The core value has no decimal point and counts cents: "12345" becomes
                // "12345.0000", parses to 12345 and is divided by 100 to give 123.45. If parsing
                // fails, for example because the input already has a decimal point, convertedvalue
                // stays zero and zero is returned.
                if (decimal.TryParse(amount + ".0000", NumberStyles.Number, CultureInfo.InvariantCulture, out var convertedvalue))
                {
                    convertedvalue = convertedvalue / 100M;
                }

                return convertedvalue;
            }
            else
            {
                return decimal.Zero;
            }
        }

        private static int ParseCheckNumber(Models.Transaction input)
        {
            // The TryParse result is ignored, so a null, blank or non-numeric check number yields
            // 0.
            int.TryParse(input.CheckNumber, out var result);
            return result;
        }
    }
}
