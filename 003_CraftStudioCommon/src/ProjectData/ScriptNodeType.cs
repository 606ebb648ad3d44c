/*
 * Byte codes for kinds of script node, from control statements through literals and operators to
 * library calls. Members are numbered implicitly from 0 in declaration order. The block comments
 * and the #region only group them, so adding a member anywhere but the end shifts the code of
 * every later one. The 135 members run from 0 to 134, inside the byte range.
 */
using System;

namespace CraftStudioCommon.ProjectData
{
    public enum ScriptNodeType : byte
    {
        /// <summary>
        /// Undefined is 0, which is also the value a field of this type holds before it is set.
        /// </summary>
        Undefined,
		
		/* Statements */
		
		Event, // Only used by the server and managed separately by the client, don't send in messages
		
        /// <summary>
        /// Control statements follow Event, running from If at 2 to Comment at 8.
        /// </summary>
        If,
        Else,
        ElseIf,
        While,
        For,
        ForEach,
        Comment,

        /* Expressions */

		BooleanNot,
		BooleanOp,
		
        Compare,
        DefineLocalVariable,

        SetValue,
        GetValue,

		/* Literals */

        StringValue,
        NumberValue,
		BooleanValue,
		NilValue,

        /* Operators */

        BigFourOp,
        Concatenate,

        /* Functions */

        #region Library Functions

        // Math
        MathAbs,
        /// <summary>
        /// Library functions start with MathAbs at 21, and this math group runs to
        /// MathDegreesRadians at 29.
        /// </summary>
        MathRoundFloorCeil,
        MathMinMax,
        MathClamp,
        MathRandomFloat,
        MathRandomInt,
        MathCosSinTan,
        MathAtan2,
        MathDegreesRadians,

        // Vector3
        Vector3New,
        /// <summary>
        /// Vector3 functions run from Vector3New at 30 to Vector3Transform at 40.
        /// </summary>
        Vector3NewSingle,
        Vector3Length,
        Vector3Normalize,
        Vector3Normalized,
        Vector3Distance,
        Vector3Interpolation,
        Vector3Cross,
        Vector3Dot,
        Vector3Angle,
        Vector3Transform,
        
        // Ray
        RayNew,
        RayIntersects,

        // Plane
        PlaneNew,

        // Quaternion
        QuaternionFromAxisAngle,
        QuaternionSlerp,

        // GameBase
        Print,
        FindAsset,
        LoadScene,
        AppendScene,
        Instantiate,
        FindGameObject,
        CreateGameObject,
        Destroy,
        Exit,

        // Input
        InputGetAxisValue,
        InputIsButtonDown,
        InputWasButtonJustPressed,
        InputWasButtonJustReleased,
        InputSetMouseVisible,
        InputLockOrUnlockMouse,
        InputGetMousePositionOrDelta,

        // Screen
        ScreenGetSize,
        ScreenSetSize,
        ScreenSetResizable,

        // Audio
        AudioSetMasterVolume,

        // Physics
        PhysicsSetGravity,

        // GameObject
        GameObjectGetName,
        GameObjectSetName,
        GameObjectGetParent,
        GameObjectSetParent,
        GameObjectFindChild,
        GameObjectGetChildren,

        GameObjectGetComponent,
        GameObjectCreateComponent,
        GameObjectGetScriptedBehavior,
        GameObjectCreateScriptedBehavior,

        GameObjectSendMessage,

        // Transform
        TransformSetPosition,
        TransformSetOrientation,
        TransformSetEulerAngles,
        TransformSetLocalScale,
        
        TransformGetPosition,
        TransformGetOrientation,
        TransformGetEulerAngles,
        TransformGetLocalScale,
        
        TransformMove,
        TransformRotate,
        TransformRotateEulerAngles,
        TransformLookAt,

        // Camera
        CameraSetProjectionMode,
        /// <summary>
        /// CameraProjectionMode is 91 here but 30 in ScriptNodeHoleType. MapBlockOrientation below
        /// is likewise 118 here and 28 there.
        /// </summary>
        CameraProjectionMode,
        CameraSetFOV,
        CameraSetOrthographicScale,
        CameraSetRenderViewportPosition,
        CameraSetRenderViewportSize,
        CameraCreateRay,

        // Renderer
        RendererSetOpacity,
        RendererGetOpacity,

        // ModelRenderer
        ModelRendererSetModel,
        ModelRendererGetModel,

        ModelRendererSetAnimation,
        ModelRendererGetAnimation,
        ModelRendererSetAnimationTime,
        ModelRendererStartAnimationPlayback,
        ModelRendererStopAnimationPlayback,
        ModelRendererIsAnimationPlaying,

        ModelRendererGetBlockTransform,

        // MapRenderer
        MapRendererGetMap,
        MapRendererSetMap,
        MapRendererGetTileSet,
        MapRendererSetTileSet,

        // Physics
        PhysicsApplyForceOrImpulse,
        PhysicsTeleport,
        PhysicsGetLinearVelocity,

        // Map
        MapGetBlockIDAt,
        MapGetBlockOrientationAt,
        MapSetBlockAt,
        MapBlockOrientation,

        // TileSet
        TileSetGetBlockTypeShape,

        // Sound
        SoundPlay,
        SoundCreateInstance,

        // SoundInstance
        SoundInstancePlay,
        SoundInstanceStop,
        SoundInstancePause,
        SoundInstanceResume,
        SoundInstanceGetState,
        
        SoundInstanceSetLoop,
        SoundInstanceGetLoop,
        
        SoundInstanceSetVolume,
        SoundInstanceGetVolume,
        
        SoundInstanceSetPitch,
        SoundInstanceGetPitch,
        
        SoundInstanceSetPan,
        /// <summary>
        /// Last member, 134. Functions appended after it keep every existing code.
        /// </summary>
        SoundInstanceGetPan
        #endregion Library Functions
    }
}
