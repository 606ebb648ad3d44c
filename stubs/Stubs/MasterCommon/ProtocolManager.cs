// Stand-in for the maker's master-server library (MasterCommon), not to be had: the host name
// of a master server by kind, which 003's ProjectListEntry.FeaturedProjects asks for. Only the
// debug kind is called: its host is the MASTER_SERVER_HOST setting (environment), by default this
// machine.
namespace MasterCommon
{
    public enum MasterServerAddressType
    {
        MASTERSERVER_DEBUG
    }

    public static class ProtocolManager
    {
        public static string GetHotAddress(MasterServerAddressType _type)
        {
            switch (_type)
            {
                case MasterServerAddressType.MASTERSERVER_DEBUG:
                    return System.Environment.GetEnvironmentVariable("MASTER_SERVER_HOST") ?? "localhost";
            }
            throw new System.ArgumentOutOfRangeException("_type");
        }
    }
}
