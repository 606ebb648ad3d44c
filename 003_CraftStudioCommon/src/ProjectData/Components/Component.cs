using System;
using System.Collections.Generic;
using System.IO;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components
{
    /// <summary>
    /// Base gameobject component class.
    /// Has methods for serialisation and deserialisation, update asset references and apply messages from the app.
    /// </summary>
    public abstract class Component
    {
        /// <summary>
        /// Maps each component type to its class.
        /// </summary>
        public static Dictionary<GameObjectComponentType, Type> ComponentTypeMap = new Dictionary<GameObjectComponentType, Type>()
            {
                { GameObjectComponentType.Transform, typeof(Transform) },
                { GameObjectComponentType.Camera, typeof(Camera) },
                { GameObjectComponentType.ModelRenderer, typeof(ModelRenderer) },
                { GameObjectComponentType.MapRenderer, typeof(MapRenderer) },
                { GameObjectComponentType.ScriptedBehavior, typeof(ScriptedBehavior) },
                { GameObjectComponentType.Physics, typeof(Physics) },
                { GameObjectComponentType.TextRenderer, typeof(TextRenderer) },
                { GameObjectComponentType.NetworkSync, typeof(NetworkSync) },
            };

        /// <summary>
        /// Stays MaxValue for components read from formats before 3, which carry no id.
        /// </summary>
        public ushort ComponentId = ushort.MaxValue;

        /// <summary>
        /// Deserializes a component from serialized data.
        /// </summary>
        /// <param name="_reader">BinaryReader containing the serialized component state.</param>
        /// <param name="_uiFormatVersion">Project file format version.</param>
        /// <returns>The deserialized component.</returns>
        public static Component Deserialize(BinaryReader _reader, UInt16 _uiFormatVersion)
        {
            UInt16 uiComponentId = _uiFormatVersion >= 3 ? _reader.ReadUInt16() : ushort.MaxValue;
            GameObjectComponentType type = (GameObjectComponentType) _reader.ReadByte();
            // Every mapped type must expose a public static Deserialize(BinaryReader, UInt16). An
            // unmapped type byte throws KeyNotFoundException, and errors inside it arrive wrapped
            // by Invoke.
            var component = (Component) ComponentTypeMap[type].GetMethod("Deserialize").Invoke(null, new object[] { _reader, _uiFormatVersion });
            component.ComponentId = uiComponentId;
            return component;
        }

        /// <summary>
        /// Clones the current component.
        /// </summary>
        /// <returns>The cloned component.</returns>
        public abstract Component Clone();

        /// <summary>
        /// Serializes the component.
        /// </summary>
        /// <param name="_writer">BinaryWriter that contains the serialized component state.</param>
        public abstract void Serialize(BinaryWriter _writer);

        /// <summary>
        /// Updates asset references according to asset map.
        /// </summary>
        /// <param name="_aEntryMapping">Assset map.</param>
        public abstract void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping);

        /// <summary>
        /// Applies server message.
        /// </summary>
        /// <param name="_msg">NetBuffer server message.</param>
        public abstract void ApplyMessage(NetBuffer _msg);
    }

    /// <summary>
    /// GameObject exception class.
    /// </summary>
    public class GameObjectComponentInvalidMessageException : Exception
    {
        public const string InvalidMessageType = "Invalid message type";
        public const string ReadError = "Error while reading message";

        public GameObjectComponentInvalidMessageException(string _strMessage) : base(_strMessage)
        {
        }
    }
}
