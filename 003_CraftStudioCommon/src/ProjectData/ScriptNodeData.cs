/*
 * Stores one script node as a kind plus an ordered list of slot values, and reads or writes it
 * through a reader or writer bound at runtime. The static table sNodeTypeInfos gives every kind
 * two flags and its ordered slot types. NodeTypeInfo, Serialize and Deserialize look kinds up
 * there, and HoleValues[i] belongs to slot type i. Serialize writes the kind's name and then one
 * value per slot through SerializeHoleValue. Deserialize reads the name, rewrites some older kinds
 * and layouts by format version, and reads the values through DeserializeHoleValue.
 * HoleTypeAcceptsNodePiece decides, in both directions, whether a slot holds a plain value or a
 * hole object led by a node id.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Both properties have private setters, so only the constructors, Deserialize and SetupAsEvent
    /// replace the kind or the list. Callers can still change the list returned by HoleValues in
    /// place, and Serialize writes whatever it holds at that moment.
    /// </summary>
    public class ScriptNodeData
    {
        /// <summary>
        /// Each entry pairs a kind with two flags and the ordered slot types for that kind. The
        /// slot order is the stored order: Serialize writes and Deserialize reads values in exactly
        /// this sequence. Reordering, adding or removing a slot type therefore changes the stored
        /// layout, and existing data no longer reads back unless Deserialize gains a matching
        /// upgrade. For example, For is stored as a string value followed by two Number holes. In
        /// this table the two flags are never both true, and Event is the only entry with both
        /// false. The dictionary is public and static, so a change to it affects every node.
        /// </summary>
        public static Dictionary<ScriptNodeType, ScriptNodeTypeInfo> sNodeTypeInfos = new Dictionary<ScriptNodeType, ScriptNodeTypeInfo>() {
            {ScriptNodeType.Event, new ScriptNodeTypeInfo(false, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.EventType, ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.If, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.Else, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType>())},
            {ScriptNodeType.ElseIf, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.While, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.For, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.ForEach, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.BooleanValue, ScriptNodeHoleType.StringValue, ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Expression})},
            {ScriptNodeType.Comment, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.BooleanNot, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.BooleanOp, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Boolean, ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.Compare, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Expression, ScriptNodeHoleType.Expression})},
            {ScriptNodeType.DefineLocalVariable, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Expression})},
            {ScriptNodeType.SetValue, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Expression})},
            {ScriptNodeType.GetValue, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.StringValue, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.NumberValue, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.NumberValue})},
            {ScriptNodeType.BooleanValue, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.NilValue, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType>())},
            {ScriptNodeType.BigFourOp, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Expression, ScriptNodeHoleType.Expression})},
            {ScriptNodeType.Concatenate, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Expression, ScriptNodeHoleType.Expression})},
            {ScriptNodeType.MathAbs, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number})},
            {ScriptNodeType.MathRoundFloorCeil, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MathMinMax, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.BooleanValue, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MathClamp, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MathRandomFloat, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MathRandomInt, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MathCosSinTan, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MathAtan2, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MathDegreesRadians, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Number})},
            {ScriptNodeType.Vector3New, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.Vector3NewSingle, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number})},
            {ScriptNodeType.Vector3Length, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3, ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.Vector3Normalize, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.Vector3Normalized, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.Vector3Distance, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.Vector3Interpolation, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Number, ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.Vector3Cross, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.Vector3Dot, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.Vector3Angle, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.Vector3Transform, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Quaternion})},
            {ScriptNodeType.RayNew, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.RayIntersects, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Ray, ScriptNodeHoleType.BooleanValue, ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Expression})},
            {ScriptNodeType.PlaneNew, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Number})},
            {ScriptNodeType.QuaternionFromAxisAngle, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Number})},
            {ScriptNodeType.QuaternionSlerp, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Quaternion, ScriptNodeHoleType.Quaternion, ScriptNodeHoleType.Number})},
            {ScriptNodeType.Print, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Expression})},
            {ScriptNodeType.FindAsset, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String, ScriptNodeHoleType.String})},
            {ScriptNodeType.LoadScene, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Scene})},
            {ScriptNodeType.AppendScene, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Scene, ScriptNodeHoleType.GameObject})},
            {ScriptNodeType.Instantiate, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String, ScriptNodeHoleType.Scene, ScriptNodeHoleType.GameObject})},
            {ScriptNodeType.FindGameObject, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String})},
            {ScriptNodeType.CreateGameObject, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String, ScriptNodeHoleType.GameObject})},
            {ScriptNodeType.Destroy, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Expression})},
            {ScriptNodeType.Exit, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType>())},
            {ScriptNodeType.InputGetAxisValue, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String})},
            {ScriptNodeType.InputIsButtonDown, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String})},
            {ScriptNodeType.InputWasButtonJustPressed, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String})},
            {ScriptNodeType.InputWasButtonJustReleased, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String})},
            {ScriptNodeType.InputSetMouseVisible, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.InputLockOrUnlockMouse, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.InputGetMousePositionOrDelta, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.ScreenSetSize, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.ScreenGetSize, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType>())},
            {ScriptNodeType.ScreenSetResizable, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.AudioSetMasterVolume, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number})},
            {ScriptNodeType.PhysicsSetGravity, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.GameObjectGetName, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameObject})},
            {ScriptNodeType.GameObjectSetName, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameObject, ScriptNodeHoleType.String})},
            {ScriptNodeType.GameObjectGetParent, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameObject})},
            {ScriptNodeType.GameObjectSetParent, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameObject, ScriptNodeHoleType.GameObject})},
            {ScriptNodeType.GameObjectGetChildren, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameObject})},
            {ScriptNodeType.GameObjectFindChild, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameObject, ScriptNodeHoleType.String})},
            {ScriptNodeType.GameObjectGetComponent, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameObject, ScriptNodeHoleType.String})},
            {ScriptNodeType.GameObjectCreateComponent, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameObject, ScriptNodeHoleType.String})},
            {ScriptNodeType.GameObjectGetScriptedBehavior, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameObject, ScriptNodeHoleType.Script})},
            {ScriptNodeType.GameObjectCreateScriptedBehavior, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameObject, ScriptNodeHoleType.Script})},
            {ScriptNodeType.GameObjectSendMessage, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameObject, ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Expression})},
            {ScriptNodeType.TransformSetPosition, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent, ScriptNodeHoleType.Vector3, ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.TransformSetOrientation, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent, ScriptNodeHoleType.Quaternion, ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.TransformSetEulerAngles, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent, ScriptNodeHoleType.Vector3, ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.TransformSetLocalScale, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent, ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.TransformGetPosition, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent, ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.TransformGetOrientation, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent, ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.TransformGetEulerAngles, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent, ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.TransformGetLocalScale, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent})},
            {ScriptNodeType.TransformMove, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent, ScriptNodeHoleType.Vector3, ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.TransformRotate, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent, ScriptNodeHoleType.Vector3, ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.TransformRotateEulerAngles, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent, ScriptNodeHoleType.Vector3, ScriptNodeHoleType.BooleanValue})},
            {ScriptNodeType.TransformLookAt, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TransformComponent, ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.CameraSetProjectionMode, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.CameraComponent, ScriptNodeHoleType.CameraProjectionMode})},
            {ScriptNodeType.CameraProjectionMode, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.CameraProjectionModeValue})},
            {ScriptNodeType.CameraSetFOV, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.CameraComponent, ScriptNodeHoleType.Number})},
            {ScriptNodeType.CameraSetOrthographicScale, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.CameraComponent, ScriptNodeHoleType.Number})},
            {ScriptNodeType.CameraSetRenderViewportPosition, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.CameraComponent, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.CameraSetRenderViewportSize, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.CameraComponent, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.CameraCreateRay, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.CameraComponent, ScriptNodeHoleType.Expression})},
            {ScriptNodeType.RendererSetOpacity, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.RendererComponent, ScriptNodeHoleType.Number})},
            {ScriptNodeType.RendererGetOpacity, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.RendererComponent})},
            {ScriptNodeType.ModelRendererSetModel, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ModelRendererComponent, ScriptNodeHoleType.Model})},
            {ScriptNodeType.ModelRendererGetModel, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ModelRendererComponent})},
            {ScriptNodeType.ModelRendererSetAnimation, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ModelRendererComponent, ScriptNodeHoleType.ModelAnimation})},
            {ScriptNodeType.ModelRendererGetAnimation, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ModelRendererComponent})},
            {ScriptNodeType.ModelRendererSetAnimationTime, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ModelRendererComponent, ScriptNodeHoleType.Number})},
            {ScriptNodeType.ModelRendererStartAnimationPlayback, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ModelRendererComponent, ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.ModelRendererStopAnimationPlayback, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ModelRendererComponent})},
            {ScriptNodeType.ModelRendererIsAnimationPlaying, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ModelRendererComponent})},
            {ScriptNodeType.ModelRendererGetBlockTransform, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ModelRendererComponent, ScriptNodeHoleType.String})},
            {ScriptNodeType.MapRendererSetMap, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapRendererComponent, ScriptNodeHoleType.Map})},
            {ScriptNodeType.MapRendererGetMap, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapRendererComponent})},
            {ScriptNodeType.MapRendererSetTileSet, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapRendererComponent, ScriptNodeHoleType.TileSet})},
            {ScriptNodeType.MapRendererGetTileSet, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapRendererComponent})},
            {ScriptNodeType.PhysicsApplyForceOrImpulse, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.PhysicsComponent, ScriptNodeHoleType.BooleanValue, ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.PhysicsTeleport, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.PhysicsComponent, ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.PhysicsGetLinearVelocity, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.PhysicsComponent})},
            {ScriptNodeType.MapGetBlockIDAt, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Map, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MapGetBlockOrientationAt, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Map, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MapSetBlockAt, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Map, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.MapBlockOrientation})},
            {ScriptNodeType.MapBlockOrientation, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapBlockOrientationValue})},
            {ScriptNodeType.TileSetGetBlockTypeShape, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TileSet, ScriptNodeHoleType.Number})},
            {ScriptNodeType.SoundPlay, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Sound})},
            {ScriptNodeType.SoundCreateInstance, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Sound})},
            {ScriptNodeType.SoundInstancePlay, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance})},
            {ScriptNodeType.SoundInstanceStop, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance})},
            {ScriptNodeType.SoundInstancePause, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance})},
            {ScriptNodeType.SoundInstanceResume, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance})},
            {ScriptNodeType.SoundInstanceGetState, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance})},
            {ScriptNodeType.SoundInstanceSetLoop, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance, ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.SoundInstanceGetLoop, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance})},
            {ScriptNodeType.SoundInstanceSetVolume, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance, ScriptNodeHoleType.Number})},
            {ScriptNodeType.SoundInstanceGetVolume, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance})},
            {ScriptNodeType.SoundInstanceSetPitch, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance, ScriptNodeHoleType.Number})},
            {ScriptNodeType.SoundInstanceGetPitch, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance})},
            {ScriptNodeType.SoundInstanceSetPan, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance, ScriptNodeHoleType.Number})},
            {ScriptNodeType.SoundInstanceGetPan, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.SoundInstance})},
        };

        private ScriptNodeType mType;

        /// <summary>
        /// The kind selects the table entry, which fixes how many values HoleValues needs and what
        /// type each one must be.
        /// </summary>
        public ScriptNodeType NodeType
        {
            get { return mType; }
            private set { mType = value; }
        }

        /// <summary>
        /// Reads the shared table on every call instead of caching, so it reflects the table's
        /// current contents. The dictionary indexer throws KeyNotFoundException for a kind that has
        /// no entry.
        /// </summary>
        public ScriptNodeTypeInfo NodeTypeInfo
        {
            get { return sNodeTypeInfos[NodeType]; }
        }

        private List<object> mlHoleValues;

        /// <summary>
        /// Values are held as object. After Deserialize, a plain slot holds a string, double, bool,
        /// BlockOrientation or ScriptNodeEventType. A slot for which HoleTypeAcceptsNodePiece is
        /// true holds the hole object built by DeserializeHoleValue.
        /// </summary>
        public List<object> HoleValues
        {
            get { return mlHoleValues; }
            private set { mlHoleValues = value; }
        }

        /// <summary>
        /// Returns false for the six slot types stored as bare values, which are the event type and
        /// the five Value kinds. It returns true for every other type, including any type not
        /// listed here. For example, Number gives true, so it is read as a node id plus a double,
        /// while NumberValue gives false and is read as a bare double. DeserializeHoleValue and
        /// SerializeHoleValue both branch on this result, so they stay in step only while this
        /// switch matches their cases.
        /// </summary>
        public static bool HoleTypeAcceptsNodePiece(ScriptNodeHoleType _holeType)
        {
            switch(_holeType)
            {
                case ScriptNodeHoleType.EventType:
                case ScriptNodeHoleType.StringValue:
                case ScriptNodeHoleType.NumberValue:
                case ScriptNodeHoleType.BooleanValue:
                case ScriptNodeHoleType.MapBlockOrientationValue:
                case ScriptNodeHoleType.CameraProjectionModeValue:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Leaves HoleValues null and NodeType at the enum's default value; Deserialize or
        /// SetupAsEvent assigns both of them.
        /// </summary>
        public ScriptNodeData()
        {}

        /// <summary>
        /// The list is stored by reference, not copied, so later changes made through the caller's
        /// list show up in this node. Nothing checks that its length or element types match the
        /// kind's slot types; a mismatch surfaces only when Serialize runs.
        /// </summary>
        public ScriptNodeData(ScriptNodeType _nodeType, List<object> _lHoleValues)
        {
            NodeType = _nodeType;
            HoleValues = _lHoleValues;
        }

        /// <summary>
        /// The layout is: the node kind's name as a string, then one hole value for each slot type,
        /// in table order. Older files are upgraded while they are read. The version defaults to
        /// Script.CurrentFormatVersion, the newest layout this reader knows, so network messages
        /// and current files pass no version.
        /// </summary>
        public void Deserialize(dynamic _reader, ushort _uiFormatVersion = Script.CurrentFormatVersion)
        {
            // A fresh list is created on each call, so deserializing into an existing node
            // replaces its values instead of appending to them.
            HoleValues = new List<object>();
            // The kind arrives as a name, not a number, so renamed kinds are handled below by
            // string comparison before Enum.Parse runs.
            string sNodeType = _reader.ReadString();
            // This is only a rename: the renamed kind then passes the version 11 checks without
            // matching and goes on to the normal table-driven read. For example, a version 7
            // "ScriptNodeTypeMapSetBlockAt" becomes MapSetBlockAt, and because 7 is below 10 its
            // sixth slot also takes the number upgrade in the loop.
            if (_uiFormatVersion <= 8)
            {
                if (sNodeType == "ScriptNodeTypeMapSetBlockAt")
                {
                    sNodeType = "MapSetBlockAt";
                }
            }
            // Each of the three old-kind families below rebuilds its node by hand and returns
            // early, skipping the table loop. Their stored operands do not follow the new kind's
            // slot list: two expressions are read where BigFourOp or BooleanOp has three slots.
            if (_uiFormatVersion < 11)
            {
                if (sNodeType == "ScriptNodeTypeMapSetBlockId" || sNodeType == "ScriptNodeTypeMapSetBlockId2" ||
                    sNodeType == "ScriptNodeTypeMapSetBlockOrientation" ||
                    sNodeType == "ScriptNodeTypeMapSetBlockOrientation2")
                {
                    // Both operands are read before NodeType is set, because the old layout has no
                    // leading string slot. Reading them as Expression takes the pluggable default path,
                    // which reads only a node id. For example, an old MapSetBlockId2 node becomes
                    // BigFourOp with the values ["BlockId2", hole, hole].
                    object oFirstOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Expression, _uiFormatVersion);
                    object oSecondOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Expression, _uiFormatVersion);
                    // The kind is set directly and the table is not consulted, so the three values
                    // added below must match BigFourOp's slot list by hand.
                    NodeType = ScriptNodeType.BigFourOp;
                    // The selector string goes into the list first because BigFourOp's slots are
                    // StringValue, Expression, Expression, even though the operands were read from
                    // the stream before it.
                    switch (sNodeType)
                    {
                        case "ScriptNodeTypeMapSetBlockId":
                            HoleValues.Add("BlockId");
                            break;
                        case "ScriptNodeTypeMapSetBlockId2":
                            HoleValues.Add("BlockId2");
                            break;
                        case "ScriptNodeTypeMapSetBlockOrientation":
                            HoleValues.Add("BlockOrientation");
                            break;
                        case "ScriptNodeTypeMapSetBlockOrientation2":
                            HoleValues.Add("BlockOrientation2");
                            break;
                    }
                    HoleValues.Add(oFirstOperand);
                    HoleValues.Add(oSecondOperand);
                    // This return is needed: falling into the loop would read three more slot
                    // values for BigFourOp from the stream.
                    return;
                }
                // Matches every name with this prefix except the bare prefix itself. For example,
                // "ScriptNodeTypeBinaryOperatorPower" becomes BigFourOp with ["^", first, second],
                // and "ScriptNodeTypeBinaryOperatorModulo" gets "%" as its selector.
                if (sNodeType.StartsWith("ScriptNodeTypeBinaryOperator") &&
                    sNodeType != "ScriptNodeTypeBinaryOperator")
                {
                    // Each operand is read as an Expression hole, which the default case of
                    // DeserializeHoleValue fills with a node id alone.
                    object oFirstOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Expression, _uiFormatVersion);
                    object oSecondOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Expression, _uiFormatVersion);
                    NodeType = ScriptNodeType.BigFourOp;
                    switch (sNodeType)
                    {
                        case "ScriptNodeTypeBinaryOperatorAdd":
                            HoleValues.Add("+");
                            break;
                        case "ScriptNodeTypeBinaryOperatorSubtract":
                            HoleValues.Add("-");
                            break;
                        case "ScriptNodeTypeBinaryOperatorMultiply":
                            HoleValues.Add("*");
                            break;
                        case "ScriptNodeTypeBinaryOperatorDivide":
                            HoleValues.Add("/");
                            break;
                        case "ScriptNodeTypeBinaryOperatorModulo":
                            HoleValues.Add("%");
                            break;
                        case "ScriptNodeTypeBinaryOperatorPower":
                            HoleValues.Add("^");
                            break;
                    }
                    HoleValues.Add(oFirstOperand);
                    HoleValues.Add(oSecondOperand);
                    return;
                }
                // The two old integer-variable kinds become BooleanOp. Each operand is read as a
                // Boolean hole, so the stream supplies a node id and then one byte for each of
                // them.
                if (sNodeType == "ScriptNodeTypeIntegerVariable" || sNodeType == "ScriptNodeTypeIntegerVariable2")
                {
                    // Held as dynamic so that the NodeId and RawValue assignments below bind at
                    // runtime against the actual hole object.
                    dynamic oFirstOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Boolean, _uiFormatVersion);
                    dynamic oSecondOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Boolean, _uiFormatVersion);
                    // Before version 8 the operand contents are not kept. Their ids and bytes are
                    // still consumed, so the stream stays aligned, but each hole is reset to
                    // NodeId uint.MaxValue and RawValue false.
                    if (_uiFormatVersion < 8)
                    {
                        oFirstOperand.NodeId = uint.MaxValue;
                        oFirstOperand.RawValue = false;
                        oSecondOperand.NodeId = uint.MaxValue;
                        oSecondOperand.RawValue = false;
                    }
                    // The kind is set by hand. The selector string must fill BooleanOp's leading
                    // StringValue slot, and the two Boolean operands follow it in stream order.
                    NodeType = ScriptNodeType.BooleanOp;
                    switch (sNodeType)
                    {
                        case "ScriptNodeTypeIntegerVariable":
                            HoleValues.Add("ScriptNodeTypeIntegerVariableTypeIntVar");
                            break;
                        case "ScriptNodeTypeIntegerVariable2":
                            HoleValues.Add("ScriptNodeTypeIntegerVariableTypeFloor");
                            break;
                    }
                    HoleValues.Add(oFirstOperand);
                    HoleValues.Add(oSecondOperand);
                    return;
                }
            }
            // Enum.Parse matches case-sensitively here and throws ArgumentException for a name
            // that is not an enum member, so an unknown kind stops the read. A member that has no
            // table entry fails at the lookup below with KeyNotFoundException.
            NodeType = (ScriptNodeType)Enum.Parse(typeof(ScriptNodeType), sNodeType);
            // Tracks the slot position. It is used only to find the sixth slot of MapSetBlockAt.
            int i = 0;
            // Table order drives the reads. The stream carries no slot count or type tags, so
            // reading works only while the table matches the one used by the writer.
            foreach (ScriptNodeHoleType iHoleType in sNodeTypeInfos[NodeType].HoleTypes)
            {
                object oHoleValue;
                // Before version 10, the sixth MapSetBlockAt slot (index 5) was stored as a Number
                // hole. It is read that way and turned into the MapBlockOrientation hole that the
                // table now expects, keeping its node id.
                if (_uiFormatVersion < 10 && NodeType == ScriptNodeType.MapSetBlockAt && i == 5)
                {
                    // Because _reader is dynamic, the call is bound at runtime, and its object
                    // result converts to ScriptNodeHoleNumber without an explicit cast.
                    ScriptNodeHoleNumber modifyHoleNumber = DeserializeHoleValue(_reader, ScriptNodeHoleType.Number, _uiFormatVersion);
                    ScriptNodeHoleMapBlockOrientation newHole = new ScriptNodeHoleMapBlockOrientation();
                    newHole.NodeId = modifyHoleNumber.NodeId;
                    // The int cast truncates the double toward zero before it becomes the enum. A
                    // stored 3.0 gives (BlockOrientation)3, and 2.7 gives (BlockOrientation)2.
                    newHole.RawValue = (BlockOrientation)((int)modifyHoleNumber.RawValue);
                    oHoleValue = newHole;
                }else {
                    oHoleValue = DeserializeHoleValue(_reader, iHoleType, _uiFormatVersion);
                }
                // Adds one entry per slot in table order, so after the loop HoleValues.Count
                // equals the kind's slot count.
                HoleValues.Add(oHoleValue);
                i++;
            }
        }

        /// <summary>
        /// Writes only the current layout and no version number, so its output is read back with
        /// Deserialize's default version. HoleValues needs at least as many entries as the kind has
        /// slots, or the indexer throws ArgumentOutOfRangeException; any extra entries are not
        /// written.
        /// </summary>
        public void Serialize(dynamic _writer)
        {
            // Writes the enum member name, which is the form that Enum.Parse in Deserialize
            // expects.
            _writer.Write(NodeType.ToString());
            byte i = 0;
            foreach(ScriptNodeHoleType iHoleType in sNodeTypeInfos[NodeType].HoleTypes)
            {
                // Pairs slot type i with HoleValues[i]. A value of the wrong type for its slot
                // throws InvalidCastException inside SerializeHoleValue.
                SerializeHoleValue(_writer, iHoleType, HoleValues[i]);
                i++;
            }
        }

        /// <summary>
        /// This turns the node into the generic event node. Its two values line up with
        /// Event's slots, EventType and then StringValue, so Serialize writes it
        /// without casts failing. The string slot starts empty. Any previous values are replaced.
        /// </summary>
        public void SetupAsEvent(ScriptNodeEventType _eventType)
        {
            NodeType = ScriptNodeType.Event;
            List<object> lHoleValues = new List<object>();
            lHoleValues.Add(_eventType);
            lHoleValues.Add(string.Empty);
            // Assigning a new list leaves untouched any list that was passed to the constructor.
            HoleValues = lHoleValues;
        }

        /// <summary>
        /// Reads one slot value in the layout that its hole type and the format version require.
        /// Slots for which HoleTypeAcceptsNodePiece is true start with a node id and yield a hole
        /// object; the others yield a bare value. Being public and static, it can be called for a
        /// single slot without a node instance. Deserialize also calls it with forced hole types on
        /// its upgrade paths.
        /// </summary>
        public static object DeserializeHoleValue(dynamic _reader, ScriptNodeHoleType _holeType, ushort _uiFormatVersion = Script.CurrentFormatVersion)
        {
            object oHoleValue;
            if (HoleTypeAcceptsNodePiece(_holeType))
            {
                // The id is read before any raw value, for every hole-object type, including those
                // that carry no raw value.
                uint uiHoleNodeId = _reader.ReadUInt32();
                switch(_holeType)
                {
                    // A String hole is stored as the id followed by its string.
                    case ScriptNodeHoleType.String:
                        {
                            ScriptNodeHoleString oNewHole = new ScriptNodeHoleString();
                            oNewHole.NodeId = uiHoleNodeId;
                            oNewHole.RawValue = _reader.ReadString();
                            oHoleValue = oNewHole;
                        }
                        break;
                    // A Number hole is stored as the id followed by a double.
                    case ScriptNodeHoleType.Number:
                        {
                            ScriptNodeHoleNumber oNewHole = new ScriptNodeHoleNumber();
                            oNewHole.NodeId = uiHoleNodeId;
                            oNewHole.RawValue = _reader.ReadDouble();
                            oHoleValue = oNewHole;
                        }
                        break;
                    // Any nonzero byte counts as true, so a stored 2 reads back as true.
                    case ScriptNodeHoleType.Boolean:
                        {
                            ScriptNodeHoleBoolean oNewHole = new ScriptNodeHoleBoolean();
                            oNewHole.NodeId = uiHoleNodeId;
                            oNewHole.RawValue = _reader.ReadByte() != 0;
                            oHoleValue = oNewHole;
                        }
                        break;
                    case ScriptNodeHoleType.Vector3:
                        {
                            // C# evaluates arguments left to right, so the three reads fill X, Y
                            // and Z in that order; reordering the reads would swap the components.
                            Vector3 oRawValue = new Vector3(
                                _reader.ReadSingle(),
                                _reader.ReadSingle(),
                                _reader.ReadSingle()
                            );
                            ScriptNodeHoleVector3 oNewHole = new ScriptNodeHoleVector3();
                            oNewHole.NodeId = uiHoleNodeId;
                            oNewHole.RawValue = oRawValue;
                            oHoleValue = oNewHole;
                        }
                        break;
                    case ScriptNodeHoleType.Quaternion:
                        // From version 6, a Quaternion hole carries four singles after the id, in
                        // the constructor's X, Y, Z, W order.
                        if (_uiFormatVersion >= 6)
                        {
                            Quaternion oRawValue = new Quaternion(
                                _reader.ReadSingle(),
                                _reader.ReadSingle(),
                                _reader.ReadSingle(),
                                _reader.ReadSingle()
                            );
                            ScriptNodeHoleQuaternion oNewHole = new ScriptNodeHoleQuaternion();
                            oNewHole.NodeId = uiHoleNodeId;
                            oNewHole.RawValue = oRawValue;
                            oHoleValue = oNewHole;
                        }
                        else
                        {
                            // Older data stored only the id, so RawValue is not assigned and keeps
                            // whatever value the new hole object starts with.
                            ScriptNodeHoleQuaternion oNewHole = new ScriptNodeHoleQuaternion();
                            oNewHole.NodeId = uiHoleNodeId;
                            oHoleValue = oNewHole;
                        }
                        break;
                    case ScriptNodeHoleType.MapBlockOrientation:
                        {
                            ScriptNodeHoleMapBlockOrientation oNewHole = new ScriptNodeHoleMapBlockOrientation();
                            oNewHole.NodeId = uiHoleNodeId;
                            // The orientation is one byte cast straight to the enum, with no range
                            // check.
                            oNewHole.RawValue = (BlockOrientation)_reader.ReadByte();
                            oHoleValue = oNewHole;
                        }
                        break;
                    case ScriptNodeHoleType.CameraProjectionMode:
                        {
                            ScriptNodeHoleCameraProjectionMode oNewHole = new ScriptNodeHoleCameraProjectionMode();
                            oNewHole.NodeId = uiHoleNodeId;
                            // The projection mode is stored as a string, not an enum, both here
                            // and in the CameraProjectionModeValue slot.
                            oNewHole.RawValue = _reader.ReadString();
                            oHoleValue = oNewHole;
                        }
                        break;
                    // Pluggable types with no raw value, such as Expression, GameObject and
                    // the component and asset types, carry only the node id.
                    default:
                        ScriptNodeHolePluggable oDefaultNewHole = new ScriptNodeHolePluggable();
                        oDefaultNewHole.NodeId = uiHoleNodeId;
                        oHoleValue = oDefaultNewHole;
                        break;
                }
            }else
            switch (_holeType)
            {
                case ScriptNodeHoleType.EventType:
                    // From version 5, the event type is stored as its enum name, and Enum.Parse
                    // throws for a name that is not a member. Before that version it was a byte
                    // cast directly to the enum.
                    if (_uiFormatVersion >= 5)
                    {
                        oHoleValue = Enum.Parse(typeof(ScriptNodeEventType), _reader.ReadString());
                    }else
                    {
                        oHoleValue = (ScriptNodeEventType)_reader.ReadByte();
                    }
                    break;
                case ScriptNodeHoleType.StringValue:
                    oHoleValue = _reader.ReadString();

                    break;
                case ScriptNodeHoleType.NumberValue:
                    oHoleValue = _reader.ReadDouble();
                    break;
                case ScriptNodeHoleType.BooleanValue:
                    // Any nonzero byte reads as true, which matches the 1 or 0 that
                    // SerializeHoleValue writes.
                    oHoleValue = _reader.ReadByte() != 0;
                    break;
                case ScriptNodeHoleType.MapBlockOrientationValue:
                    // A single byte is cast to the enum without a range check, matching the byte
                    // that SerializeHoleValue writes.
                    oHoleValue = (BlockOrientation)_reader.ReadByte();
                    break;
                case ScriptNodeHoleType.CameraProjectionModeValue:
                    oHoleValue = _reader.ReadString();
                    break;
                default:
                    // Reached only if HoleTypeAcceptsNodePiece returns false for a type that has
                    // no case here. Adding a plain slot type therefore needs a case in this switch
                    // and in SerializeHoleValue.
                    throw new NotSupportedException();
            }
            return oHoleValue;
        }

        /// <summary>
        /// Writes one slot value in the current layout, the inverse of DeserializeHoleValue at the
        /// current version. Each value is cast or unboxed to the exact type its slot expects, so a
        /// mismatched value throws InvalidCastException and nothing is written for that slot.
        /// </summary>
        public static void SerializeHoleValue(dynamic _writer, ScriptNodeHoleType _holeType, object _holeValue)
        {
            // Hole-object slots hand off to the hole's own Serialize, so the value must be a
            // ScriptNodeHolePluggable or derive from it; otherwise the cast throws. For a round
            // trip to work, the hole classes that DeserializeHoleValue builds, such as
            // ScriptNodeHoleNumber, must meet this.
            if (HoleTypeAcceptsNodePiece(_holeType))
            {
                ((ScriptNodeHolePluggable)_holeValue).Serialize(_writer);
            }else
            switch (_holeType)
            {
                case ScriptNodeHoleType.EventType:
                    // Written by name, matching the Enum.Parse branch that DeserializeHoleValue
                    // takes for version 5 and later.
                    _writer.Write(((ScriptNodeEventType)_holeValue).ToString());
                    break;
                case ScriptNodeHoleType.StringValue:
                    _writer.Write((string)_holeValue);
                    break;
                case ScriptNodeHoleType.NumberValue:
                    // Unboxing requires a boxed double exactly. A slot holding a boxed int such as
                    // 3 throws InvalidCastException, even though 3 is a valid number.
                    _writer.Write((double)_holeValue);
                    break;
                case ScriptNodeHoleType.BooleanValue:
                    // The explicit byte cast makes the runtime-bound Write choose its single-byte
                    // overload, which the ReadByte on the reading side expects. true is written as
                    // 1 and false as 0.
                    _writer.Write((byte)((bool)_holeValue ? 1 : 0));
                    break;
                case ScriptNodeHoleType.MapBlockOrientationValue:
                    // Narrowed to one byte to match the ReadByte used when this slot is read back.
                    _writer.Write((byte)((BlockOrientation)(_holeValue)));
                    break;
                case ScriptNodeHoleType.CameraProjectionModeValue:
                    _writer.Write((string)(_holeValue));
                    break;
                default:
                    // Mirrors the default case in DeserializeHoleValue: a plain slot type without
                    // a case here throws instead of silently writing nothing.
                    throw new NotSupportedException();
            }
        }
    }
}
