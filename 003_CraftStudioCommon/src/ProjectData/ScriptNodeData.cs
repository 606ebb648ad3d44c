using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    public class ScriptNodeData
    {
        /// <summary>
        /// Every node kind maps to its flow flags and the ordered list of its slot types.
        /// Deserialize and Serialize walk this list in order, so the entries of a node's HoleValues
        /// must match it one for one. Reordering, inserting or removing a slot type here changes
        /// the binary layout of every saved node of that kind. Any kind that is absent from this
        /// table makes NodeTypeInfo, Deserialize and Serialize throw KeyNotFoundException. The
        /// dictionary is static, mutable and shared by every node.
        /// </summary>
        public static Dictionary<ScriptNodeType, ScriptNodeTypeInfo> sNodeTypeInfos = new Dictionary<ScriptNodeType, ScriptNodeTypeInfo>() {
            {ScriptNodeType.Event_OnGameStarted, new ScriptNodeTypeInfo(false, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.EventType, ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.Event_OnMouseClickedMapFeature, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.Event_OnMouseMovedMapFeature, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType>())},
            {ScriptNodeType.Event_OnCollisionBetweenMapFeatures, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.Event_OnCollisionBetweenMapFeatureAndMap, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.Event_OnMapFeatureAnimationEnded, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.Event_OnProjectileFromMapFeatureHitMap, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Event, ScriptNodeHoleType.StringValue, ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Any})},
            {ScriptNodeType.Event_OnProjectileFromMapFeatureHitMapFeature, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.Event_OnEntityAdded, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.BooleanOperation, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Boolean, ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.NumberComparison, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Any, ScriptNodeHoleType.Any})},
            {ScriptNodeType.SimpleAction, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Any})},
            {ScriptNodeType.GoToParameterizedScriptState, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Any})},
            {ScriptNodeType.StartTimer, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.ResumeTimer, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.CameraProjectionMode})},
            {ScriptNodeType.PauseTimer, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.Event_OnWhilePluggedTimerAdvanced, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Event})},
            {ScriptNodeType.Event_OnMouseEnteredMapFeature, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType>())},
            {ScriptNodeType.NumberOperation, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Any, ScriptNodeHoleType.Any})},
            {ScriptNodeType.If, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Any, ScriptNodeHoleType.Any})},
            {ScriptNodeType.While, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number})},
            {ScriptNodeType.ForEach, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Number})},
            {ScriptNodeType.ForEachCameraTarget, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Event, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.ForEachMapFeature, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.ForEachMapFeatureOfType, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.ForEachMapFeatureWithFlag, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.ForEachSelectedMapFeature, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Number})},
            {ScriptNodeType.RayIntersectionGetFirstMapFeatureAndEvents, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.GetSelectedMapFeature, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Number})},
            {ScriptNodeType.IsMapFeatureOfType, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.IsMapFeatureWithFlag, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number})},
            {ScriptNodeType.StartAnimation, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.Event})},
            {ScriptNodeType.PauseAnimation, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.ResumeAnimation, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.ProjectileCreate, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.ProjectileGetEmissionOrigin, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.Number, ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.ProjectileGetAcceleration, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.ProjectileGetVelocity, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.ProjectileSetEmissionOrigin, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.ProjectileSetAcceleration, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.Vector3})},
            {ScriptNodeType.ProjectileSetVelocity, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.ProjectileRemove, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Quaternion, ScriptNodeHoleType.Event, ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Any})},
            {ScriptNodeType.Event_OnProjectileFromMapFeatureCreated, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.Number})},
            {ScriptNodeType.Event_OnProjectileFromMapFeatureRemoved, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.Number})},
            {ScriptNodeType.Event_OnEntityMovedAlongNode, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Number})},
            {ScriptNodeType.EntityMoveAlongNode, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String, ScriptNodeHoleType.String})},
            {ScriptNodeType.EntityStopMoveAlongNode, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TimeProfileValueType})},
            {ScriptNodeType.Event_OnCharacterTeleported, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.TimeProfileValueType, ScriptNodeHoleType.Entity})},
            {ScriptNodeType.PngTileMapGetDataValue, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String, ScriptNodeHoleType.TimeProfileValueType, ScriptNodeHoleType.Entity})},
            {ScriptNodeType.Integer, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String})},
            {ScriptNodeType.Round, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String, ScriptNodeHoleType.Entity})},
            {ScriptNodeType.Floor, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Any})},
            {ScriptNodeType.EntityGetNodePosition, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Any})},
            {ScriptNodeType.StartModifyingMapFeatureMaterial, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String})},
            {ScriptNodeType.StopModifyingMapFeatureMaterial, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String})},
            {ScriptNodeType.SetMapFeatureMaterialParameterFloat, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String})},
            {ScriptNodeType.SetMapFeatureMaterialParameterVector2, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.String})},
            {ScriptNodeType.SetMapFeatureMaterialParameterVector3, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.SetMapFeatureMaterialParameterVector4, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Event})},
            {ScriptNodeType.EntityLookAtNode, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Event})},
            {ScriptNodeType.LockEntityControls, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.GetEntityRelationshipWithMap, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType>())},
            {ScriptNodeType.UnlockEntityControls, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.DisableEntityNameDisplay, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Number})},
            {ScriptNodeType.EnableEntityNameDisplay, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.Event_OnEntityRelationshipWithMapChanged, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity})},
            {ScriptNodeType.StartTimeProfile, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.String})},
            {ScriptNodeType.StopTimeProfile, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity})},
            {ScriptNodeType.ResetTimeProfile, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.Entity})},
            {ScriptNodeType.Event_OnCharacterStateChanged, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity})},
            {ScriptNodeType.EuclideanDivision, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.String})},
            {ScriptNodeType.EuclideanModulo, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.String})},
            {ScriptNodeType.Abs, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.TimerAdvanceStatus})},
            {ScriptNodeType.Min, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.TimerAdvanceStatus})},
            {ScriptNodeType.Max, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.StringValue, ScriptNodeHoleType.Any})},
            {ScriptNodeType.GraspMapFeature, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.Event})},
            {ScriptNodeType.DropGraspedMapFeature, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Event})},
            {ScriptNodeType.ProjectileCreateEx, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.Event})},
            {ScriptNodeType.Event_OnProjectileFromEntityCreated, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.Event_OnProjectileFromEntityHitEntity, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.Event})},
            {ScriptNodeType.Event_OnProjectileFromEntityHitMap, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.Event})},
            {ScriptNodeType.Event_OnTimerAdvanced, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.Event})},
            {ScriptNodeType.Event_OnAnimationEnded, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity})},
            {ScriptNodeType.Event_OnAnimationStarted, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.PngTileMapSetDataValue, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.Vector3, ScriptNodeHoleType.Event})},
            {ScriptNodeType.ScreenShakeStart, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.MapFeature, ScriptNodeHoleType.Event})},
            {ScriptNodeType.TeleportEntity, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Entity, ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.GetLastMapBlockSelectionPosition, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector2, ScriptNodeHoleType.EntityMovedOutOfMapStatus})},
            {ScriptNodeType.Event_OnMapFeatureMouseActionFailed, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.StringValue})},
            {ScriptNodeType.Event_OnParameterizedScriptStateChanged, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector2, ScriptNodeHoleType.Number})},
            {ScriptNodeType.Event_OnParameterizedScriptStarted, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector2, ScriptNodeHoleType.Number})},
            {ScriptNodeType.Event_OnTimeProfileValueAdvanced, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector2, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MathRound, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector2, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MathFloor, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector2, ScriptNodeHoleType.Any})},
            {ScriptNodeType.MathCeiling, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameCommand, ScriptNodeHoleType.Number})},
            {ScriptNodeType.Equal, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.GameCommand})},
            {ScriptNodeType.LessThan, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Button, ScriptNodeHoleType.EntityMapRelationship})},
            {ScriptNodeType.LessThanOrEqual, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Button})},
            {ScriptNodeType.GreaterThan, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Button, ScriptNodeHoleType.CharacterState})},
            {ScriptNodeType.GreaterThanOrEqual, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Button})},
            {ScriptNodeType.IterateOnListMapFeatures, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Button, ScriptNodeHoleType.Number})},
            {ScriptNodeType.ForEachPartitionSetInList, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Button, ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.ForEachListMapFeatureOfType, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Button})},
            {ScriptNodeType.ForEachListMapFeatureWithFlag, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Button})},
            {ScriptNodeType.SetFieldNumber, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Button, ScriptNodeHoleType.String})},
            {ScriptNodeType.SetFieldBoolean, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Picture, ScriptNodeHoleType.Block})},
            {ScriptNodeType.GetFieldNumber, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Picture})},
            {ScriptNodeType.SetFieldString, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Picture, ScriptNodeHoleType.Integer})},
            {ScriptNodeType.GetFieldBoolean, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Picture})},
            {ScriptNodeType.GetFieldString, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector4, ScriptNodeHoleType.Event, ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.SetFieldMapFeature, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector4, ScriptNodeHoleType.MapFeature})},
            {ScriptNodeType.GetFieldMapFeature, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Vector4})},
            {ScriptNodeType.SetGlobalVariableNumber, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Block, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.GetGlobalVariableNumber, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Block, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number})},
            {ScriptNodeType.MapSetBlockAt, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Block, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.Number, ScriptNodeHoleType.MapBlockOrientation})},
            {ScriptNodeType.GetGlobalVariableString, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.MapFeatureMouseActionFailedType})},
            {ScriptNodeType.SetGlobalVariableBoolean, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.Integer, ScriptNodeHoleType.Number})},
            {ScriptNodeType.GetGlobalVariableBoolean, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListPartitionType})},
            {ScriptNodeType.SetGlobalVariableMapFeature, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListPartitionType})},
            {ScriptNodeType.GetGlobalVariableMapFeature, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder})},
            {ScriptNodeType.AddItemOnList, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder})},
            {ScriptNodeType.RemoveItemFromList, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder})},
            {ScriptNodeType.RemoveItemFromListAtIndex, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder})},
            {ScriptNodeType.GetItemOnListAtIndex, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder})},
            {ScriptNodeType.GetIndexOfItemInList, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder, ScriptNodeHoleType.Boolean})},
            {ScriptNodeType.ClearList, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder})},
            {ScriptNodeType.GetListSize, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder, ScriptNodeHoleType.Number})},
            {ScriptNodeType.ShuffleMapFeaturesInList, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder})},
            {ScriptNodeType.SortListMapFeaturesBy, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder, ScriptNodeHoleType.Number})},
            {ScriptNodeType.Event_OnMouseClickedMap, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder})},
            {ScriptNodeType.Event_OnMouseMovedMap, new ScriptNodeTypeInfo(true, false, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder, ScriptNodeHoleType.Number})},
            {ScriptNodeType.IfElse_GoTo, new ScriptNodeTypeInfo(false, true, new List<ScriptNodeHoleType> {ScriptNodeHoleType.ListSortingOrder})},
        };

        private ScriptNodeType mType;

        public ScriptNodeType NodeType
        {
            get { return mType; }
            private set { mType = value; }
        }

        public ScriptNodeTypeInfo NodeTypeInfo
        {
            // This throws KeyNotFoundException when NodeType has no entry in sNodeTypeInfos.
            get { return sNodeTypeInfos[NodeType]; }
        }

        private List<object> mlHoleValues;

        /// <summary>
        /// Holds one value per entry of the node kind's HoleTypes, in the same order. Value-only
        /// slots hold plain values (string, double, bool, BlockOrientation, ScriptNodeEventType).
        /// Pluggable slots hold ScriptNodeHole* objects. The list is null after the parameterless
        /// constructor until Deserialize or SetupAsEvent assigns it.
        /// </summary>
        public List<object> HoleValues
        {
            get { return mlHoleValues; }
            private set { mlHoleValues = value; }
        }

        /// <summary>
        /// This splits slot types into two groups. Value-only types return false and are stored as
        /// a bare value with no node id. Every other type returns true and is stored as a node id
        /// followed by any raw value. Both DeserializeHoleValue and SerializeHoleValue branch on
        /// this, so a type moved between the two groups changes the wire layout of every slot of
        /// that type.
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

        public ScriptNodeData()
        {}

        /// <summary>
        /// This stores the caller's list reference as it is, so later changes to that list also
        /// change this node. The list must already match the kind's HoleTypes in count and order,
        /// or Serialize fails.
        /// </summary>
        public ScriptNodeData(ScriptNodeType _nodeType, List<object> _lHoleValues)
        {
            NodeType = _nodeType;
            HoleValues = _lHoleValues;
        }

        /// <summary>
        /// The layout is: the node kind's name as a string, then one hole value for each slot type,
        /// in table order. Older files are upgraded while they are read. The version defaults to
        /// 11, the newest layout this reader knows, so network messages and current files pass no
        /// version.
        /// </summary>
        public void Deserialize(dynamic _reader, ushort _uiFormatVersion = 11)
        {
            // This starts a fresh list, so calling Deserialize again on the same node replaces its
            // values instead of appending to them.
            HoleValues = new List<object>();
            string sNodeType = _reader.ReadString();
            // Files up to version 8 stored this kind under a prefixed name. Renaming it here lets
            // Enum.Parse below find the current enum member.
            if (_uiFormatVersion <= 8)
            {
                if (sNodeType == "ScriptNodeTypeMapSetBlockAt")
                {
                    sNodeType = "MapSetBlockAt";
                }
            }
            // Before version 11, several kinds no longer exist as their own kinds. Each one stored
            // exactly two operands. Each is rebuilt as a current kind whose first slot is a string
            // naming the old variant, followed by the two operands. These branches return early,
            // so the table-driven loop below never runs for them.
            if (_uiFormatVersion < 11)
            {
                if (sNodeType == "ScriptNodeTypeMapSetBlockId" || sNodeType == "ScriptNodeTypeMapSetBlockId2" ||
                    sNodeType == "ScriptNodeTypeMapSetBlockOrientation" ||
                    sNodeType == "ScriptNodeTypeMapSetBlockOrientation2")
                {
                    // Both operands are read before NodeType is set, because the old layout has no
                    // leading string slot. Reading them as Any takes the pluggable default path,
                    // which reads only a node id. For example, an old MapSetBlockId2 node becomes
                    // NumberOperation with the values ["BlockId2", hole, hole].
                    object oFirstOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Any, _uiFormatVersion);
                    object oSecondOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Any, _uiFormatVersion);
                    NodeType = ScriptNodeType.NumberOperation;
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
                    return;
                }
                // This matches only the suffixed variants. A node named exactly
                // "ScriptNodeTypeBinaryOperator" falls through to Enum.Parse. Each suffix becomes
                // a one-character operator string in the first slot, for example Power becomes
                // "^". An unlisted suffix adds no operator string, which leaves the list with two
                // entries instead of three.
                if (sNodeType.StartsWith("ScriptNodeTypeBinaryOperator") &&
                    sNodeType != "ScriptNodeTypeBinaryOperator")
                {
                    object oFirstOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Any, _uiFormatVersion);
                    object oSecondOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Any, _uiFormatVersion);
                    NodeType = ScriptNodeType.NumberComparison;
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
                if (sNodeType == "ScriptNodeTypeIntegerVariable" || sNodeType == "ScriptNodeTypeIntegerVariable2")
                {
                    // These are dynamic so that the version-8 reset below can set NodeId and
                    // RawValue without a cast. Each operand is read as a Boolean slot: a node id,
                    // then one byte.
                    dynamic oFirstOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Boolean, _uiFormatVersion);
                    dynamic oSecondOperand = DeserializeHoleValue(_reader, ScriptNodeHoleType.Boolean, _uiFormatVersion);
                    // Before version 8, the bytes read for these operands carry no usable content.
                    // Each operand is therefore cleared to "not plugged" (uint.MaxValue) with a
                    // false raw value. The bytes still had to be read so that the reader stays
                    // aligned for the next node.
                    if (_uiFormatVersion < 8)
                    {
                        oFirstOperand.NodeId = uint.MaxValue;
                        oFirstOperand.RawValue = false;
                        oSecondOperand.NodeId = uint.MaxValue;
                        oSecondOperand.RawValue = false;
                    }
                    NodeType = ScriptNodeType.BooleanOperation;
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
            // This throws ArgumentException for a name that is not a ScriptNodeType member. Such a
            // name can come from a newer file or from a legacy kind not handled above.
            NodeType = (ScriptNodeType)Enum.Parse(typeof(ScriptNodeType), sNodeType);
            // i tracks the slot index, because one legacy conversion below depends on the slot's
            // position.
            int i = 0;
            foreach (ScriptNodeHoleType iHoleType in sNodeTypeInfos[NodeType].HoleTypes)
            {
                object oHoleValue;
                // Before version 10, MapSetBlockAt stored its sixth slot (index 5) as a Number, a
                // node id plus a double. The table now declares that slot as MapBlockOrientation.
                // The double is truncated to int and cast, so 2.0 becomes (BlockOrientation)2 and
                // 2.7 also becomes 2. The node id is carried over unchanged.
                if (_uiFormatVersion < 10 && NodeType == ScriptNodeType.MapSetBlockAt && i == 5)
                {
                    ScriptNodeHoleNumber modifyHoleNumber = DeserializeHoleValue(_reader, ScriptNodeHoleType.Number, _uiFormatVersion);
                    ScriptNodeHoleMapBlockOrientation newHole = new ScriptNodeHoleMapBlockOrientation();
                    newHole.NodeId = modifyHoleNumber.NodeId;
                    newHole.RawValue = (BlockOrientation)((int)modifyHoleNumber.RawValue);
                    oHoleValue = newHole;
                }else {
                    oHoleValue = DeserializeHoleValue(_reader, iHoleType, _uiFormatVersion);
                }
                HoleValues.Add(oHoleValue);
                i++;
            }
        }

        /// <summary>
        /// This always writes the newest layout: the enum member's name, then slots in table order.
        /// It never writes the legacy names or encodings that Deserialize accepts. HoleValues must
        /// have at least as many entries as the kind has slot types, or indexing throws
        /// ArgumentOutOfRangeException. Entries beyond the slot count are not written.
        /// </summary>
        public void Serialize(dynamic _writer)
        {
            _writer.Write(NodeType.ToString());
            // A byte index wraps after 255. The longest slot list in the table has six entries.
            byte i = 0;
            foreach(ScriptNodeHoleType iHoleType in sNodeTypeInfos[NodeType].HoleTypes)
            {
                SerializeHoleValue(_writer, iHoleType, HoleValues[i]);
                i++;
            }
        }

        /// <summary>
        /// This turns the node into the generic event node. Its two values line up with
        /// Event_OnGameStarted's slots, EventType and then StringValue, so Serialize writes it
        /// without casts failing. The string slot starts empty. Any previous values are replaced.
        /// </summary>
        public void SetupAsEvent(ScriptNodeEventType _eventType)
        {
            NodeType = ScriptNodeType.Event_OnGameStarted;
            List<object> lHoleValues = new List<object>();
            lHoleValues.Add(_eventType);
            lHoleValues.Add(string.Empty);
            HoleValues = lHoleValues;
        }

        /// <summary>
        /// This reads one slot. Pluggable types read a uint node id first, then a raw value whose
        /// encoding depends on the type. Value-only types read the bare value. The version matters
        /// only for Quaternion (before 6) and EventType (before 5). A truncated stream makes the
        /// reader throw, and the hole is lost.
        /// </summary>
        public static object DeserializeHoleValue(dynamic _reader, ScriptNodeHoleType _holeType, ushort _uiFormatVersion = 11)
        {
            object oHoleValue;
            if (HoleTypeAcceptsNodePiece(_holeType))
            {
                // The node id is read for every pluggable type, including the default branch that
                // has no raw value. This keeps the stream aligned with what
                // ScriptNodeHolePluggable.Serialize writes.
                uint uiHoleNodeId = _reader.ReadUInt32();
                switch(_holeType)
                {
                    case ScriptNodeHoleType.String:
                        {
                            ScriptNodeHoleString oNewHole = new ScriptNodeHoleString();
                            oNewHole.NodeId = uiHoleNodeId;
                            oNewHole.RawValue = _reader.ReadString();
                            oHoleValue = oNewHole;
                        }
                        break;
                    case ScriptNodeHoleType.Number:
                        {
                            ScriptNodeHoleNumber oNewHole = new ScriptNodeHoleNumber();
                            oNewHole.NodeId = uiHoleNodeId;
                            oNewHole.RawValue = _reader.ReadDouble();
                            oHoleValue = oNewHole;
                        }
                        break;
                    case ScriptNodeHoleType.Boolean:
                        {
                            ScriptNodeHoleBoolean oNewHole = new ScriptNodeHoleBoolean();
                            oNewHole.NodeId = uiHoleNodeId;
                            // Any non-zero byte reads as true. Serialize writes only 0 or 1.
                            oNewHole.RawValue = _reader.ReadByte() != 0;
                            oHoleValue = oNewHole;
                        }
                        break;
                    case ScriptNodeHoleType.Vector3:
                        {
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
                        // Files before version 6 stored no raw quaternion for this slot, only the
                        // node id. The hole keeps RawValue's default instead of reading four
                        // floats that are not there.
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
                            ScriptNodeHoleQuaternion oNewHole = new ScriptNodeHoleQuaternion();
                            oNewHole.NodeId = uiHoleNodeId;
                            oHoleValue = oNewHole;
                        }
                        break;
                    case ScriptNodeHoleType.MapBlockOrientation:
                        {
                            ScriptNodeHoleMapBlockOrientation oNewHole = new ScriptNodeHoleMapBlockOrientation();
                            oNewHole.NodeId = uiHoleNodeId;
                            // One byte is cast straight to the enum, so an undefined value passes
                            // through unchecked.
                            oNewHole.RawValue = (BlockOrientation)_reader.ReadByte();
                            oHoleValue = oNewHole;
                        }
                        break;
                    case ScriptNodeHoleType.CameraProjectionMode:
                        {
                            ScriptNodeHoleCameraProjectionMode oNewHole = new ScriptNodeHoleCameraProjectionMode();
                            oNewHole.NodeId = uiHoleNodeId;
                            oNewHole.RawValue = (string)_reader.ReadString();
                            oHoleValue = oNewHole;
                        }
                        break;
                    // Pluggable types with no raw value, such as Any, Event, MapFeature and
                    // Entity, carry only the node id.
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
                    // From version 5 the event type is stored by name, so reordering the enum does
                    // not break files. Older files stored its numeric value as one byte, which
                    // still depends on the enum order of that time.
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
                    oHoleValue = _reader.ReadByte() != 0;
                    break;
                case ScriptNodeHoleType.MapBlockOrientationValue:
                    oHoleValue = (BlockOrientation)_reader.ReadByte();
                    break;
                case ScriptNodeHoleType.CameraProjectionModeValue:
                    oHoleValue = _reader.ReadString();
                    break;
                // This is only reached if a value-only type is added to HoleTypeAcceptsNodePiece
                // without a case here.
                default:
                    throw new NotSupportedException();
            }
            return oHoleValue;
        }

        /// <summary>
        /// This must mirror DeserializeHoleValue at the newest version. Pluggable slots delegate to
        /// the hole object, which must derive from ScriptNodeHolePluggable, or the cast throws
        /// InvalidCastException. Value-only slots cast the object to the exact type written, so a
        /// boxed int in a NumberValue slot throws instead of converting.
        /// </summary>
        public static void SerializeHoleValue(dynamic _writer, ScriptNodeHoleType _holeType, object _holeValue)
        {
            if (HoleTypeAcceptsNodePiece(_holeType))
            {
                ((ScriptNodeHolePluggable)_holeValue).Serialize(_writer);
            }else
            switch (_holeType)
            {
                case ScriptNodeHoleType.EventType:
                    // The event type is written by name to match the version 5 and later reader.
                    // The byte form is never written.
                    _writer.Write(((ScriptNodeEventType)_holeValue).ToString());
                    break;
                case ScriptNodeHoleType.StringValue:
                    _writer.Write((string)_holeValue);
                    break;
                case ScriptNodeHoleType.NumberValue:
                    _writer.Write((double)_holeValue);
                    break;
                case ScriptNodeHoleType.BooleanValue:
                    // A bool is written as exactly one byte, 1 or 0, to match the byte read.
                    _writer.Write((byte)((bool)_holeValue ? 1 : 0));
                    break;
                case ScriptNodeHoleType.MapBlockOrientationValue:
                    // BlockOrientation is written as one byte, so values above 255 are truncated
                    // on save.
                    _writer.Write((byte)((BlockOrientation)(_holeValue)));
                    break;
                case ScriptNodeHoleType.CameraProjectionModeValue:
                    _writer.Write((string)(_holeValue));
                    break;
                // This is only reached if a value-only type is added to HoleTypeAcceptsNodePiece
                // without a case here.
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
