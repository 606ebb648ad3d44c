/*
 * Models a folder node in a project tree that owns a list of child entries and writes itself, and
 * optionally its whole subtree, through a dynamic writer. It also defines a list entry that pairs
 * a project address with a cached type and name, plus a static list of such entries. Deserialize
 * makes an empty folder through the private constructor and fills only the base entry fields; it
 * does not add any children.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Lidgren.Network;
using MasterCommon;
using System.Security.Cryptography;

namespace CraftStudioCommon
{
    public class ProjectFolderEntry : ProjectEntry
    {
        /// <summary>
        /// Both constructors set this to an empty list, so Serialize can read Children.Count
        /// without a null check.
        /// </summary>
        public List<ProjectEntry> Children;

        public ProjectFolderEntry(ushort _uiId, ushort _uiParentId, string _strName, ProjectEntryType _type, bool _bIsLocked)
            : base(_uiId, _uiParentId, _strName, _type, _bIsLocked)
        {
            Children = new List<ProjectEntry>();
        }

        /// <summary>
        /// Private, so outside code can only get a blank folder through Deserialize, which fills it
        /// in straight away.
        /// </summary>
        private ProjectFolderEntry()
            : base()
        {
            Children = new List<ProjectEntry>();
        }

        static public ProjectFolderEntry Deserialize(dynamic _reader, byte _uiFormatVersion)
        {
            ProjectFolderEntry ret = new ProjectFolderEntry();
            // The reader is dynamic, so the overload is chosen at run time from the reader's
            // actual type. Each format version therefore goes through the same call.
            ret.DeserializeEntry(_reader, _uiFormatVersion);
            return ret;
        }
		
        public override void Serialize(dynamic _writer, bool _bRecursive)
        {
            // The folder's own entry is written before any child, so the output is depth-first
            // with each parent ahead of its descendants.
            SerializeEntry(_writer, true);
            if (_bRecursive)
            {
                // The same flag is passed down, so nested folders also write their children; with
                // false, only this folder's own entry is written.
                for (int i = 0; i < Children.Count; i++)
                    Children[i].Serialize(_writer, _bRecursive);
            }
        }
    }
    
    public class ProjectListEntry
    {
        public ProjectAddress Address;
        /// <summary>
        /// Stored exactly as passed to the constructor; nothing here reads the type or name again
        /// from the address.
        /// </summary>
        public ProjectType CachedType;
        public string CachedName;

        public ProjectListEntry(ProjectAddress _address, ProjectType _type, string _strName)
        {
            Address = _address;
            CachedType = _type;
            CachedName = _strName;
        }

        /// <summary>
        /// This list is built once, when the class is first used. Every entry resolves the same
        /// debug master-server host at Network.Port, and only the Guid tells the projects apart.
        /// </summary>
        static public List<ProjectListEntry> FeaturedProjects = new List<ProjectListEntry>()
        {
            new ProjectListEntry(new ProjectAddress(ProtocolManager.GetHotAddress(MasterServerAddressType.MASTERSERVER_DEBUG), Network.Port, new Guid("7E80FC93-0734-433f-9F56-853DD5A60345")), ProjectType.Game, "Mike's Magical Murder Investigation"),
            new ProjectListEntry(new ProjectAddress(ProtocolManager.GetHotAddress(MasterServerAddressType.MASTERSERVER_DEBUG), Network.Port, new Guid("b3c5a041-2a38-4dba-aa51-2edfd2e4e9f6")), ProjectType.Game, "Fielder's Boot Camp"),
            new ProjectListEntry(new ProjectAddress(ProtocolManager.GetHotAddress(MasterServerAddressType.MASTERSERVER_DEBUG), Network.Port, new Guid("6f122aa9-76f1-4c11-bd66-6e4c12f0f075")), ProjectType.Game, "Mercenary Training Simulator"),
            new ProjectListEntry(new ProjectAddress(ProtocolManager.GetHotAddress(MasterServerAddressType.MASTERSERVER_DEBUG), Network.Port, new Guid("ee7e2245-e116-4efe-b4d7-f112a7e03557")), ProjectType.Game, "The Joy of Hexagons"),
            new ProjectListEntry(new ProjectAddress(ProtocolManager.GetHotAddress(MasterServerAddressType.MASTERSERVER_DEBUG), Network.Port, new Guid("E53D22E4-16CD-48d4-B459-77299AD33FF7")), ProjectType.Game, "Marshall's Epic Hats"),
			new ProjectListEntry(new ProjectAddress(ProtocolManager.GetHotAddress(MasterServerAddressType.MASTERSERVER_DEBUG), Network.Port, new Guid("09C27265-C51C-44a6-B700-8A4109C8B300")), ProjectType.Game, "Alice's Ideally Proportioned Train")
        };
    }
}
