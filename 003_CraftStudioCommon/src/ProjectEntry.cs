/*
 * Holds the fields shared by project tree entries and the binary layout for reading and writing
 * them, with folder and asset subclasses handling the rest. Deserialize picks a layout by format
 * version. From version 2 on, a leading flag byte decides which subclass reads the rest of the
 * entry. Older streams encode the folder flag inside the type byte. SerializeEntry writes that
 * flag and then the common fields, in the order DeserializeEntry reads them.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace CraftStudioCommon
{
	/// <summary>
	/// An entry in a <see cref="Project"/>. This might be either a <see cref="ProjectFolderEntry"/>
	/// or a <see cref="ProjectAssetEntry"/>.
	/// </summary>
	public abstract class ProjectEntry
	{
		public const int MaxNameLength = 50;
		public const ushort InvalidEntryId = ushort.MaxValue;
		public ushort Id;
		public ushort ParentId;
		public ProjectEntryType Type;
		public string Name;
		public bool IsLocked;

		/// <summary>
		/// Serializes the entry to a writer.
		/// </summary>
		/// <param name="_writer">A writer</param>
		public abstract void Serialize(dynamic _writer, bool _bRecursive);

		public ProjectEntry(ushort _uiId, ushort _uiParentId, string _strName, ProjectEntryType _type, bool _bIsLocked)
		{
			Id = _uiId;
			ParentId = _uiParentId;
			Name = _strName;
			Type = _type;
			IsLocked = _bIsLocked;
		}

		protected ProjectEntry()
		{
		}

		/// <summary>
		/// Deserializes an entry from a reader.
		/// </summary>
		/// <param name="_reader">The reader</param>
		/// <returns>The entry</returns>
		public static ProjectEntry Deserialize(dynamic _reader, byte _uiFormatVersion)
		{
			bool bIsFolder;
			ProjectEntry entry;
			ushort uiId;
			ushort uiParentId;
			string strName;
			byte uiType;
			ProjectEntryType type;

			if (_uiFormatVersion >= 2)
			{
				bIsFolder = (_reader.ReadByte() != 0);
				if (bIsFolder)
				{
					entry = ProjectFolderEntry.Deserialize(_reader, _uiFormatVersion);
				}
				else
				{
					entry = ProjectAssetEntry.Deserialize(_reader, _uiFormatVersion);
				}
			}
			else
			{
				uiId = _reader.ReadUInt16();
				uiParentId = _reader.ReadUInt16();
				strName = _reader.ReadString();
				uiType = _reader.ReadByte();
				// In the old layout, a type byte of 128 or more marks a folder stored with 128
				// added, and a lower byte marks an asset stored with 1 added. For example, 130
				// gives a folder of type 2, and 3 gives an asset of type 2.
				bIsFolder = (uiType >= 128);
				uiType -= (byte)(bIsFolder ? 128 : 1);

				type = (ProjectEntryType)uiType;

				if (bIsFolder)
				{
					// The old layout has no lock byte, so these entries load unlocked.
					entry = new ProjectFolderEntry(uiId, uiParentId, strName, type, false);
				}
				else
				{
					entry = new ProjectAssetEntry(uiId, uiParentId, strName, type, false);
				}
			}
			return (entry);
		}

		protected void SerializeEntry(dynamic _writer, bool _bIsFolder)
		{
			// The folder flag comes first because Deserialize reads it before choosing the
			// subclass.
			_writer.Write((byte)(_bIsFolder ? 1:0));
			_writer.Write(Id);
			_writer.Write(ParentId);
			_writer.Write(Name);
			_writer.Write((byte) Type);
			_writer.Write((byte) (IsLocked ? 1:0));
		}

		protected void DeserializeEntry(dynamic _reader, byte _uiFormatVersion)
		{
			Id = _reader.ReadUInt16();
			ParentId = _reader.ReadUInt16();
			Name = _reader.ReadString();
			Type = (ProjectEntryType) _reader.ReadByte();
			// The lock byte exists only from format version 4, so older streams leave IsLocked
			// unchanged.
			if (_uiFormatVersion >= 4)
			{
				IsLocked = (_reader.ReadByte() != 0);
			}
		}
	}
}
