/*
 * Holds server options and saves or loads them as a versioned binary file: a ushort format number,
 * then administrators, port and authentication flag. Loading reads only the fields the stored
 * format had, so fields an older file lacks keep their current values.
 */
using System.IO;

namespace CraftStudioCommon
{
    public class ServerSettings
    {
        public const ushort CurrentFormatVersion = 3;

        public string ServerAdministrators = string.Empty;

        public ushort Port = (ushort)Network.Port;

        public bool DisableClientAuthentication = false;

        public void WriteToFile(string _strPath)
        {
            using (FileStream fileStream = File.OpenWrite(_strPath))
            {
                using (BinaryWriter writer = new BinaryWriter(fileStream))
                {
                    // The version goes first so ReadFromFile can decide which fields follow.
                    writer.Write(CurrentFormatVersion);

                    writer.Write(ServerAdministrators);

                    writer.Write(Port);

                    writer.Write(DisableClientAuthentication);
                }
            }
        }

        public void ReadFromFile(string _strPath)
        {
            // Only a missing file is ignored, leaving all fields unchanged; other I/O errors reach
            // the caller.
            try
            {
                using (FileStream fileStream = File.OpenRead(_strPath))
                {
                    using (BinaryReader reader = new BinaryReader(fileStream))
                    {
                        ushort formatVersion = reader.ReadUInt16();
                        // A newer format stops reading here without changing any field.
                        if (formatVersion > CurrentFormatVersion)
                        {
                            return;
                        }

                        if (formatVersion >= 2)
                        {
                            ServerAdministrators = reader.ReadString();
                        }

                        if (formatVersion >= 3)
                        {
                            Port = reader.ReadUInt16();
                        }

                        // Read for every accepted version, so a version 1 file holds just the
                        // number and this flag.
                        DisableClientAuthentication = reader.ReadBoolean();
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }
        }
    }
}
