/*
 * Keeps per-node animation key frames in five sorted tracks, a generic tree of nodes indexed by
 * id, and a scene asset built on that tree, each with binary reading and writing. An animation is
 * stored as five tracks in a fixed order: position, orientation, block size, pivot offset and
 * scale. Each track is a ushort count followed by frame index and key frame pairs. Every key frame
 * writes its interpolation byte through the base class before its own delta, so reading must
 * follow the same order. The tree keeps RootNodes, each node's Children and NodesById in step,
 * with ushort.MaxValue as the parent id of a root. A scene writes its nodes depth-first, parents
 * before children, so that reading can attach each node to a parent it has already read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData
{
    #region ModelNodeAnimation

    /// <summary>
    /// Each track is a SortedList keyed by frame index, so its keys iterate in ascending order and
    /// a frame index holds at most one key frame per track.
    /// </summary>
    public class ModelNodeAnimation
    {
        public ModelNodeAnimation()
        {
            PositionKeyFrames = new SortedList<ushort, ModelNodePositionKeyFrame>();
            OrientationKeyFrames = new SortedList<ushort, ModelNodeOrientationKeyFrame>();
            BlockSizeKeyFrames = new SortedList<ushort, ModelNodeBlockSizeKeyFrame>();
            PivotOffsetKeyFrames = new SortedList<ushort, ModelNodePivotOffsetKeyFrame>();
            ScaleKeyFrames = new SortedList<ushort, ModelNodeScaleKeyFrame>();
        }

        /// <summary>
        /// The setters are private, so only Deserialize swaps in new lists; other code changes the
        /// contents of these lists in place.
        /// </summary>
        public SortedList<ushort, ModelNodePositionKeyFrame> PositionKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodeOrientationKeyFrame> OrientationKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodeBlockSizeKeyFrame> BlockSizeKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodePivotOffsetKeyFrame> PivotOffsetKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodeScaleKeyFrame> ScaleKeyFrames { get; private set; }

        #region Serialization

        /// <summary>
        /// Serializes the animation.
        /// </summary>
        /// <param name="_writer">
        /// The writer.
        /// </param>
        public void Serialize(BinaryWriter _writer)
        {
            // This order is the file layout, and Deserialize must read the tracks in exactly this
            // order or every later track is misread.
            SerializeKeyFrames(_writer, PositionKeyFrames);
            SerializeKeyFrames(_writer, OrientationKeyFrames);
            SerializeKeyFrames(_writer, BlockSizeKeyFrames);
            SerializeKeyFrames(_writer, PivotOffsetKeyFrames);
            SerializeKeyFrames(_writer, ScaleKeyFrames);
        }

        /// <summary>
        /// Writes the count as a ushort, then the frame index and payload of each entry in
        /// ascending frame order; for example, position keys at 0 and 10 give 2, 0, payload, 10,
        /// payload.
        /// </summary>
        private void SerializeKeyFrames<T>(BinaryWriter _writer, SortedList<ushort, T> _aKeyFrames) where T : ModelNodeKeyFrame
        {
            _writer.Write((ushort)_aKeyFrames.Count);
            foreach (KeyValuePair<ushort, T> pair in _aKeyFrames)
            {
                _writer.Write(pair.Key);
                pair.Value.Serialize(_writer);
            }
        }

        /// <summary>
        /// Deserializes the animation.
        /// </summary>
        /// <param name="_reader">
        /// The reader.
        /// </param>
        /// <param name="_uiFormatVersion">
        /// The format version.
        /// </param>
        public static ModelNodeAnimation Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {

            ModelNodeAnimation result = new ModelNodeAnimation();
            result.PositionKeyFrames = DeserializeKeyFrames<ModelNodePositionKeyFrame>(_reader, _uiFormatVersion);
            result.OrientationKeyFrames = DeserializeKeyFrames<ModelNodeOrientationKeyFrame>(_reader, _uiFormatVersion);
            result.BlockSizeKeyFrames = DeserializeKeyFrames<ModelNodeBlockSizeKeyFrame>(_reader, _uiFormatVersion);
            result.PivotOffsetKeyFrames = DeserializeKeyFrames<ModelNodePivotOffsetKeyFrame>(_reader, _uiFormatVersion);
            result.ScaleKeyFrames = DeserializeKeyFrames<ModelNodeScaleKeyFrame>(_reader, _uiFormatVersion);
            return result;
        }

        /// <summary>
        /// The new() constraint lets the method build an empty key frame that its own Deserialize
        /// then fills. The indexer assignment means a frame index repeated in the stream replaces
        /// the earlier entry instead of throwing.
        /// </summary>
        private static SortedList<ushort, T> DeserializeKeyFrames<T>(BinaryReader _reader, ushort _uiFormatVersion) where T : ModelNodeKeyFrame, new()
        {
            SortedList<ushort, T> keyFrames = new SortedList<ushort, T>();
            ushort uiKeyFrameCount = _reader.ReadUInt16();
            for (ushort i = 0; i < uiKeyFrameCount; i++)
            {
                ushort uiFrameIndex = _reader.ReadUInt16();
                T keyFrame = new T();
                keyFrame.Deserialize(_reader, _uiFormatVersion);
                keyFrames[uiFrameIndex] = keyFrame;
            }
            return keyFrames;
        }

        #endregion

        /// <summary>
        /// Union is lazy and yields distinct indices in order of first appearance: all position
        /// keys ascending, then orientation keys not yet seen, and so on. The result is not sorted
        /// overall; position {0, 20} and orientation {10} give 0, 20, 10.
        /// </summary>
        public IEnumerable<ushort> GetJoinedKeyFrameIndices()
        {
            return PositionKeyFrames.Keys
                .Union(OrientationKeyFrames.Keys)
                .Union(BlockSizeKeyFrames.Keys)
                .Union(PivotOffsetKeyFrames.Keys)
                .Union(ScaleKeyFrames.Keys);
        }

        /// <summary>
        /// True when any of the five tracks has a key frame at this index.
        /// </summary>
        public bool HasKeyFrameAtIndex(ushort _uiFrameIndex)
        {
            return PositionKeyFrames.ContainsKey(_uiFrameIndex) || OrientationKeyFrames.ContainsKey(_uiFrameIndex) || BlockSizeKeyFrames.ContainsKey(_uiFrameIndex) || PivotOffsetKeyFrames.ContainsKey(_uiFrameIndex) || ScaleKeyFrames.ContainsKey(_uiFrameIndex);
        }

        /// <summary>
        /// Checks one track only; a TransformMode value without a case throws
        /// NotSupportedException.
        /// </summary>
        public bool HasKeyFrameAtIndex(ushort _uiFrameIndex, TransformMode _transformMode)
        {
            switch (_transformMode)
            {
                case TransformMode.Position:
                    return PositionKeyFrames.ContainsKey(_uiFrameIndex);
                case TransformMode.Orientation:
                    return OrientationKeyFrames.ContainsKey(_uiFrameIndex);
                case TransformMode.BlockSize:
                    return BlockSizeKeyFrames.ContainsKey(_uiFrameIndex);
                case TransformMode.PivotOffset:
                    return PivotOffsetKeyFrames.ContainsKey(_uiFrameIndex);
                case TransformMode.Scale:
                    return ScaleKeyFrames.ContainsKey(_uiFrameIndex);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Chooses the track for the mode and hands it to the generic overload; an unhandled mode
        /// throws NotSupportedException.
        /// </summary>
        public bool GetNearestKeyFrames(TransformMode _transformMode, ushort _uiFrameIndex, out ushort _uiPrevKeyFrameIndex, out ushort _uiNextKeyFrameIndex)
        {
            switch (_transformMode)
            {
                case TransformMode.Position:
                    return GetNearestKeyFrames<ModelNodePositionKeyFrame>(PositionKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex);
                case TransformMode.Orientation:
                    return GetNearestKeyFrames<ModelNodeOrientationKeyFrame>(OrientationKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex);
                case TransformMode.BlockSize:
                    return GetNearestKeyFrames<ModelNodeBlockSizeKeyFrame>(BlockSizeKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex);
                case TransformMode.PivotOffset:
                    return GetNearestKeyFrames<ModelNodePivotOffsetKeyFrame>(PivotOffsetKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex);
                case TransformMode.Scale:
                    return GetNearestKeyFrames<ModelNodeScaleKeyFrame>(ScaleKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Finds the key frames on either side of a frame, wrapping around so the track loops. With
        /// keys {5, 10, 20}: frame 25 gives prev 20 and next 5; frame 12 gives 10 and 20; frame 10
        /// gives 10 and 20, because a key frame at the index itself counts as prev; frame 3 gives
        /// 20 and 5. With a single key, both outputs are that key. The method returns false only
        /// for an empty list.
        /// </summary>
        public bool GetNearestKeyFrames<T>(SortedList<ushort, T> _aKeyFrames, ushort _uiFrameIndex, out ushort _uiPrevKeyFrameIndex, out ushort _uiNextKeyFrameIndex)
        {
            // These values stay in place only when the list is empty and the method returns false.
            _uiPrevKeyFrameIndex = ushort.MaxValue;
            _uiNextKeyFrameIndex = ushort.MaxValue;

            // if the index is at or after the last key frame index, return the last and first key frame indices
            if (_aKeyFrames.Keys.Count > 0 && _aKeyFrames.Keys[_aKeyFrames.Keys.Count - 1] <= _uiFrameIndex)
            {
                _uiPrevKeyFrameIndex = _aKeyFrames.Keys[_aKeyFrames.Keys.Count - 1];
                _uiNextKeyFrameIndex = _aKeyFrames.Keys[0];
                return true;
            }

            // find the key frame that is after the specified frame
            for (int i = 0; i < _aKeyFrames.Keys.Count; i++)
            {
                if (_aKeyFrames.Keys[i] > _uiFrameIndex)
                {
                    // Adding Count before subtracting 1 keeps the modulo non-negative, so at i = 0
                    // prev wraps to the last key; with 3 keys, (0 + 3 - 1) % 3 = 2.
                    _uiPrevKeyFrameIndex = _aKeyFrames.Keys[(i + _aKeyFrames.Keys.Count - 1) % _aKeyFrames.Keys.Count];
                    _uiNextKeyFrameIndex = _aKeyFrames.Keys[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the position key frame at the specified index.
        /// </summary>
        /// <param name="_uiFrameIndex">
        /// The frame index.
        /// </param>
        /// <param name="_vDelta">
        /// The delta.
        /// </param>
        public void SetPositionKeyFrame(ushort _uiFrameIndex, Vector3 _vDelta)
        {
            // Key frames are reference types, so setting Delta on the fetched instance updates the
            // entry stored in the list. An existing key frame keeps its InterpolationMode, and a
            // new one gets the default enum value.
            ModelNodePositionKeyFrame keyFrame;
            if (!PositionKeyFrames.TryGetValue(_uiFrameIndex, out keyFrame))
            {
                keyFrame = new ModelNodePositionKeyFrame(Vector3.Zero);
                PositionKeyFrames[_uiFrameIndex] = keyFrame;
            }
            keyFrame.Delta = _vDelta;
        }

        /// <summary>
        /// Sets the orientation key frame at the specified index.
        /// </summary>
        /// <param name="_uiFrameIndex">
        /// The frame index.
        /// </param>
        /// <param name="_qDelta">
        /// The delta.
        /// </param>
        public void SetOrientationKeyFrame(ushort _uiFrameIndex, Quaternion _qDelta)
        {
            // A new orientation key frame starts from the parameterless constructor, which sets
            // the identity quaternion, before Delta is overwritten.
            ModelNodeOrientationKeyFrame keyFrame;
            if (!OrientationKeyFrames.TryGetValue(_uiFrameIndex, out keyFrame))
            {
                keyFrame = new ModelNodeOrientationKeyFrame();
                OrientationKeyFrames[_uiFrameIndex] = keyFrame;
            }
            keyFrame.Delta = _qDelta;
        }

        /// <summary>
        /// Sets the block size key frame at the specified index.
        /// </summary>
        /// <param name="_uiFrameIndex">
        /// The frame index.
        /// </param>
        /// <param name="_vDelta">
        /// The delta.
        /// </param>
        public void SetBlockSizeKeyFrame(ushort _uiFrameIndex, IntVector3 _vDelta)
        {
            // Works like the other setters: create the key frame if it is missing, then overwrite
            // its integer delta.
            ModelNodeBlockSizeKeyFrame keyFrame;
            if (!BlockSizeKeyFrames.TryGetValue(_uiFrameIndex, out keyFrame))
            {
                keyFrame = new ModelNodeBlockSizeKeyFrame(IntVector3.Zero);
                BlockSizeKeyFrames[_uiFrameIndex] = keyFrame;
            }
            keyFrame.Delta = _vDelta;
        }

        /// <summary>
        /// Sets the pivot offset key frame at the specified index.
        /// </summary>
        /// <param name="_uiFrameIndex">
        /// The frame index.
        /// </param>
        /// <param name="_vDelta">
        /// The delta.
        /// </param>
        public void SetPivotOffsetKeyFrame(ushort _uiFrameIndex, Vector3 _vDelta)
        {
            // Works like SetPositionKeyFrame, but on the pivot offset track.
            ModelNodePivotOffsetKeyFrame keyFrame;
            if (!PivotOffsetKeyFrames.TryGetValue(_uiFrameIndex, out keyFrame))
            {
                keyFrame = new ModelNodePivotOffsetKeyFrame(Vector3.Zero);
                PivotOffsetKeyFrames[_uiFrameIndex] = keyFrame;
            }
            keyFrame.Delta = _vDelta;
        }

        /// <summary>
        /// Sets the scale key frame at the specified index.
        /// </summary>
        /// <param name="_uiFrameIndex">
        /// The frame index.
        /// </param>
        /// <param name="_vDelta">
        /// The delta.
        /// </param>
        public void SetScaleKeyFrame(ushort _uiFrameIndex, Vector3 _vDelta)
        {
            // Works like SetPositionKeyFrame, but on the scale track; a new entry starts with
            // Vector3.Zero until Delta is assigned.
            ModelNodeScaleKeyFrame keyFrame;
            if (!ScaleKeyFrames.TryGetValue(_uiFrameIndex, out keyFrame))
            {
                keyFrame = new ModelNodeScaleKeyFrame(Vector3.Zero);
                ScaleKeyFrames[_uiFrameIndex] = keyFrame;
            }
            keyFrame.Delta = _vDelta;
        }
    }

    #region Key frames

    /// <summary>
    /// Block size key frame whose delta is an integer vector, written after the base interpolation
    /// byte.
    /// </summary>
    public class ModelNodeBlockSizeKeyFrame : ModelNodeKeyFrame
    {
        public ModelNodeBlockSizeKeyFrame()
        {
        }

        public ModelNodeBlockSizeKeyFrame(IntVector3 _vDelta)
        {
            this.Delta = _vDelta;
        }

        public IntVector3 Delta;

        #region Serialization

        /// <summary>
        /// Serializes this.
        /// </summary>
        /// <param name="_writer">
        /// the writer to use
        /// </param>
        public override void Serialize(BinaryWriter _writer)
        {
            // The base call comes first, so the interpolation byte comes before the delta in the
            // stream, matching Deserialize.
            base.Serialize(_writer);
            _writer.Write(Delta);
        }

        /// <summary>
        /// Loads from the specified reader.
        /// </summary>
        /// <param name="_reader">
        /// the reader to use
        /// </param>
        /// <param name="_uiFormatVersion">
        /// the format version
        /// </param>
        public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            base.Deserialize(_reader, _uiFormatVersion);
            Delta = _reader.ReadIntVector3();
        }

        #endregion
    }

    /// <summary>
    /// Shared base for the five key frame kinds. Each override calls these methods first, so every
    /// key frame's data begins with the interpolation mode as one byte.
    /// </summary>
    public abstract class ModelNodeKeyFrame
    {
        protected ModelNodeKeyFrame()
        {
        }

        public InterpolationMode InterpolationMode;

        #region Serialization

        /// <summary>
        /// Serializes this.
        /// </summary>
        /// <param name="_writer">
        /// the writer to use
        /// </param>
        public virtual void Serialize(BinaryWriter _writer)
        {
            // The enum is narrowed to a byte, so only values from 0 to 255 are kept when written.
            _writer.Write((byte)InterpolationMode);
        }

        /// <summary>
        /// Loads from the specified reader.
        /// </summary>
        /// <param name="_reader">
        /// the reader to use
        /// </param>
        /// <param name="_uiFormatVersion">
        /// the format version
        /// </param>
        public virtual void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            InterpolationMode = (InterpolationMode)_reader.ReadByte();
        }

        #endregion
    }

    /// <summary>
    /// Orientation key frame that holds its delta as a quaternion.
    /// </summary>
    public class ModelNodeOrientationKeyFrame : ModelNodeKeyFrame
    {
        public ModelNodeOrientationKeyFrame()
        {
            // (0, 0, 0, 1) is the identity quaternion, meaning no rotation, so a new key frame
            // starts with no change in orientation.
            this.Delta = new Quaternion(0, 0, 0, 1);
        }

        public ModelNodeOrientationKeyFrame(Quaternion _qDelta)
        {
            this.Delta = _qDelta;
        }

        public Quaternion Delta;

        #region Serialization

        /// <summary>
        /// Serializes this.
        /// </summary>
        /// <param name="_writer">
        /// the writer to use
        /// </param>
        public override void Serialize(BinaryWriter _writer)
        {
            base.Serialize(_writer);
            _writer.Write(Delta);
        }

        /// <summary>
        /// Loads from the specified reader.
        /// </summary>
        /// <param name="_reader">
        /// the reader to use
        /// </param>
        /// <param name="_uiFormatVersion">
        /// the format version
        /// </param>
        public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            base.Deserialize(_reader, _uiFormatVersion);
            // Format version 2 and later store a quaternion. Older data stores three Euler angles,
            // which are turned into a quaternion on load. Serialize always writes the quaternion
            // form.
            if (_uiFormatVersion >= 2)
            {
                Delta = _reader.ReadQuaternion();
            }
            else
            {
                // eul2quat
                Vector3 vRotation = _reader.ReadVector3();
                // Builds the matrix by multiplying the X, Y and Z rotations in that order; matrix
                // products do not commute, so changing the order would give a different
                // orientation.
                Matrix rotMat = MonoHelpers.MatrixMultiply(MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateRotationX(vRotation.X), MonoHelpers.MatrixCreateRotationY(vRotation.Y)), MonoHelpers.MatrixCreateRotationZ(vRotation.Z));
                Delta = MonoHelpers.QuaternionCreateFromRotationMatrix(rotMat);
                // Normalizes the quaternion taken from the matrix, so the stored delta has unit
                // length.
                MonoHelpers.NormalizeQuaternion(ref Delta);
            }
        }

        #endregion
    }

    /// <summary>
    /// Pivot offset key frame whose delta is a float vector, written after the base interpolation
    /// byte.
    /// </summary>
    public class ModelNodePivotOffsetKeyFrame : ModelNodeKeyFrame
    {
        public ModelNodePivotOffsetKeyFrame()
        {
        }

        public ModelNodePivotOffsetKeyFrame(Vector3 _vDelta)
        {
            this.Delta = _vDelta;
        }

        public Vector3 Delta;

        #region Serialization

        /// <summary>
        /// Serializes this.
        /// </summary>
        /// <param name="_writer">
        /// the writer to use
        /// </param>
        public override void Serialize(BinaryWriter _writer)
        {
            base.Serialize(_writer);
            _writer.Write(Delta);
        }

        /// <summary>
        /// Loads from the specified reader.
        /// </summary>
        /// <param name="_reader">
        /// the reader to use
        /// </param>
        /// <param name="_uiFormatVersion">
        /// the format version
        /// </param>
        public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            base.Deserialize(_reader, _uiFormatVersion);
            Delta = _reader.ReadVector3();
        }

        #endregion
    }

    /// <summary>
    /// Position key frame whose delta is a float vector; its layout is the base byte, then the
    /// vector.
    /// </summary>
    public class ModelNodePositionKeyFrame : ModelNodeKeyFrame
    {
        public ModelNodePositionKeyFrame()
        {
        }

        public ModelNodePositionKeyFrame(Vector3 _vDelta)
        {
            this.Delta = _vDelta;
        }

        public Vector3 Delta;

        #region Serialization

        /// <summary>
        /// Serializes this.
        /// </summary>
        /// <param name="_writer">
        /// the writer to use
        /// </param>
        public override void Serialize(BinaryWriter _writer)
        {
            base.Serialize(_writer);
            _writer.Write(Delta);
        }

        /// <summary>
        /// Loads from the specified reader.
        /// </summary>
        /// <param name="_reader">
        /// the reader to use
        /// </param>
        /// <param name="_uiFormatVersion">
        /// the format version
        /// </param>
        public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            base.Deserialize(_reader, _uiFormatVersion);
            Delta = _reader.ReadVector3();
        }

        #endregion
    }

    /// <summary>
    /// Scale key frame with the same layout as the position key frame: the base byte, then a
    /// Vector3 delta.
    /// </summary>
    public class ModelNodeScaleKeyFrame : ModelNodeKeyFrame
    {
        public ModelNodeScaleKeyFrame()
        {
        }

        public ModelNodeScaleKeyFrame(Vector3 _vDelta)
        {
            this.Delta = _vDelta;
        }

        public Vector3 Delta;

        #region Serialization

        /// <summary>
        /// Serializes this.
        /// </summary>
        /// <param name="_writer">
        /// the writer to use
        /// </param>
        public override void Serialize(BinaryWriter _writer)
        {
            base.Serialize(_writer);
            _writer.Write(Delta);
        }

        /// <summary>
        /// Loads from the specified reader.
        /// </summary>
        /// <param name="_reader">
        /// the reader to use
        /// </param>
        /// <param name="_uiFormatVersion">
        /// the format version
        /// </param>
        public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            base.Deserialize(_reader, _uiFormatVersion);
            Delta = _reader.ReadVector3();
        }

        #endregion
    }

    #endregion

    #endregion

    #region Node

    /// <summary>
    /// Self-referencing generic, so Children and the owning tree are typed as the concrete node
    /// class. NodeIdNone has the same value, ushort.MaxValue, that the tree compares against to
    /// mark a root.
    /// </summary>
    public abstract class Node<T> where T : Node<T>
    {
        public const ushort NodeIdNone = ushort.MaxValue;

        public Node(NodeTree<T> _nodeTree, ushort _uiNodeId, ushort _uiParentNodeId, string _strName)
        {
            NodeTree = _nodeTree;
            NodeId = _uiNodeId;
            ParentNodeId = _uiParentNodeId;
            Children = new List<T>();
            Name = _strName;
        }

        /// <summary>
        /// Leaves NodeId at 0 and ParentNodeId at ushort.MaxValue, so the caller must fill in the
        /// ids before the node is added to a tree.
        /// </summary>
        public Node(NodeTree<T> _nodeTree)
        {
            NodeTree = _nodeTree;
            Children = new List<T>();
        }

        public ushort NodeId;
        public ushort ParentNodeId = ushort.MaxValue;
        public List<T> Children;
        public string Name;

        public NodeTree<T> NodeTree { get; internal set; }

        /// <summary>
        /// NodeTree calls this with a fresh id to duplicate a node and with the same id to copy a
        /// tree. It then appends cloned children itself, so a clone's Children list should start
        /// empty.
        /// </summary>
        public abstract T Clone(NodeTree<T> _nodeTree, ushort _uiNewNodeId);
    }

    /// <summary>
    /// Keeps three views of one hierarchy in step: RootNodes, each node's Children and NodesById. A
    /// node's ParentNodeId decides which list it sits in, and ushort.MaxValue means root.
    /// </summary>
    public class NodeTree<T> where T : Node<T>
    {
        public NodeTree(ushort _uiNextNodeId)
        {
            RootNodes = new List<T>();
            NodesById = new Dictionary<ushort, T>();
            NextNodeId = _uiNextNodeId;
        }

        public List<T> RootNodes { get; private set; }

        public Dictionary<ushort, T> NodesById { get; private set; }

        public ushort NextNodeId { get; private set; }

        /// <summary>
        /// Post-increment returns the current value and then advances it; with NextNodeId 4 it
        /// returns 4 and leaves 5.
        /// </summary>
        public ushort GenerateNextNodeId()
        {
            return NextNodeId++;
        }

        /// <summary>
        /// Used after loading, so new ids continue from the saved counter.
        /// </summary>
        public void SetNextNodeId(ushort _uiNextNodeId)
        {
            NextNodeId = _uiNextNodeId;
        }

        /// <summary>
        /// Visits depth-first in pre-order: each node before its children, and siblings in list
        /// order. The action must not add or remove nodes in a list being walked, or foreach throws
        /// InvalidOperationException.
        /// </summary>
        public void Walk(Action<T> _action)
        {
            Walk(RootNodes, _action);
        }

        public void Walk(List<T> _nodes, Action<T> _action)
        {
            foreach (T node in _nodes)
            {
                _action(node);
                if (node.Children.Count > 0)
                {
                    Walk(node.Children, _action);
                }
            }
        }

        /// <summary>
        /// Detaches every node by clearing its NodeTree, empties all the lists, then empties the
        /// index. NextNodeId is left unchanged.
        /// </summary>
        public void Clear()
        {
            RemoveNodes(RootNodes);
            NodesById.Clear();
        }

        /// <summary>
        /// Recurses into the children before clearing the node's own back-reference, so the whole
        /// subtree is detached before each list is emptied.
        /// </summary>
        private void RemoveNodes(List<T> _nodes)
        {
            foreach (T node in _nodes)
            {
                RemoveNodes(node.Children);
                node.NodeTree = null;
            }
            _nodes.Clear();
        }

        /// <summary>
        /// The parent must already be in NodesById, or the lookup throws KeyNotFoundException. The
        /// node is appended at the end of its parent's children or of RootNodes.
        /// </summary>
        public void AddNode(T _node)
        {
            NodesById[_node.NodeId] = _node;
            if (_node.ParentNodeId != ushort.MaxValue)
            {
                NodesById[_node.ParentNodeId].Children.Add(_node);
            }
            else
            {
                RootNodes.Add(_node);
            }
        }

        /// <summary>
        /// The top clone takes a fresh id and the given name, and AddNode places it by whatever
        /// ParentNodeId Clone gave it. Descendants keep their original names. Ids are handed out in
        /// pre-order: with NextNodeId 7, A with children B and C becomes 7, 8 and 9.
        /// </summary>
        public T DuplicateNode(T _nodeToDuplicate, string _strNodeName, bool _bRecursive)
        {
            T clone = _nodeToDuplicate.Clone(this, GenerateNextNodeId());
            clone.Name = _strNodeName;
            AddNode(clone);
            if (_bRecursive)
            {
                foreach (T child in _nodeToDuplicate.Children)
                {
                    DuplicateNodeRecursively(child, clone);
                }
            }
            return clone;
        }

        private void DuplicateNodeRecursively(T _nodeToDuplicate, T _cloneParent)
        {
            T clone = _nodeToDuplicate.Clone(this, GenerateNextNodeId());
            // Points the copy at the new parent clone, not the original parent, so the duplicated
            // subtree mirrors the source under the new top node.
            clone.ParentNodeId = _cloneParent.NodeId;
            AddNode(clone);
            foreach (T child in _nodeToDuplicate.Children)
            {
                DuplicateNodeRecursively(child, clone);
            }
        }

        /// <summary>
        /// Removes the node from its current list, then inserts it into the new one. The insert
        /// index counts positions after that removal: for siblings [A, B, C], moving A to index 2
        /// under the same parent gives [B, C] and then [B, C, A]. An index past the end throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void SetNodeParent(ushort _uiNodeId, ushort _uiParentNodeId, ushort _uiInsertIndex)
        {
            var nodeToSet = NodesById[_uiNodeId];
            if (nodeToSet.ParentNodeId != ushort.MaxValue)
            {
                NodesById[nodeToSet.ParentNodeId].Children.Remove(nodeToSet);
            }
            else
            {
                RootNodes.Remove(nodeToSet);
            }
            nodeToSet.ParentNodeId = _uiParentNodeId;
            if (nodeToSet.ParentNodeId != ushort.MaxValue)
            {
                NodesById[nodeToSet.ParentNodeId].Children.Insert(_uiInsertIndex, nodeToSet);
            }
            else
            {
                RootNodes.Insert(_uiInsertIndex, nodeToSet);
            }
        }

        public void SetNodeName(ushort _uiNodeId, string _strNewName)
        {
            var node = NodesById[_uiNodeId];
            node.Name = _strNewName;
        }

        /// <summary>
        /// Unlinks the node from its parent's children or from RootNodes, drops it from the index
        /// and clears its NodeTree back-reference.
        /// </summary>
        public void DeleteNode(ushort _uiNodeId)
        {
            var node = NodesById[_uiNodeId];
            if (node.ParentNodeId != ushort.MaxValue)
            {
                NodesById[node.ParentNodeId].Children.Remove(node);
            }
            else
            {
                RootNodes.Remove(node);
            }
            NodesById.Remove(node.NodeId);
            node.NodeTree = null;
        }

        /// <summary>
        /// Keeps every node id and the NextNodeId counter, so ids that refer to the source tree
        /// still resolve in the copy.
        /// </summary>
        public NodeTree<T> Clone()
        {
            NodeTree<T> clone = new NodeTree<T>(this.NextNodeId);
            foreach (T node in RootNodes)
            {
                T nodeClone = CloneRecursively(clone, node);
                clone.RootNodes.Add(nodeClone);
            }
            return clone;
        }

        /// <summary>
        /// Fills NodesById and Children directly instead of calling AddNode, so no parent lookup is
        /// needed while the copy is still half built.
        /// </summary>
        private T CloneRecursively(NodeTree<T> _clone, T _node)
        {
            T nodeClone = _node.Clone(_clone, _node.NodeId);
            _clone.NodesById[nodeClone.NodeId] = nodeClone;
            foreach (T node in _node.Children)
            {
                T child = CloneRecursively(_clone, node);
                nodeClone.Children.Add(child);
            }
            return nodeClone;
        }
    }

    #endregion

    #region Scene

    /// <summary>
    /// Asset whose content is a NodeTree of SceneNode objects.
    /// </summary>
    public class Scene : Asset
    {
        /// <summary>
        /// Written into every saved scene; Deserialize rejects any larger number and passes the
        /// read version on to each node.
        /// </summary>
        public const ushort CurrentFormatVersion = 11;

        #region Construction and Destruction

        public Scene(ushort _uiId)
            : base(_uiId)
        {
            // A new scene hands out node ids starting at 0.
            NodeTree = new NodeTree<SceneNode>(0);
        }

        #endregion

        public NodeTree<SceneNode> NodeTree { get; private set; }

        #region Serialization

        /// <summary>
        /// Layout: entry type byte, format version, next node id, node count, then the nodes in
        /// pre-order. The count comes from NodesById, and reading only lines up if it equals the
        /// number of nodes reachable from RootNodes.
        /// </summary>
        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)ProjectEntryType.Scene);
            _writer.Write(CurrentFormatVersion);
            _writer.Write(NodeTree.NextNodeId);
            _writer.Write((ushort)NodeTree.NodesById.Count);
            foreach (SceneNode rootNode in NodeTree.RootNodes)
            {
                SerializeNodeRecursively(rootNode, _writer);
            }
        }

        /// <summary>
        /// Writes the node before its children, so every parent comes before its descendants in the
        /// stream.
        /// </summary>
        private void SerializeNodeRecursively(SceneNode _node, BinaryWriter _writer)
        {
            _node.Serialize(_writer);
            foreach (SceneNode child in _node.Children)
            {
                SerializeNodeRecursively(child, _writer);
            }

        }

        /// <summary>
        /// Throws InvalidDataException when the first byte is not the Scene entry type, and
        /// NotSupportedException for a newer format version.
        /// </summary>
        public static Scene Deserialize(ushort _uiId, BinaryReader _reader)
        {
            ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
            if (entryType != ProjectEntryType.Scene)
            {
                throw new InvalidDataException();
            }
            Scene scene = new Scene(_uiId);
            // A stream that ends right after the type byte gives an empty scene with next id 0.
            // This check needs a stream that reports Position and Length.
            if (_reader.BaseStream.Position == _reader.BaseStream.Length)
            {
                return scene;
            }

            var uiFormatVersion = _reader.ReadUInt16();
            if (uiFormatVersion > CurrentFormatVersion)
            {
                throw new NotSupportedException();
            }
            scene.NodeTree.SetNextNodeId(_reader.ReadUInt16());
            ushort uiNodeCount = _reader.ReadUInt16();
            // Inserts nodes directly into the index and lists. Each parent must come earlier in
            // the stream, and children are appended in stream order, which rebuilds the saved
            // sibling order.
            for (ushort i = 0; i < uiNodeCount; i++)
            {
                var node = SceneNode.Deserialize(scene.NodeTree, _reader, uiFormatVersion);
                scene.NodeTree.NodesById[node.NodeId] = node;
                if (node.ParentNodeId != ushort.MaxValue)
                {
                    scene.NodeTree.NodesById[node.ParentNodeId].Children.Add(node);
                }
                else
                {
                    scene.NodeTree.RootNodes.Add(node);
                }
            }
            return scene;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            // Maps the asset ids held by every component of every node through the entry mapping,
            // used when entries get new ids.
            NodeTree.Walk(node =>
            {
                // Walk reaches root nodes and descendants alike, so the components of every node
                // in the tree get remapped.
                foreach (var component in node.AllComponents)
                    component.UpdateAssetReferences(_aEntryMapping);
            });
        }

        #endregion
    }

    #endregion
}
