/*
 * Gathers the shared connection constants and the byte-sized message codes used by client, server
 * and server manager. Each enum numbers its members implicitly from zero in declaration order, and
 * blank lines only group them. Inserting, removing or reordering a member therefore shifts the
 * code of every later member. Members with the same name in ClientMessageType and
 * ServerMessageType can carry different numbers: SetProjectType is 5 in one and 8 in the other. So
 * they can be matched by name but not by casting one enum's value to the other.
 */
using Lidgren.Network;

namespace CraftStudioCommon
{
    public static class Network
    {
        /// <summary>
        /// Application name string. As a const it is compiled into each assembly that reads it, so
        /// a changed value only takes effect in assemblies rebuilt against it.
        /// </summary>
        public const string AppIdentifier = "CraftStudio";

        /// <summary>
        /// Default port number. ServerSettings.Port starts from this value cast to ushort, which
        /// holds 4232 without loss because its range is 0 to 65535.
        /// </summary>
        public const int Port = 4232;

        /// <summary>
        /// Protocol number kept as a ushort. Like the other constants here, it is copied into
        /// callers at build time, so each side keeps the value it was compiled with.
        /// </summary>
        public const ushort ProtocolVersion = 55;

        /// <summary>
        /// Room kinds as bytes: Global is 0, Asset 1 and Moderator 2.
        /// </summary>
        public enum MessageRoomType : byte
        {
            Global,
            Asset,
            Moderator
        }

        /// <summary>
        /// Client message codes: 107 members numbered 0 to 106, within the byte backing. For
        /// example, QueryProjectList is 0, CreateProject 1, DeleteProject 2, OpenProject 3 and
        /// RequestProjectMembership 4, so SetProjectType is 5.
        /// </summary>
        public enum ClientMessageType : byte
        {
            QueryProjectList,
            CreateProject,
            DeleteProject,
            OpenProject,

            RequestProjectMembership,

            SetProjectType,
            SetProjectName,
            SetProjectDescription,
            SetProjectStartupScene,
            SetProjectScriptAPIVersion,
            SetProjectMembershipPolicy,
            SetProjectDefaultMemberRole,

            SetProjectMemberRole,
            WhitelistProjectMember,
            RemoveProjectMember,
            BlacklistProjectMember,

            /// <summary>
            /// AddGameControl through SetGameControlAxisSnap are 16 to 29, the same numbers they
            /// have in ServerMessageType. A member added before them in only one of the enums
            /// breaks that match.
            /// </summary>
            AddGameControl,
            RemoveGameControl,
            ReorderGameControl,
            SetGameControlName,
            SetGameControlType,
            SetGameControlSource,
            SetGameControlKey,
            SetGameControlButtonIndex,
            SetGameControlJoystickIndex,
            SetGameControlJoystickAxisIndex,
            SetGameControlJoystickAxisDeadZone,
            SetGameControlAxisSensitivity,
            SetGameControlAxisGravity,
            SetGameControlAxisSnap,

            /// <summary>
            /// MutateWhiteboard is 30 here but 38 in ServerMessageType.
            /// </summary>
            MutateWhiteboard,

            SubscribeToRoom,
            UnsubscribeFromRoom,
            RoomChatMessage,

            CreateProjectEntry,
            DeleteProjectEntry,
            SetProjectEntryName,
            SetProjectEntryParent,
            SetProjectEntryLock,

            /// <summary>
            /// DuplicateAsset, code 39, has no same-named member in ServerMessageType.
            /// </summary>
            DuplicateAsset,
            TrashAsset,
            UntrashAsset,

            CreateAssetRevision,
            RestoreAssetRevision,

            /// <summary>
            /// The upload group spans 44 (CreateAssetForUpload) to 47 (CancelAllAssetUploads).
            /// </summary>
            CreateAssetForUpload,
            StartAssetUpload,
            AssetUploadChunk,
            CancelAllAssetUploads,

            DownloadAsset,
            CancelAssetDownload,

            UpdateAssetSubscriberCamera,

            CreateNode,
            SetNodeName,
            SetNodeParent,
            DeleteNode,
            SetNodePosition,
            SetNodeScale,
            SetNodeOrientation,
            DuplicateModelNode,

            SetModelNodePivotOffset,
            SetModelBlockSize,
            SetModelBlockUVUnwrapMode,
            SetModelBlockUVQuadOffset,
            SetModelBlockUVQuadTransform,
            SetModelTextureSize,

            AddAnimationToModel,
            RemoveAnimationFromModel,
            SetTexelRect,
            SetTexelDataRect,
            SetModelAnimationDuration,
            SetModelAnimationHoldLastKeyframe,
            SetModelAnimationNodeKeyFrame,
            /// <summary>
            /// Code 72. ServerMessageType has no member with this name.
            /// </summary>
            SetModelAnimationNodeKeyFrameInterpolationMode,
            RemoveModelAnimationNodeKeyFrame,

            SetTileSetTextureSize,
            SetTileSetTileSize,
            SetBlockTypeShape,
            SetBlockTypeUVUnwrapMode,
            SetBlockTypeUVQuadOffset,
            SetBlockTypeUVQuadTransform,

            CreateMapStreamingChannel,
            UpdateMapStreamingChannel,
            CancelMapStreamingChannel,
            SetMapTileSetId,
            SetMapBlockCuboidAt,

