using System;
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Common base class for all asset types.
    /// Has methods for serialisation and deserialisation.
    /// </summary>
    public abstract class Asset
    {
        /// <summary>
        /// Scale of 16/256, i.e. 0.0625 per unit.
        /// </summary>
        public const float GlobalSizeMultiplier = 16f / 256f;
        public const int MaxNodeNameLength = 50;

        public ushort Id;

        /// <summary>
        /// Save the asset to the specified file.
        /// </summary>
        /// <param name="_strFilepath">File path.</param>
        public void SaveToFile(string _strFilepath)
        {
            // File.Create truncates an existing file, so a failing Serialize leaves a partial or
            // empty file behind, not the old contents.
            using(FileStream fs = File.Create(_strFilepath))
            using(BinaryWriter writer = new BinaryWriter(fs))
            {
                Serialize(writer);

                // Flushes the writer before the stream so buffered bytes reach the file before
                // both are disposed.
                writer.Flush();
                fs.Flush();
            }
        }

        /// <summary>
        /// Load an asset from the specified file.
        /// </summary>
        /// <param name="_uiId">Unique Id to grant the asset when loaded.</param>
        /// <param name="_entryType">Type of the project entry that the asset should represent.</param>
        /// <param name="_strAssetPath">File path.</param>
        /// <returns>The loaded asset.</returns>
        public static Asset LoadFromFile(ushort _uiId, ProjectEntryType _entryType, string _strAssetPath)
        {
            Asset asset;

            using(FileStream fs = File.OpenRead(_strAssetPath))
            using(BinaryReader reader = new BinaryReader(fs))
            {
                // Loading from disk always drops transient state; only the byte-array overload can
                // keep it.
                asset = Deserialize(_uiId, _entryType, reader, false);
            }

            // Maps keep chunk data in a second file named after the asset path plus the chunk
            // extension, which must sit next to the main file.
            if(asset is Map)
            {
                // Load additional chunk data from the chunk file.
                ((Map)asset).LoadChunksFromFile(_strAssetPath + Map.MapChunkFileExtension);
            }

            return asset;
        }

        /// <summary>
        /// Deserialises an asset from the serialised data.
        /// </summary>
        /// <param name="_uiId">Unique Id to grant the asset when loaded.</param>
        /// <param name="_data">Serialised data.</param>
        /// <param name="_bKeepTransientState">True if transient state should be kept.</param>
        /// <returns>The loaded asset.</returns>
        public static Asset Deserialize(ushort _uiId, byte[] _data, bool _bKeepTransientState = true)
        {
            // The first byte of the data names the entry type. An empty array throws here before
            // any stream is opened.
            ProjectEntryType entryType = (ProjectEntryType)_data[0];

            // The reader starts at the first byte, so the type byte stays in the stream for the
            // type-specific Deserialize to read.
            using(MemoryStream ms = new MemoryStream(_data))
            using(BinaryReader reader = new BinaryReader(ms))
                return Deserialize(_uiId, entryType, reader, _bKeepTransientState);
        }

        public static Asset Deserialize(ushort _uiId, ProjectEntryType _entryType, BinaryReader _reader, bool _bKeepTransientState = true)
        {
            // Sprite appears in the type tables but has no case here, so deserialising it throws
            // NotSupportedException.
            switch(_entryType)
            {
                case ProjectEntryType.Model:
                    return Model.Deserialize(_uiId, _reader);

                case ProjectEntryType.ModelAnimation:
                    return ModelAnimation.Deserialize(_uiId, _reader);

                case ProjectEntryType.Map:
                    return Map.Deserialize(_uiId, _reader);

                case ProjectEntryType.TileSet:
                    return TileSet.Deserialize(_uiId, _reader);

                case ProjectEntryType.Scene:
                    return Scene.Deserialize(_uiId, _reader);

                case ProjectEntryType.Document:
                    return Document.Deserialize(_uiId, _reader, _bKeepTransientState);

                case ProjectEntryType.Script:
                    return Script.Deserialize(_uiId, _reader, _bKeepTransientState);

                case ProjectEntryType.Sound:
                    return Sound.Deserialize(_uiId, _reader);

                case ProjectEntryType.Font:
                    return Font.Deserialize(_uiId, _reader);

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Serialises the object into _writer.
        /// </summary>
        /// <param name="_writer">BinaryWriter to write the serialised data into.</param>
        public abstract void Serialize(BinaryWriter _writer);

        /// <summary>
        /// Updates references to other assets according to the _aEntryMapping mapping.
        /// </summary>
        /// <param name="_aEntryMapping">Asset id mapping.</param>
        public abstract void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping);

        /// <summary>
        /// Asset constructor.
        /// </summary>
        /// <param name="_uiId">Id.</param>
        public Asset(ushort _uiId)
        {
            Id = _uiId;
        }

        /// <summary>
        /// These three tables are keyed by the same entry types. A new asset type needs an entry in
        /// each, plus a case in Deserialize.
        /// </summary>
        public static Dictionary<ProjectEntryType, string> AssetTypeDirectories = new Dictionary<ProjectEntryType, string>()
            {
                { ProjectEntryType.Sprite, @"Sprites" },
                { ProjectEntryType.Model, @"Models" },
                { ProjectEntryType.ModelAnimation, @"ModelAnimations" },
                { ProjectEntryType.Map, @"Maps" },
                { ProjectEntryType.TileSet, @"TileSets" },
                { ProjectEntryType.Scene, @"Scenes" },
                { ProjectEntryType.Script, @"Scripts" },
                { ProjectEntryType.Document, @"Documents" },
                { ProjectEntryType.Sound, @"Sounds" },
                { ProjectEntryType.Font, @"Fonts" }
            };

        public static Dictionary<ProjectEntryType, string> AssetTypeExtensions = new Dictionary<ProjectEntryType, string>()
            {
                { ProjectEntryType.Sprite, ".lidsprite" },
                { ProjectEntryType.Model, ".lidmodel" },
                { ProjectEntryType.ModelAnimation, ".lidmodelanim" },
                { ProjectEntryType.Map, ".lidmap" },
                { ProjectEntryType.TileSet, ".lidtileset" },
                { ProjectEntryType.Scene, ".lidscene" },
                { ProjectEntryType.Script, ".lidscript" },
                { ProjectEntryType.Document, ".lidtxt" },
                { ProjectEntryType.Sound, ".lidsound" },
                { ProjectEntryType.Font, ".lidfont" }
            };

        public static Dictionary<Type, ProjectEntryType> AssetTypeMap = new Dictionary<Type, ProjectEntryType>()
            {
                { typeof(Sprite), ProjectEntryType.Sprite },
                { typeof(Model), ProjectEntryType.Model },
                { typeof(ModelAnimation), ProjectEntryType.ModelAnimation },
                { typeof(Map), ProjectEntryType.Map },
                { typeof(TileSet), ProjectEntryType.TileSet },
                { typeof(Scene), ProjectEntryType.Scene },
                { typeof(Script), ProjectEntryType.Script },
                { typeof(Document), ProjectEntryType.Document },
                { typeof(Sound), ProjectEntryType.Sound },
                { typeof(Font), ProjectEntryType.Font }
            };
    }
}
