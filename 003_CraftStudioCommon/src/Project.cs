/*
 * Holds a project's settings, input controls, members and tree of entries, and reads and writes
 * them in a versioned binary format. The constructor creates empty lookup tables, and a new
 * project also gets three default controls. Deserialize builds a project without defaults, then
 * reads the metadata, the controls (or the defaults for formats below 7), the next entry id and a
 * flat list of entries, and files each entry under its parent folder, at the root for its type, or
 * in the trash list. Serialize writes the same sections in the same order. Three counters hand out
 * ids for controls, entries and members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;


namespace CraftStudioCommon
{
	public class Project
	{
		public const int MaxNameLength = 100;
		public const int MaxDescriptionLength = 500;

		public const ushort CurrentScriptAPIVersion = 5;
		
		public const byte CurrentFormatVersion = 9;   // increment this every time the project format changes (this is used to ensure the client doesn't try to load a newer project than he supports)

		public readonly Guid GUID;
		public ProjectType Type;

		public string Name;
		public string Description;

		/// <summary>
		/// Stays ushort.MaxValue when a project of format below 6 is read, since that format holds
		/// no startup scene.
		/// </summary>
		public ushort StartupSceneId = ushort.MaxValue;
		/// <summary>
		/// Deserialization overwrites this with 0 for formats below 8.
		/// </summary>
		public ushort ScriptAPIVersion = CurrentScriptAPIVersion;

		/// <summary>
		/// Next control id GetNextControlId will return; InitializeDefaultControls resets it to 0
		/// and DeserializeControls reads it from the stream.
		/// </summary>
		public ushort muiNextControlId;

		public enum ProjectMembershipPolicy
		{
			MembershipRequest,
			InviteOnly,
			Open
		}

		public ProjectMembershipPolicy MembershipPolicy;
		public ProjectMember.MemberRole DefaultMemberRole = ProjectMember.MemberRole.Member;

		/// <summary>
		/// Starts at 0 and is set from the highest loaded member id by DeserializeMembers.
		/// </summary>
		ushort muiNextMemberId;
		public ushort OnlineMembers;

		ushort muiNextFreeEntryId;

		/// <summary>
		/// GameControlsById and GameControls hold the same controls and must be changed together;
		/// the list keeps their order, the dictionary gives lookup by id.
		/// </summary>
		Dictionary<ushort, GameControl> mGameControlsById;
		public Dictionary<ushort, GameControl> GameControlsById { get { return mGameControlsById; } private set { mGameControlsById = value; } }
		List<GameControl> mlGameControls;
		public List<GameControl> GameControls { get { return mlGameControls; } private set { mlGameControls = value; } }

        Dictionary<ushort, ProjectMember> mMembersById;
        public Dictionary<ushort, ProjectMember> MembersById { get { return mMembersById; } private set { mMembersById = value; } }
        /// <summary>
        /// Keyed by username, so a later member with the same username replaces the earlier one
        /// here but not in MembersById.
        /// </summary>
        Dictionary<string, ProjectMember> mMembersByName;
        public Dictionary<string, ProjectMember> MembersByName { get { return mMembersByName; } private set { mMembersByName = value; } }

		Dictionary<ushort, ProjectEntry> mEntriesById;
		public Dictionary<ushort, ProjectEntry> EntriesById { get { return mEntriesById; } private set { mEntriesById = value; } }
		/// <summary>
		/// Holds only untrashed entries with no parent; child entries live in their folder's
		/// Children list, while EntriesById holds every entry, trashed ones included.
		/// </summary>
		Dictionary<ProjectEntryType, List<ProjectEntry>> mRootEntriesByType;
		public Dictionary<ProjectEntryType, List<ProjectEntry>> RootEntriesByType { get { return mRootEntriesByType; } private set { mRootEntriesByType = value; } }
		List<ProjectAssetEntry> mlTrashedAssetEntries;
		public List<ProjectAssetEntry> TrashedAssetEntries { get { return mlTrashedAssetEntries; } private set { mlTrashedAssetEntries = value; } }

		public Project(Guid _guid, bool _bNew)
		{
			GUID = _guid;
			Description = string.Empty;

			OnlineMembers = 0;

			GameControlsById = new Dictionary<ushort, GameControl>();
			GameControls = new List<GameControl>();
			if (_bNew)
			{
				// First we create the array of default controls
				InitializeDefaultControls();
			}
			// else we wait for controls to be deserialized if this project was loaded off the server

			MembersById = new Dictionary<ushort, ProjectMember>();
			MembersByName = new Dictionary<string, ProjectMember>();
			EntriesById = new Dictionary<ushort, ProjectEntry>();
			RootEntriesByType = new Dictionary<ProjectEntryType, List<ProjectEntry>>();
			// One empty list per enum value, so indexing by any entry type never misses a key.
			foreach (var type in Enum.GetValues(typeof(ProjectEntryType)).Cast<ProjectEntryType>())
				RootEntriesByType[type] = new List<ProjectEntry>();
			TrashedAssetEntries = new List<ProjectAssetEntry>();
		}

		/// <summary>
		/// Clears both control collections and resets the counter, so the three defaults always get
		/// ids 0, 1 and 2: a D/A left-right axis, a W/S forward-back axis and a left mouse button.
		/// </summary>
		void InitializeDefaultControls()
		{
			GameControls.Clear();
			GameControlsById.Clear();
			muiNextControlId = 0;

			var move = new GameControl(GetNextControlId(), Resources.DefaultControl_LeftRightMove) {
				Type = GameControl.ControlType.Axis,
				Source = GameControl.ControlSource.Keyboard,
				PositiveKey = XnaKeys.D,
				NegativeKey = XnaKeys.A,
			};
			GameControlsById[move.Id] = move;
			GameControls.Add(move);

			var forwardBackMove = new GameControl(GetNextControlId(), Resources.DefaultControl_ForwardBackMove) {
				Type = GameControl.ControlType.Axis,
				Source = GameControl.ControlSource.Keyboard,
				PositiveKey = XnaKeys.W,
				NegativeKey = XnaKeys.S,
			};
			GameControlsById[forwardBackMove.Id] = forwardBackMove;
			GameControls.Add(forwardBackMove);

			var interact = new GameControl(GetNextControlId(), Resources.DefaultControl_LeftClickInteract) {
				Type = GameControl.ControlType.Button,
				Source = GameControl.ControlSource.MouseButton,
				PositiveButtonIndex = (byte)GameControl.MouseButtonsEnum.Left,
			};
			GameControlsById[interact.Id] = interact;
			GameControls.Add(interact);
		}

		/// <summary>
		/// Throws NotSupportedException for a format newer than CurrentFormatVersion. A child entry
		/// can only be attached if its parent was read earlier in the stream and is a
		/// ProjectFolderEntry; otherwise the parent lookup or the cast throws.
		/// </summary>
		public static Project Deserialize(Guid _projectGuid, BinaryReader _reader)
		{
			byte formatVersion = _reader.ReadByte();
			if (formatVersion > CurrentFormatVersion)
				throw new NotSupportedException();

			Project newProject = new Project(_projectGuid, false);

			newProject.DeserializeMetadata(_reader, formatVersion);

			// Controls are stored only from format 7 on; older projects get the default controls.
			if (formatVersion >= 7)
				newProject.DeserializeControls(_reader, formatVersion);
			else
				newProject.InitializeDefaultControls();

			newProject.muiNextFreeEntryId = _reader.ReadUInt16();

			ushort iCount = _reader.ReadUInt16();
			for (ushort i = 0; i < iCount; i++)
			{
				ProjectEntry newEntry = ProjectEntry.Deserialize(_reader, formatVersion);
				newProject.EntriesById[newEntry.Id] = newEntry;
				var newAssetEntry = newEntry as ProjectAssetEntry;
				if (newAssetEntry == null || !newAssetEntry.IsTrashed)
				{
					// Only entries that are not trashed assets get placed in the tree; trashed
					// assets go to TrashedAssetEntries but stay in EntriesById.
					if (newEntry.ParentId != ProjectEntry.InvalidEntryId) // entry has a parent
						((ProjectFolderEntry)newProject.EntriesById[newEntry.ParentId]).Children.Add(newEntry);
					else
						newProject.RootEntriesByType[newEntry.Type].Add(newEntry);
				}
				else
					newProject.TrashedAssetEntries.Add((ProjectAssetEntry)newEntry);
			}

			return newProject;
		}

		/// <summary>
		/// Writes the sections in the order Deserialize reads them. The entry count is taken from
		/// EntriesById. Root entries are written before trashed ones, and Deserialize needs every
		/// parent ahead of its children.
		/// </summary>
		public void Serialize(BinaryWriter _writer)
		{
			_writer.Write(CurrentFormatVersion);

			SerializeMetadata(_writer);

			SerializeControls(_writer);

			_writer.Write(muiNextFreeEntryId);

			_writer.Write((ushort)EntriesById.Count);
			foreach (var rootList in RootEntriesByType.Values)
			foreach (var entry in rootList)
				entry.Serialize(_writer, true);
			foreach (var entry in TrashedAssetEntries)
				entry.Serialize(_writer, true);
		}

		/// <summary>
		/// The writer is dynamic, so any object with matching Write overloads works, and the
		/// overload is picked at run time from the argument type; the byte casts keep the enum
		/// fields to one byte each. Field order must match DeserializeMetadata.
		/// </summary>
		public void SerializeMetadata(dynamic _writer)
		{
			_writer.Write((byte) Type);
			_writer.Write(Name);
			_writer.Write(StartupSceneId);
			_writer.Write(ScriptAPIVersion);
			_writer.Write((byte) MembershipPolicy);
			_writer.Write((byte) DefaultMemberRole);
			_writer.Write(Description);
		}

		/// <summary>
		/// Fields are gated by format, e.g. format 5 reads type, name, startup scene, policy and
		/// role, sets ScriptAPIVersion to 0 and leaves Description empty.
		/// </summary>
		public void DeserializeMetadata(dynamic _reader, ushort _uiFormatVersion)
		{
			// WARNING: Remember beforehand that whatever is deserialized may not be possible to set in the end (invalid values)
			// For instance, expect an invalid membership policy and default member role
			Type = (ProjectType)_reader.ReadByte();
			Name = _reader.ReadString();
			if (_uiFormatVersion >= 6)
				StartupSceneId = _reader.ReadUInt16();
			ScriptAPIVersion = _uiFormatVersion < 8 ? (ushort)0 : _reader.ReadUInt16();
			if (_uiFormatVersion >= 3)
			{
				MembershipPolicy = (ProjectMembershipPolicy)_reader.ReadByte();
				DefaultMemberRole = (ProjectMember.MemberRole)_reader.ReadByte();
			}
			if(_uiFormatVersion >= 9)
				Description = _reader.ReadString();
		}

		public void SerializeControls(dynamic _writer)
		{
			// The length of this array is often slightly smaller than the actual next available id, which has no consequence
			_writer.Write(muiNextControlId);

			_writer.Write((ushort) GameControls.Count);
			// Written in list order, which deserialization rebuilds GameControls in, so the
			// user's order survives a round trip.
			foreach (var control in GameControls)
				control.Serialize(_writer);
		}

		/// <summary>
		/// Appends to the existing collections without clearing them, so it expects a project built
		/// with _bNew false, whose control collections are still empty.
		/// </summary>
		public void DeserializeControls(dynamic _reader, ushort _uiProjectFormatVersion)
		{
			// The length of this array is often slightly smaller than the actual next available id, which has no consequence
			muiNextControlId = _reader.ReadUInt16();

			// Load controls
			ushort iCount = _reader.ReadUInt16();
			for (ushort i = 0; i < iCount; i++)
			{
				// A duplicate id overwrites the dictionary entry but still adds a second item to
				// the list. Controls use their own format version, independent of the project
				// format version.
				GameControl newControl = GameControl.Deserialize(_reader, GameControl.CurrentFormatVersion);
				GameControls.Add(newControl);
				GameControlsById[newControl.Id] = newControl;
			}
		}

		/// <summary>
		/// Members carry their own format byte. The next member id is the highest loaded id plus
		/// one, e.g. ids 0, 3 and 7 give 8; with no members it is 1.
		/// </summary>
		public void DeserializeMembers(BinaryReader _reader)
		{
			byte formatVersion = _reader.ReadByte();

			ushort iCount = _reader.ReadUInt16();
			ushort iMaxMemberIdFound = 0;
			for (ushort i = 0; i < iCount; i++)
			{
				ProjectMember newMember = ProjectMember.Deserialize(_reader, false, formatVersion);
				if (newMember.Id > iMaxMemberIdFound)
					iMaxMemberIdFound = newMember.Id;
				MembersById[newMember.Id] = newMember;
				MembersByName[newMember.Username] = newMember;
			}

			// At the maximum id the counter stays at ushort.MaxValue, so GetNextMemberId then
			// throws.
			if (iMaxMemberIdFound < ushort.MaxValue)
				muiNextMemberId = (ushort)(iMaxMemberIdFound + 1);
			else
				muiNextMemberId = ushort.MaxValue;
		}

		/// <summary>
		/// Returns the current value and then increments it, e.g. 3 right after the defaults are
		/// created; ushort.MaxValue is never handed out, so the increment cannot wrap.
		/// </summary>
		public ushort GetNextControlId()
		{
			if (muiNextControlId < ushort.MaxValue)
				return muiNextControlId++;

			throw new InvalidOperationException("No free control id available, this project has too many controls already");
		}

		/// <summary>
		/// Same scheme as control ids: ids run from the stored counter up to ushort.MaxValue minus
		/// one, then this throws.
		/// </summary>
		public ushort GetNextEntryId()
		{
			if (muiNextFreeEntryId < ushort.MaxValue)
				return muiNextFreeEntryId++;

			throw new InvalidOperationException("This project has too many entries already: no free id left to create a new one!");
		}

		/// <summary>
		/// Same scheme, starting from the value DeserializeMembers computed.
		/// </summary>
		public ushort GetNextMemberId()
		{
			if (muiNextMemberId < ushort.MaxValue)
				return muiNextMemberId++;

			throw new InvalidOperationException("No free member id available, this project has too many members already");
		}
	}
}
