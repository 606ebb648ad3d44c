/*
 * An animation asset: a duration in frames, a flag to hold the last keyframe, and one node
 * animation per node name, read and written in a versioned binary format. Deserialize checks the
 * entry tag and rejects newer versions, then passes the file's version on to each
 * ModelNodeAnimation. Node animations are keyed by node name strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    public class ModelAnimation : Asset
    {
        public const ushort CurrentFormatVersion = 3;

        #region Properties

        /// <summary>
        /// Animation duration in frames.
        /// </summary>
        public ushort Duration = 30;
        /// <summary>
        /// Dictionary of node animation by node names.
        /// </summary>
        public Dictionary<string, ModelNodeAnimation> NodeAnimationByNodeNames;
        /// <summary>
        /// If true, the last key frame should be held instead of looping animation.
        /// </summary>
        public bool HoldLastKeyframe;

        #endregion
        #region Constants

        public static ushort MinimumDuration = 1;
        /// <summary>
        /// At this frame length, the default Duration of 30 lasts one second.
        /// </summary>
        public const float FrameDuration = 1.0f / 30.0f;

        #endregion

        public ModelAnimation(ushort _uiId) : base(_uiId)
        {
            NodeAnimationByNodeNames = new Dictionary<string, ModelNodeAnimation>();
        }

        #region Serialization

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)ProjectEntryType.ModelAnimation);
            _writer.Write(CurrentFormatVersion);

            _writer.Write(Duration);
            // The flag is stored as one byte, 1 or 0, and is read back as true for any nonzero
            // byte.
            _writer.Write((byte)(HoldLastKeyframe ? 1 : 0));

            // The count is written as a ushort and sets how many name and animation pairs
            // Deserialize reads.
            _writer.Write((ushort)NodeAnimationByNodeNames.Count);
            foreach (KeyValuePair<string, ModelNodeAnimation> nameAndNodeAnimation in NodeAnimationByNodeNames)
            {
                _writer.Write(nameAndNodeAnimation.Key);
                nameAndNodeAnimation.Value.Serialize(_writer);
            }
        }

        public static ModelAnimation Deserialize(ushort _uiId, BinaryReader _reader)
        {
            ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
            if (entryType != ProjectEntryType.ModelAnimation)
            {
                throw new InvalidDataException();
            }

            ushort uiFormatVersion = _reader.ReadUInt16();
            if (uiFormatVersion > CurrentFormatVersion)
            {
                throw new NotSupportedException();
            }
            ModelAnimation animation = new ModelAnimation(_uiId);

            animation.Duration = _reader.ReadUInt16();
            // The flag exists from version 3 on; older data leaves it false.
            if (uiFormatVersion >= 3)
            {
                animation.HoldLastKeyframe = (_reader.ReadByte() != 0);
            }
            ushort uiAnimationCount = _reader.ReadUInt16();
            for (int i = 0; i < uiAnimationCount; i++)
            {
                string strNodeName = _reader.ReadString();
                // A repeated node name overwrites the earlier entry instead of throwing.
                animation.NodeAnimationByNodeNames[strNodeName] = ModelNodeAnimation.Deserialize(_reader, uiFormatVersion);
            }

            return animation;
        }

        #endregion

        /// <summary>
        /// Remapping entry IDs leaves this animation unchanged.
        /// </summary>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }
    }
}
