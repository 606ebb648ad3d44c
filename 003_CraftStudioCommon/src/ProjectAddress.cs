/*
 * Groups a host name, port number and project GUID into one value type, filled field by field by
 * its constructor.
 */
using System;

namespace CraftStudioCommon
{
    public struct ProjectAddress
    {
        public string Hostname;
        public Int32 Port;
        public Guid ProjectGUID;

        public ProjectAddress(string _strHostname, Int32 _iPort, Guid _projectGUID)
        {
            Hostname = _strHostname;
            Port = _iPort;

            ProjectGUID = _projectGUID;
        }
    }
}
