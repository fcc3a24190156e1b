/*
 * Copies core-system members to platform members by matching property names, with no custom rules.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Mapping
{
    public class MemberToCoreMember : AutoMapper.Profile
    {
        public MemberToCoreMember() {
            CreateMap<Models.Member, Core.Models.Member>();
        }
    }
}
