/*
 * Carries a member's id, first and last name, and a flag saying whether a PIN change is required.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Models
{
    public class Member
    {
        public string MemberId { get; set; }

        public bool IsPinChangeRequired { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
