// Stand-in for the maker's master-server library (CraftStudioMasterCommon), not to be had: the
// kind of a user account, which 003's ProjectMember stores as one byte (files without it read 1).
namespace CraftStudioMasterCommon
{
    public enum UserAccountType : byte
    {
        Guest = 0,
        Member = 1
    }
}
