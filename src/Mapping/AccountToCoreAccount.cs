/*
 * Registers an AutoMapper map that turns a core-system account into a platform account. The
 * platform's type, subtype and transfer access all come from MapTypes, which reads the system's
 * two-level type code. Balance and amount fields go through ConvertAmount, which treats each value
 * as a whole number of cents. Numeric source values are first rendered with the invariant culture,
 * so the parser never sees locale-specific separators. The map takes effect only after the profile
 * is added to a mapper configuration.
 */
using Garsabex.Platform.Core.Enums;
using System.Globalization;

namespace Garsabex.Platform.Implementations.SymitarConnect.Mapping
{
    public class AccountToCoreAccount : AutoMapper.Profile
    {
        public AccountToCoreAccount()
        {
            // Each type-related member calls MapTypes on its own. The lookup depends only on the
            // source's two codes, so all four values come from the same branch. Year-to-date
            // interest or dividend is read from the dividend fields only when AccountType is
            // exactly "S"; a loan ("L") or any other code uses the interest fields.
            CreateMap<Models.Account, Core.Models.Account>()
                .ForMember(dest => dest.AccountType, opts => opts.MapFrom(src => MapTypes(src).accountType))
                .ForMember(dest => dest.AccountSubType, opts => opts.MapFrom(src => MapTypes(src).subType))
                .ForMember(dest => dest.AccountStatus, opts => opts.MapFrom(src => MapTypes(src).status))
                .ForMember(dest => dest.AccountTransferAccess, opts => opts.MapFrom(src => MapTypes(src).access))
                .ForMember(dest => dest.AvailableBalance, opts => opts.MapFrom(src => ConvertAmount(src.AvailableBalance.ToString(System.Globalization.CultureInfo.InvariantCulture))))
                .ForMember(dest => dest.CurrentBalance, opts => opts.MapFrom(src => ConvertAmount(src.CurrentBalance.ToString(System.Globalization.CultureInfo.InvariantCulture))))
                .ForMember(dest => dest.PaymentAmount, opts => opts.MapFrom(src => ConvertAmount(src.PaymentAmount.ToString(System.Globalization.CultureInfo.InvariantCulture))))
                .ForMember(dest => dest.PastDueAmount, opts => opts.MapFrom(src => ConvertAmount(src.PastDueAmount)))
                .ForMember(dest => dest.PayoffAmount, opts => opts.MapFrom(src => ConvertAmount(src.PayoffAmount.ToString(System.Globalization.CultureInfo.InvariantCulture))))
                .ForMember(dest => dest.IntOrDivYTD, opts => opts.MapFrom(src => ConvertAmount(src.AccountType == "S" ? src.DividendYTD : src.InterestYTD)))
                .ForMember(dest => dest.IntOrDivPrevYTD, opts => opts.MapFrom(src => ConvertAmount(src.AccountType == "S" ? src.DividendPrevYTD : src.InterestPrevYTD)))
                .ForMember(dest => dest.StatementBalance, opts => opts.MapFrom(src => ConvertAmount(src.StatementBalance)));
        }

