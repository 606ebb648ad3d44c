/*
 * Represents one user's place in a project (id, name, account type, role and presence), with
 * binary round-tripping and permission checks based on role. Serialize writes fields in the same
 * order Deserialize reads them. The presence byte is present only when both sides pass the same
 * flag. Every permission property depends on Role alone: Member and above can edit assets and
 * controls, while moderation features need Moderator or Administrator.
 */
namespace CraftStudioCommon
{
  public class ProjectMember
  {
    public const byte CurrentFormatVersion = 1;

    public ushort Id;
    public string Username;
    public CraftStudioMasterCommon.UserAccountType AccountType;
    public MemberRole Role;
    public MemberPresence Presence;

    public ProjectMember(ushort _uiMemberId, string _strUsername, CraftStudioMasterCommon.UserAccountType _accountType, MemberRole _role, MemberPresence _presence)
    {
      Id = _uiMemberId;
      Username = _strUsername;
      AccountType = _accountType;
      Role = _role;
      Presence = _presence;
    }

    public ProjectMember(ushort _uiMemberId, string _strUsername, CraftStudioMasterCommon.UserAccountType _accountType, MemberRole _role)
      : this(_uiMemberId, _strUsername, _accountType, _role, MemberPresence.Offline)
    {}

    /// <summary>
    /// Version 0 streams have no account-type byte, so none is read and the value 1 is cast
    /// instead. Later versions read it between the username and the role. Arguments are evaluated
    /// left to right, which keeps the reads in stream order.
    /// </summary>
    public static ProjectMember Deserialize(dynamic _reader, bool _bPresence, byte _uiFormatVersion)
    {
      return new ProjectMember(_reader.ReadUInt16(), _reader.ReadString(), (CraftStudioMasterCommon.UserAccountType)(_uiFormatVersion > 0 ? _reader.ReadByte() : 1), (MemberRole)_reader.ReadByte(), _bPresence ? (MemberPresence)_reader.ReadByte() : MemberPresence.Offline);
    }

    /// <summary>
    /// Always writes the account-type byte, so its output can only be read with format version 1 or
    /// later, never as version 0.
    /// </summary>
    public void Serialize(dynamic _writer, bool _bPresence)
    {
      _writer.Write(Id);
      _writer.Write(Username);
      _writer.Write((byte)AccountType);
      _writer.Write((byte)Role);
      if (_bPresence)
        _writer.Write((byte)Presence);
    }

    public bool CanEditAssets
    {
      get
      {
        // RequestPendingApproval, Spectator and Blacklisted fall through to false.
        switch (Role)
        {
          case MemberRole.Member:
          case MemberRole.Moderator:
          case MemberRole.Administrator:
            return true;
        }

        return false;
      }
    }

    public bool CanEditGameControls
    {
      get
      {
        switch (Role)
        {
          case MemberRole.Member:
          case MemberRole.Moderator:
          case MemberRole.Administrator:
            return true;
        }

        return false;
      }
    }

    public bool CanAccessModeratorChat
    {
      get
      {
        return Role == MemberRole.Administrator || Role == MemberRole.Moderator;
      }
    }

    public bool CanEditProjectMetadata
    {
      get
      {
        return Role == MemberRole.Administrator;
      }
    }

    public bool CanEditProjectWhiteboard
    {
      get
      {
        return Role == MemberRole.Administrator || Role == MemberRole.Moderator;
      }
    }

    public bool CanManageMembers
    {
      get
      {
        return Role == MemberRole.Administrator || Role == MemberRole.Moderator;
      }
    }

    public bool CanDeleteAssets
    {
      get
      {
        return Role == MemberRole.Administrator || Role == MemberRole.Moderator;
      }
    }

    public bool CanManageLockedAssets
    {
      get
      {
        return Role == MemberRole.Administrator || Role == MemberRole.Moderator;
      }
    }

    /// <summary>
    /// Roles are stored as single bytes by their position, so reordering or inserting members
    /// changes how saved roles are read back.
    /// </summary>
    public enum MemberRole
    {
      RequestPendingApproval,
      Spectator,
      Member,
      Moderator,
      Administrator,
      Blacklisted
    }

    public enum MemberPresence
    {
      Offline,
      Online,

      Count
    }
  }
}
