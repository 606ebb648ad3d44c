/*
 * A camera component holding projection mode, field of view, orthographic scale and a viewport
 * rectangle. Serialize writes the component id, the type byte and the fields. Deserialize runs
 * after Component.Deserialize has already read the id and the type byte, and reads only the fields
 * that exist in the given format version. ApplyMessage changes one field per network message: it
 * reads a message-type byte and then the value, clamps viewport values into 0 to 1, and turns read
 * failures into GameObjectComponentInvalidMessageException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Lidgren.Network.Xna;

namespace CraftStudioCommon.ProjectData.Components
{
    /// <summary>
    /// Camera component.
    /// Makes the gameobject able to view the scene through its transform state.
    /// </summary>
    public class Camera : Component
    {
        /// <summary>
        /// Written and read as a single byte, so the numeric values are part of the saved format.
        /// </summary>
        public enum CameraProjectionMode
        {
            Perspective = 0,
            Orthographic,
        }

        /// <summary>
        /// The byte that opens each ApplyMessage payload, so the numeric values are part of the
        /// wire format.
        /// </summary>
        public enum MessageType
        {
            SetProjectionMode = 0,
            SetFOV,
            SetOrthographicScale,
            SetRenderViewportPosition,
            SetRenderViewportSize,
        }

        public CameraProjectionMode ProjectionMode;
        /// <summary>
        /// These defaults stay in place for any field that an older format version does not
        /// contain.
        /// </summary>
        public float FOV = 45;
        public float OrthographicScale = 10;
        public Microsoft.Xna.Framework.Vector2 RenderViewportPosition;
        /// <summary>
        /// Position and size are fractions of the render target, kept between 0 and 1 when set by
        /// message.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 RenderViewportSize;

        /// <summary>
        /// Camera constructor.
        /// </summary>
        public Camera() : base()
        {
            // The default viewport size of 1 by 1 at position 0 covers the whole target.
            RenderViewportSize.X = 1;
            RenderViewportSize.Y = 1;
        }

        /// <summary>
        /// Clones the current component.
        /// </summary>
        /// <returns>The cloned component.</returns>
        public override Component Clone()
        {
            // ComponentId is not copied, so the clone carries the base default ushort.MaxValue.
            Camera cameraClone = new Camera();
            cameraClone.ProjectionMode = ProjectionMode;
            cameraClone.FOV = FOV;
            cameraClone.OrthographicScale = OrthographicScale;
            cameraClone.RenderViewportPosition = RenderViewportPosition;
            cameraClone.RenderViewportSize = RenderViewportSize;
            return cameraClone;
        }

        /// <summary>
        /// Serializes the component.
        /// </summary>
        /// <param name="_writer">BinaryWriter containing the serialized data.</param>
        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(ComponentId);
            _writer.Write((byte)GameObjectComponentType.Camera);
            // The field order after the id and type byte matches the version 9 and later read
            // order in Deserialize.
            _writer.Write((byte)ProjectionMode);
            _writer.Write(FOV);
            _writer.Write(OrthographicScale);
            _writer.Write(RenderViewportPosition);
            _writer.Write(RenderViewportSize);
        }

        /// <summary>
        /// Deserializes the component from serialized data.
        /// </summary>
        /// <param name="_reader">BinaryReader containing the serialized component state.</param>
        /// <param name="_uiFormatVersion">Project format version.</param>
        /// <returns>The deserialized component.</returns>
        public static Component Deserialize(BinaryReader _reader, UInt16 _uiFormatVersion)
        {
            Camera component = new Camera();
            // Version 6 stores FOV before the mode byte, while version 7 and later reverse that
            // order. Versions below 6 read nothing, so all defaults remain.
            if(_uiFormatVersion == 6)
            {
                component.FOV = _reader.ReadSingle();
                component.ProjectionMode = (CameraProjectionMode) _reader.ReadByte();
            }
            else if(_uiFormatVersion >= 7)
            {
                component.ProjectionMode = (CameraProjectionMode) _reader.ReadByte();
                component.FOV = _reader.ReadSingle();
                component.OrthographicScale = _reader.ReadSingle();
                // The viewport fields exist only from version 9 on.
                if(_uiFormatVersion >= 9)
                {
                    component.RenderViewportPosition = _reader.ReadVector2();
                    component.RenderViewportSize = _reader.ReadVector2();
                }
            }
            
            return component;
        }

        /// <summary>
        /// Updates asset references according to asset map.
        /// </summary>
        /// <param name="_aEntryMapping">Assset map.</param>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }

        /// <summary>
        /// Applies server message.
        /// </summary>
        /// <param name="_msg">NetBuffer server message.</param>
        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType msgType;

            try
            {
                // A buffer with no byte left makes the read throw, which is reported as a bad
                // length.
                msgType = (MessageType) _msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException("Bad message length");
            }

            switch(msgType)
            {
                case MessageType.SetProjectionMode:
                    try
                    {
                        ProjectionMode = (CameraProjectionMode) _msg.ReadByte();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid projection mode in message");
                    }
                    break;

                case MessageType.SetFOV:
                    try
                    {
                        FOV = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid FOV in message");
                    }
                    break;

                case MessageType.SetOrthographicScale:
                    try
                    {
                        OrthographicScale = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid orthographic scale in message");
                    }
                    break;

                case MessageType.SetRenderViewportPosition:
                    try
                    {
                        RenderViewportPosition = _msg.ReadVector2();
                        // Values outside the range are clamped rather than rejected, so a position
                        // of (1.3,-0.2) is stored as (1,0).
                        RenderViewportPosition.X = Microsoft.Xna.Framework.MathHelper.Clamp(RenderViewportPosition.X, 0, 1);
                        RenderViewportPosition.Y = Microsoft.Xna.Framework.MathHelper.Clamp(RenderViewportPosition.Y, 0, 1);
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid render viewport position in message");
                    }
                    break;

                case MessageType.SetRenderViewportSize:
                    try
                    {
                        RenderViewportSize = _msg.ReadVector2();
                        RenderViewportSize.X = Microsoft.Xna.Framework.MathHelper.Clamp(RenderViewportSize.X, 0, 1);
                        RenderViewportSize.Y = Microsoft.Xna.Framework.MathHelper.Clamp(RenderViewportSize.Y, 0, 1);
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid render viewport size in message");
                    }
                    break;

                default:
                    // A byte that matches no MessageType member lands here, and the camera is left
                    // unchanged.
                    throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.InvalidMessageType);
            }
        }
    }
}
