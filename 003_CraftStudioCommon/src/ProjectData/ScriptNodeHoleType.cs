/*
 * Byte codes for the kinds of value a script node hole can take, numbered implicitly in
 * declaration order. The block comments only group members, so inserting one anywhere shifts every
 * later code. For example, Number is 4, and CameraProjectionModeValue, the last member, is 31.
 */
using System;

namespace CraftStudioCommon.ProjectData
{
    public enum ScriptNodeHoleType : byte
    {
        EventType,
        Variable,
        Function,
        Expression,

		/* Literals */
		
        Number,
        String,
		Boolean,
        
        /* Basic Types */

        Vector3,
        Quaternion,
        Ray,

        StringValue,
        NumberValue,
		BooleanValue,
        
        /* Components */

        GameObject,

        TransformComponent,

        RendererComponent,
        ModelRendererComponent,
        MapRendererComponent,

        CameraComponent,
        PhysicsComponent,  

        /* Assets */

        Model,
        ModelAnimation,
        Map,
        TileSet,
        Scene,
        Script,
        Sound,
        SoundInstance,

        /* Enums */

        MapBlockOrientation,
        MapBlockOrientationValue,

        CameraProjectionMode,
        CameraProjectionModeValue
    }
}
