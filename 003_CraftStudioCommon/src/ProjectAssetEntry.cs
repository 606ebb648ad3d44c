/*
 * Extends a project entry with asset data: a trashed flag, a revision-ID counter and a sorted map
 * from revision IDs to names. Serialize and Deserialize write and read these after the base entry
 * fields in the same fixed order, so the two must change together. Marking the entry as needing a
 * disk write invalidates its cached hash, and the hash can be read again only after a new one is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CraftStudioCommon
{
    public class ProjectAssetEntry : ProjectEntry
    {
        public const int MaxRevisionNameLength = 80;

        /// <summary>
        /// Kept sorted by ID, so Serialize writes revisions in ascending ID order.
        /// </summary>
        public SortedDictionary<UInt16, string>    Revisions;

        protected UInt16                            NextRevisionID;

        public Boolean                              IsTrashed;

        public ProjectAssetEntry(UInt16 _uiId, UInt16 _uiParentId, string _strName, ProjectEntryType _type, bool _bIsLocked)
            : base(_uiId, _uiParentId, _strName, _type, _bIsLocked)
        {
            Revisions = new SortedDictionary<ushort, string>();

            NextRevisionID  = 0;
            IsTrashed       = false;

        }

        /// <summary>
        /// Called only by Deserialize; NextRevisionID and IsTrashed keep their defaults until they
        /// are read from the stream.
        /// </summary>
        private ProjectAssetEntry()
        {
            Revisions = new SortedDictionary<ushort, string>();
        }

        public UInt16 GetNextRevisionID()
        {
            // Returns the current counter and then advances it, so 4 is returned and 5 is left;
            // once the counter reaches 65535, it keeps returning 65535 without advancing.
            return ((NextRevisionID == UInt16.MaxValue) ? UInt16.MaxValue : NextRevisionID++);
        }

        public static ProjectAssetEntry Deserialize(dynamic _reader, byte _uiFormatVersion)
        {
            ProjectAssetEntry newEntry = new ProjectAssetEntry();
            newEntry.DeserializeEntry(_reader, _uiFormatVersion);

            newEntry.IsTrashed = (_reader.ReadByte() != 0);

            newEntry.NextRevisionID = _reader.ReadUInt16();

            UInt16 count = _reader.ReadUInt16();

            for (UInt16 i = 0; i < count; i++)
            {
                ushort revID = _reader.ReadUInt16();
                string strName = _reader.ReadString();

                // Indexer assignment, so a repeated ID in the stream overwrites the earlier name
                // instead of throwing.
                newEntry.Revisions[revID] = strName;
            }

            return newEntry;
        }

        public override void Serialize(dynamic _writer, bool _bRecursive)
        {
            // Passes false: an asset entry is written with the folder flag cleared, and it has no
            // children to write whatever _bRecursive says.
            SerializeEntry(_writer, false);

            _writer.Write((byte)(IsTrashed ? 1 : 0));

            _writer.Write(NextRevisionID);

            // The count goes before the pairs so that Deserialize knows how many pairs to read.
            _writer.Write((UInt16)Revisions.Count);

            foreach(KeyValuePair<UInt16, string> kvp in Revisions)
            {
                _writer.Write(kvp.Key);
                _writer.Write(kvp.Value);
            }
        }

        private bool         needsWriteToDisk;
        private byte[]       hash;
        private bool         isHashUpToDate;

        public bool NeedsWriteToDisk
        {
            get
            {
                return needsWriteToDisk;
            }
            set
            {
                needsWriteToDisk = value;
                // Only a true value touches the hash state; setting false leaves it as it was.
                if (needsWriteToDisk)
                {
                    SetIsHashUpToDate(false);
                }
            }
        }

        public Boolean IsHashUpToDate
        {
            get
            {
                return isHashUpToDate;
            }
        }
   
        private void SetIsHashUpToDate(bool _bValue)
        {
            isHashUpToDate = _bValue;
        }

        public byte[] Hash
        {
            get
            {
                // Throws if no hash has been assigned yet, or if NeedsWriteToDisk was set to true
                // after the last assignment.
                if (IsHashUpToDate == false) throw new InvalidOperationException();
                return hash;
            }
            set
            {
                // Any assignment, null included, marks the hash as up to date.
                hash = value;
                SetIsHashUpToDate(true);
            }
        }
    }
}