        /// <summary>
        /// Finds the account's platform classification from AccountType in the outer switch and
        /// AccountSubType in the inner switch. Codes are compared as exact strings, so "08" or " 8"
        /// falls through to the defaults, and a null code matches no case either.
        /// </summary>
        private static (AccountType accountType, AccountSubType subType, AccountAccess access, AccountStatusType status) MapTypes(Models.Account src)
        {
            // These starting values are returned unchanged when the outer code is neither "S" nor
            // "L", or when the subtype has no case. Each branch below overwrites only the fields
            // it names. Only open accounts reach the session, so every status stays Open.
            var outObj = (
                accountType: AccountType.Savings,
                subType: AccountSubType.Loan,
                access: AccountAccess.Unknown,
                status: AccountStatusType.Open
            );
            switch (src.AccountType)
            {
                case "S":
                    // Share-side branches set type and access but always leave subType at its
                    // starting value.
                    switch (src.AccountSubType)
                    {
                        case "50":
                        case "51":
                        case "60":
                        case "61":
                        case "62":
                        case "63":
                        case "64":
                        case "65":
                        case "69":
                            outObj.accountType = AccountType.Loan;
                            outObj.access = AccountAccess.ExternalTransfers;
                            break;
                        case "11":
                        case "13":
                        case "40":
                        case "41":
                            outObj.accountType = AccountType.Checking;
                            outObj.access = AccountAccess.ExternalTransfers;
                            break;
                        case "19":
                        case "25":
                        case "42":
                        case "81":
                        case "82":
                        case "83":
                        case "84":
                        case "85":
                        case "86":
                        case "87":
                        case "88":
                        case "89":
                        case "90":
                            outObj.accountType = AccountType.CD;
                            outObj.access = AccountAccess.Blocked;
                            break;
                        case "8":
                        case "12":
                            outObj.accountType = AccountType.Money_Market;
                            outObj.access = AccountAccess.ExternalTransfers;
                            break;
                        case "1":
                        case "2":
                        case "3":
                        case "5":
                        case "7":
                        case "10":
                        case "30":
                        case "80":
                            outObj.accountType = AccountType.Savings;
                            outObj.access = AccountAccess.ExternalTransfers;
                            break;
                        // These subtypes get the same Savings type as the group above, but with
                        // Internal access, so only the access value tells the two groups apart.
                        case "6":
                        case "15":
                        case "16":
                        case "17":
                        case "18":
                        case "20":
                            outObj.accountType = AccountType.Savings;
                            outObj.access = AccountAccess.Internal;
                            break;
                        case "97":
                        case "98":
                            outObj.accountType = AccountType.Savings;
                            outObj.access = AccountAccess.Blocked;
                            break;
                    }
                    break;
                case "L":
                    // Loan-side branches set all three of type, subtype and access. Example: "L"
                    // with "24" gives Credit, Mastercard and Internal, while "L" with "7" has no
                    // case and returns Savings, Loan and Unknown.
                    switch (src.AccountSubType)
                    {
                        case "1":
                        case "2":
                        case "3":
                        case "5":
                        case "9":
                        case "14":
                        case "16":
                        case "17":
                        case "19":
                        case "20":
                        case "21":
                        case "22":
                        case "23":
                        case "27":
                        case "28":
                        case "30":
                        case "31":
                        case "32":
                        case "33":
                        case "35":
                        case "36":
                        case "37":
                        case "40":
                            outObj.accountType = AccountType.Credit;
                            outObj.subType = AccountSubType.Credit_Card;
                            outObj.access = AccountAccess.Internal;
                            break;
                        case "24":
                        case "25":
                        case "26":
                        case "34":
                        case "42":
                            outObj.accountType = AccountType.Credit;
                            outObj.subType = AccountSubType.Mastercard;
                            outObj.access = AccountAccess.Internal;
                            break;
                        case "8":
                        case "38":
                        case "39":
                        case "41":
                        case "50":
                            outObj.accountType = AccountType.Money_Market;
                            outObj.subType = AccountSubType.Loan;
                            outObj.access = AccountAccess.ExternalTransfers;
                            break;
                        case "29":
                            outObj.accountType = AccountType.Loan;
                            outObj.subType = AccountSubType.Loan;
                            outObj.access = AccountAccess.Internal;
                            break;
                        // Both the share and loan sides map subtypes 81 through 90 to CD with
                        // Blocked access; only the loan side also includes 91.
                        case "81":
                        case "82":
                        case "83":
                        case "84":
                        case "85":
                        case "86":
                        case "87":
                        case "88":
                        case "89":
                        case "90":
                        case "91":
                            outObj.accountType = AccountType.CD;
                            outObj.subType = AccountSubType.Loan;
                            outObj.access = AccountAccess.Blocked;
                            break;
                    }
                    break;
            }
            // Returned as a value tuple, so each caller gets its own copy.
            return outObj;
        }
        /// <summary>
        /// Treats the string as an amount in cents. It appends ".0000", parses the result with
        /// invariant Number style (a leading sign and thousands commas are allowed), then divides
        /// by 100. Example: "12345" parses as 12345.0000 and becomes 123.45, and "-500" gives
        /// -5.00.
        /// </summary>
        private static decimal ConvertAmount(string amount)
        {
            // Null, empty or blank input maps to zero instead of failing.
            if (string.IsNullOrWhiteSpace(amount))
            {
                return decimal.Zero;
            }
            // A value that already holds a decimal point, such as "12.5", becomes "12.5.0000" and
            // fails to parse. TryParse then leaves parseResult at zero, and zero is returned.
            if (decimal.TryParse($"{amount}.0000", NumberStyles.Number, CultureInfo.InvariantCulture, out var parseResult))
            {
                parseResult /= 100.00M;
            }
            return parseResult;
        }
    }
}