            DuplicateSceneNode,
            /// <summary>
            /// Code 86. ServerMessageType uses AddGameObjectComponent rather than this name, just
            /// as it uses AddPropertyToScript where this enum has AddScriptProperty.
            /// </summary>
            CreateGameObjectComponent,
            DeleteGameObjectComponent,
            GameObjectComponentMessage,

            MutateDocument,

            MutateScript,
            UpdateAssetSubscriberCaret,
            AddScriptProperty,
            RemoveScriptProperty,
            SetScriptPropertyName,
            SetScriptPropertyType,
            SetScriptPropertyDefaultValue,
            CreateScriptNode,
            DuplicateScriptNodeString,
            DeleteScriptNodeString,
            SetScriptNodePosition,
            AttachScriptNode,
            DetachScriptNodeString,
            AttachScriptNodePiece,
            DetachScriptNodePiece,
            SetScriptNodeHoleValue,

            /// <summary>
            /// Last client code, 106. A byte allows values up to 255.
            /// </summary>
            SetSoundRawData
        }

        /// <summary>
        /// Server message codes: 115 members numbered 0 to 114. AuthenticationSuccessful takes 0
        /// and ProjectList 1, so CreateProject is 2 here but 1 in ClientMessageType.
        /// </summary>
        public enum ServerMessageType : byte
        {
            AuthenticationSuccessful,

            ProjectList,
            CreateProject,
            DeleteProject,
            ProjectCreatedTicket,

            ProjectRequiresMembershipRequest,
            ProjectMembershipRequestAdded,

            ProjectMetadata,

            SetProjectType,
            SetProjectName,
            SetProjectDescription,
            SetProjectStartupScene,
            SetProjectScriptAPIVersion,
            SetProjectMembershipPolicy,
            SetProjectDefaultMemberRole,

            GameControlsList,
            AddGameControl,
            RemoveGameControl,
            ReorderGameControl,
            SetGameControlName,
            SetGameControlType,
            SetGameControlSource,
            SetGameControlKey,
            SetGameControlButtonIndex,
            SetGameControlJoystickIndex,
            SetGameControlJoystickAxisIndex,
            SetGameControlJoystickAxisDeadZone,
            SetGameControlAxisSensitivity,
            SetGameControlAxisGravity,
            SetGameControlAxisSnap,

            MemberListPack,
            MemberListComplete,
            AddMember,
            RemoveMember,
            SetMemberPresence,
            SetMemberRole,
            SetMemberAccountType,

            ProjectWhiteboard,
            MutateWhiteboard,

            RoomSubscriberList,
            RoomAddSubscriber,
            RoomRemoveSubscriber,
            RoomChatMessage,

            ProjectEntryListPack,
            ProjectEntryListComplete,
            CreateProjectEntry,
            ProjectEntryTicket,
            DeleteProjectEntry,
            SetProjectEntryName,
            SetProjectEntryParent,
            SetProjectEntryLock,

            TrashAsset,
            UntrashAsset,

            CreateAssetRevision,
            RestoreAssetRevision,

            AssetUploadStartedTicket,

            AssetDownloadStart,
            AssetDownloadChunk,
            AssetDownloadUnmodified,

            UpdateAssetSubscriberCamera,

            CreateNode,
            NodeCreatedTicket,
            SetNodeName,
            SetNodeParent,
            DeleteNode,
            SetNodePosition,
            SetNodeScale,
            SetNodeOrientation,
            DuplicateModelNode,

            SetModelNodePivotOffset,
            SetModelBlockSize,
            SetModelBlockUVUnwrapMode,
            SetModelBlockUVQuadOffset,
            SetModelBlockUVQuadTransform,
            SetModelTextureSize,

            AddAnimationToModel,
            RemoveAnimationFromModel,
            SetTexelRect,
            SetTexelDataRect,
            SetModelAnimationDuration,
            SetModelAnimationHoldLastKeyframe,
            SetModelAnimationNodeKeyFrame,
            RemoveModelAnimationNodeKeyFrame,

            SetTileSetTextureSize,
            SetTileSetTileSize,
            SetBlockTypeShape,
            SetBlockTypeUVUnwrapMode,
            SetBlockTypeUVQuadOffset,
            SetBlockTypeUVQuadTransform,

            MapStreamingChannelData,
            SetMapTileSetId,
            SetMapBlockCuboidAt,

            DuplicateSceneNode,
            AddGameObjectComponent,
            DeleteGameObjectComponent,
            GameObjectComponentMessage,

            MutateDocument,
            MutateScript,

            UpdateAssetSubscriberCaret,

            AddPropertyToScript,
            RemovePropertyFromScript,
            SetScriptPropertyName,
            SetScriptPropertyType,
            SetScriptPropertyDefaultValue,
            CreateScriptNode,
            ScriptNodeCreatedTicket,
            DuplicateScriptNodeString,
            DeleteScriptNodeString,
            SetScriptNodePosition,
            AttachScriptNode,
            DetachScriptNodeString,
            AttachScriptNodePiece,
            DetachScriptNodePiece,
            SetScriptNodeHoleValue,

            /// <summary>
            /// Last server code, 114.
            /// </summary>
            SetSoundRawData
        }

        /// <summary>
        /// Server-manager commands: StopServer is 0 and SaveAllProjects 1.
        /// </summary>
        public enum ServerManagerMessageType : byte
        {
            StopServer,
            SaveAllProjects
        }
    }
}
