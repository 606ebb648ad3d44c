/*
 * Holds a built game's runtime package (title, startup scene, script API version, named controls,
 * and assets keyed by id with their fully qualified names) and reads and writes the package index
 * file. LoadFromFile reads a version byte, the header, the controls, then one entry per asset,
 * loading each asset's data from its own file under the package directory. It then sets the next
 * asset id past the highest id seen. SaveToFile writes the same layout at the current version, but
 * for assets writes only id, name and type. GetNextAssetId hands out ids from a counter that
 * starts at 0 for a newly constructed package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CraftStudioCommon.ProjectData;

namespace CraftStudioCommon.Runtime
{
  public partial class GamePackage
  {
    public const byte CurrentFormatVersion = 2;

    #region Member variable
    /// <summary>
    /// Counter behind GetNextAssetId: 0 for a newly constructed package, and the highest loaded id
    /// plus one after LoadFromFile.
    /// </summary>
    private ushort m_uiNextAssetId;

    private string m_strTitle;
    private ushort m_uiStartupSceneId;
    private ushort m_usScriptAPIVersion;
    private Dictionary<string, GameControl> m_controls;
    private Dictionary<ushort, Asset> m_assets;
    private Dictionary<ushort, string> m_assetFQNames;
    #endregion

    public GamePackage(string _strTitle, ushort _uiStartupSceneId, ushort _uiScriptAPIVersion)
    {
      Title = _strTitle;
      StartupSceneId = _uiStartupSceneId;
      ScriptAPIVersion = _uiScriptAPIVersion;
      Controls = new Dictionary<string, GameControl>();
      Assets = new Dictionary<ushort, Asset>();
      AssetFQNames = new Dictionary<ushort, string>();
    }

    public string Title
    {
      get { return m_strTitle; }
      private set { m_strTitle = value; }
    }

    public ushort StartupSceneId
    {
      get { return m_uiStartupSceneId; }
      private set { m_uiStartupSceneId = value; }
    }

    public Dictionary<string, GameControl> Controls
    {
      get { return m_controls; }
      private set { m_controls = value; }
    }

    public Dictionary<ushort, Asset> Assets
    {
      get { return m_assets; }
      private set { m_assets = value; }
    }

    public Dictionary<ushort, string> AssetFQNames
    {
      get { return m_assetFQNames; }
      private set { m_assetFQNames = value; }
    }

    public ushort ScriptAPIVersion
    {
      get { return m_usScriptAPIVersion; }
      private set { m_usScriptAPIVersion = value; }
    }

    /// <summary>
    /// Hands out ids from 0 upward. ushort.MaxValue is never returned, so at most 65535 ids exist
    /// before this throws.
    /// </summary>
    public ushort GetNextAssetId()
    {
      if (m_uiNextAssetId < ushort.MaxValue)
        return m_uiNextAssetId++;

      throw new InvalidOperationException("A project cannot contain more than 65535 assets.");
    }

    public static string GetPathForAsset(ushort _uiAssetId, ProjectEntryType _type)
    {
      // Builds a path relative to the asset folder. For example, id 12 gives the type's directory
      // combined with "12" followed by the type's extension.
      return Path.Combine(Asset.AssetTypeDirectories[_type], string.Format("{0}{1}", _uiAssetId, Asset.AssetTypeExtensions[_type]));
    }

    public static GamePackage LoadFromFile(string _strFilepath)
    {
      GamePackage gamePackage;
      string      strDirectoryPath = Path.GetDirectoryName(_strFilepath);

      using (FileStream fileStream = File.OpenRead(_strFilepath))
      {
        BinaryReader reader = new BinaryReader(fileStream);

        byte uiPackageFormatVersion = reader.ReadByte();
        // Older format versions are accepted; only versions newer than this code are rejected.
        if (uiPackageFormatVersion > CurrentFormatVersion)
          throw new NotSupportedException("This package format version is not supported by this version of CraftStudio.");

        // Version 1 packages have no script API field, so 0 is passed. Arguments read in order:
        // title, startup scene, API version.
        gamePackage = new GamePackage(reader.ReadString(), reader.ReadUInt16(), uiPackageFormatVersion > 1 ? reader.ReadUInt16() : (ushort)0);

        // Read controls.
        ushort uiControlCount = reader.ReadUInt16();

        for (int iControlIndex = 0; iControlIndex < uiControlCount; ++iControlIndex)
        {
          GameControl control = GameControl.Deserialize(reader, CurrentFormatVersion);
          // A later control with the same name replaces the earlier one.
          gamePackage.Controls[control.Name] = control;
        }

        // Read assets.
        ushort uiAssetCount = reader.ReadUInt16();
        ushort uiMaxAssetId = 0;

        for (int iAssetIndex = 0; iAssetIndex < uiAssetCount; ++iAssetIndex)
        {
          ushort uiAssetId = reader.ReadUInt16();
          uiMaxAssetId     = Math.Max(uiAssetId, uiMaxAssetId);

          string              strAssetFQName = reader.ReadString();
          ProjectEntryType    type           = (ProjectEntryType)reader.ReadByte();
          // The full path is the package file's directory, then AssetDirectoryName, then the
          // per-type path from GetPathForAsset.
          string              strFilepath    = Path.Combine(strDirectoryPath, AssetDirectoryName, GetPathForAsset(uiAssetId, type));
          
          // A repeated id overwrites both the earlier asset and its name.
          gamePackage.Assets[uiAssetId]        = Asset.LoadFromFile(uiAssetId, type, strFilepath);
          gamePackage.AssetFQNames[uiAssetId] = strAssetFQName;
        }

        // With no assets this gives 1, not 0. If the highest id is ushort.MaxValue it wraps to 0.
        gamePackage.m_uiNextAssetId = (ushort)(uiMaxAssetId + 1);
      }

      return gamePackage;
    }

    public void SaveToFile(string _strFilepath)
    {
      using (FileStream fileStream = File.OpenWrite(_strFilepath))
      {
        BinaryWriter writer = new BinaryWriter(fileStream);

        // Write package format version.
        writer.Write(CurrentFormatVersion);

        // Write package title.
        writer.Write(Title);

        // Write startup scene ID.
        writer.Write(StartupSceneId);

        // Write script API version.
        writer.Write(ScriptAPIVersion);

        // Write controls.
        writer.Write((ushort)Controls.Count);
        foreach (KeyValuePair<string, GameControl> kv in Controls)
          kv.Value.Serialize(writer);

        // Write assets.
        writer.Write((ushort)Assets.Count);
        foreach (Asset asset in Assets.Values)
        {
          writer.Write(asset.Id);
          // Every asset id must also be a key in AssetFQNames, or the indexer throws
          // KeyNotFoundException.
          writer.Write(AssetFQNames[asset.Id]);
          // The type byte comes from the asset's runtime class via AssetTypeMap, matching the
          // ProjectEntryType cast that LoadFromFile applies to it.
          writer.Write((byte)Asset.AssetTypeMap[asset.GetType()]);
        }
      }
    }

    public bool TryGetAsset<T>(ushort _uiAssetId, out T _asset) where T : Asset
    {
      _asset = null;

      Asset asset;
      // Returns false, with _asset null, both when the id is absent and when the stored asset is
      // not a T.
      if (Assets.TryGetValue(_uiAssetId, out asset))
        return (_asset = asset as T) != null;

      return false;
    }
  }
}
