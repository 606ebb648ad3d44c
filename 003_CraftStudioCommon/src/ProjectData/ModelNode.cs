/*
 * A box-shaped node in a model's node tree, with position, pivot offset, scale, orientation
 * quaternion, integer block size, and a UV offset and transform for each face. Serialize writes
 * the current layout field by field. Deserialize can rebuild a node from older layouts: it reads a
 * shape byte before version 4, converts Euler angles to a quaternion before version 5, and derives
 * UV offsets from one base offset before version 2. The transform helpers climb the parent chain
 * through the shared NodeTree lookup, so a node's global values depend on all its ancestors, and
 * the global setters undo the parent part. Mirror flips the node, and optionally its subtree,
 * across chosen axes.
 */
using System;
using System.IO;
using CraftStudioCommon.Serialization;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    public class ModelNode : Node<ModelNode>
    {
        #region Properties

        public Vector3 Position;

        public Vector3 PivotOffset;

        /// <summary>
        /// Defaults to 16 on each axis; the public constructor derives its UV base offset (16, 16)
        /// from this.
        /// </summary>
        public IntVector3 Size = new IntVector3(16);

        public Vector3 Scale;

        public Quaternion Orientation;

        public BlockUVUnwrapMode UVUnwrapMode;

        /// <summary>
        /// Holds one entry per cube quad, sized by BlockLayout.QuadsPerShape for the cube shape.
        /// CopyFromNode and DeserializeBlockProperties rely on this length.
        /// </summary>
        public Point[] UVQuadOffsets;

        public BlockUVQuadTransform[] UVQuadTransforms;

        #endregion

        public ModelNode(NodeTree<ModelNode> _nodeTree, ushort _uiNodeId, ushort _uiParentNodeId, string _strName)
            : base(_nodeTree, _uiNodeId, _uiParentNodeId, _strName)
        {
            // Sets identity scale and rotation. Otherwise the fields would start as all zeros,
            // which means zero scale and a zero quaternion.
            Scale.X = Scale.Y = Scale.Z = 1.0f;
            Orientation.X = Orientation.Y = Orientation.Z = 0.0f; Orientation.W = 1.0f;

            UVUnwrapMode = BlockUVUnwrapMode.Full;
            UVQuadOffsets = new Point[BlockLayout.QuadsPerShape[BlockShape.Cube]];
            UVQuadTransforms = new BlockUVQuadTransform[BlockLayout.QuadsPerShape[BlockShape.Cube]];
            // Offsets are computed from the default Size at this point. Transforms keep the enum's
            // default value because reset is false.
            SetupUVQuads(BlockUVUnwrapMode.Full, new Point(Size.Z, Size.Z), false);
        }

        /// <summary>
        /// Creates a ModelNode by deserializing it from a file.
        /// Used by Deserialize.
        /// </summary>
        /// <param name="_nodeTree">The node tree that will hold the new node.</param>
        protected ModelNode(NodeTree<ModelNode> _nodeTree)
            : base(_nodeTree)
        {
            // Scale and Orientation are left at zero here because Deserialize always reads them
            // from the stream.
            UVUnwrapMode = BlockUVUnwrapMode.Full;
            UVQuadOffsets = new Point[BlockLayout.QuadsPerShape[BlockShape.Cube]];
            UVQuadTransforms = new BlockUVQuadTransform[BlockLayout.QuadsPerShape[BlockShape.Cube]];
        }

        #region Serialization

        /// <summary>
        /// Serializes the node into a binary writer.
        /// </summary>
        /// <param name="_writer">Binary writer.</param>
        public virtual void Serialize(BinaryWriter _writer)
        {
            // The field order must match DeserializeCommonProperties followed by
            // DeserializeBlockProperties at the current version: no shape byte, orientation as a
            // quaternion, size as three ushorts, then the unwrap mode, all offsets and all
            // transforms.
            _writer.Write(NodeId);
            _writer.Write(ParentNodeId);
            _writer.Write(Name);
            _writer.Write(Position);
            _writer.Write(PivotOffset);
            _writer.Write(Scale);
            _writer.Write(Orientation);
            // Size components are written as ushorts, matching how DeserializeBlockProperties
            // reads them.
            _writer.Write((ushort)Size.X);
            _writer.Write((ushort)Size.Y);
            _writer.Write((ushort)Size.Z);
            _writer.Write((byte)UVUnwrapMode);
            foreach (Point uvQuadOffset in UVQuadOffsets)
            {
                _writer.Write(uvQuadOffset);
            }
            foreach (BlockUVQuadTransform uvQuadTransform in UVQuadTransforms)
            {
                _writer.Write((byte)uvQuadTransform);
            }
        }

        /// <summary>
        /// Deserializes a node from a binary reader.
        /// </summary>
        /// <param name="_nodeTree">The node tree that will hold the new node.</param>
        /// <param name="_reader">Binary reader.</param>
        /// <param name="_uiFormatVersion">Format version.</param>
        /// <returns>The node.</returns>
        public static ModelNode Deserialize(NodeTree<ModelNode> _nodeTree, BinaryReader _reader, ushort _uiFormatVersion = Model.CurrentFormatVersion)
        {
            ModelNode node = new ModelNode(_nodeTree);

            // From version 4 on there is no shape byte, and every node is read with block
            // properties.
            if (_uiFormatVersion >= 4)
            {
                // common node properties
                node.DeserializeCommonProperties(_reader, _uiFormatVersion);
                node.DeserializeBlockProperties(_reader, _uiFormatVersion);
                return node;
            }

            // Older files store a shape byte before the common fields. Shape 1 reads the common
            // properties plus one discarded ushort, which leaves the default size and UV data; any
            // other shape except 0 throws NotImplementedException.
            byte uiNodeShape = _reader.ReadByte();
            node.DeserializeCommonProperties(_reader, _uiFormatVersion);

            switch (uiNodeShape)
            {
                case 0: // box
                    node.DeserializeBlockProperties(_reader, _uiFormatVersion);
                    break;
                case 1: // quad
                    _reader.ReadUInt16();
                    break;
                default:
                    throw new NotImplementedException();
            }

            return node;
        }

        /// <summary>
        /// Deserializes common properties for all new shapes.
        /// </summary>
        private void DeserializeCommonProperties(BinaryReader _reader, ushort _uiFormatVersion)
        {
            NodeId = _reader.ReadUInt16();
            ParentNodeId = _reader.ReadUInt16();
            Name = _reader.ReadString();

            Position = _reader.ReadVector3();
            PivotOffset = _reader.ReadVector3();
            Scale = _reader.ReadVector3();

            // read rotation as Euler angles and transform it into a quaternion (convert old format to new format)
            // version 5 stores quaternions directly
            if (_uiFormatVersion >= 5)
            {
                Orientation = _reader.ReadQuaternion();
            }
            else
            {
                Vector3 vRotation = _reader.ReadVector3();
                // The old rotation is Euler angles in radians applied about X, then Y, then Z,
                // since XNA matrices transform row vectors left to right. The quaternion is then
                // normalized to remove rounding drift.
                Matrix rotationMatrix = Matrix.CreateRotationX(vRotation.X) * Matrix.CreateRotationY(vRotation.Y) * Matrix.CreateRotationZ(vRotation.Z);
                Orientation = Quaternion.CreateFromRotationMatrix(rotationMatrix);
                Orientation.Normalize();
            }
        }

        /// <summary>
        /// Deserializes properties for box shapes.
        /// </summary>
        private void DeserializeBlockProperties(BinaryReader _reader, ushort _uiFormatVersion)
        {
            // block-specific properties
            Size = new IntVector3(_reader.ReadUInt16(), _reader.ReadUInt16(), _reader.ReadUInt16());
            // Version 0 stored a float UV offset, truncated here to int; version 1 stored ushorts.
            // Both add Size.Z and compute full-unwrap offsets: for example, offset (0, 0) with
            // Size.Z 16 gives base (16, 16). Transforms keep their defaults.
            if (_uiFormatVersion == 0) // [Obsolete]
            {
                Vector2 uvOffset = _reader.ReadVector2();
                Point uvBaseOffset = new Point((int)uvOffset.X + Size.Z, (int)uvOffset.Y + Size.Z);
                UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(BlockUVUnwrapMode.Full, uvBaseOffset, Size);
            }
            else if (_uiFormatVersion == 1)
            {
                Point uvBaseOffset = new Point(_reader.ReadUInt16() + Size.Z, _reader.ReadUInt16() + Size.Z);
                UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(BlockUVUnwrapMode.Full, uvBaseOffset, Size);
            }
            else
            {
                // From version 2 on, the unwrap mode, every quad offset and every quad transform
                // are stored explicitly.
                UVUnwrapMode = (BlockUVUnwrapMode)_reader.ReadByte();
                int iQuadCount = BlockLayout.QuadsPerShape[BlockShape.Cube];
                for (int i = 0; i < iQuadCount; i++)
                {
                    UVQuadOffsets[i] = _reader.ReadPoint();
                }
                for (int i = 0; i < iQuadCount; i++)
                {
                    UVQuadTransforms[i] = (BlockUVQuadTransform)_reader.ReadByte();
                }
            }
        }

        #endregion

        /// <summary>
        /// Clones the node except parent and children.
        /// </summary>
        /// <returns>The clone node.</returns>
        public override ModelNode Clone(NodeTree<ModelNode> _nodeTree, ushort _uiNewNodeId)
        {
            // The clone gets the given tree and ID but keeps this node's ParentNodeId and Name;
            // Children are not copied.
            ModelNode newNode = new ModelNode(_nodeTree, _uiNewNodeId, ParentNodeId, Name);
            newNode.CopyFromNode(this);
            return newNode;
        }

        /// <summary>
        /// Initializes UV unwrap mode, offsets and computes quad transforms.
        /// </summary>
        /// <param name="_unwrapMode">UV unwrap mode to setup.</param>
        /// <param name="_uvBaseOffset">UV base offset when unwrap mode isn't custom.</param>
        /// <param name="_bResetTransforms">If true, transforms are reset to identity except with custom mode.</param>
        public void SetupUVQuads(BlockUVUnwrapMode _unwrapMode, Point _uvBaseOffset, bool _bResetTransforms)
        {
            UVUnwrapMode = _unwrapMode;
            // Custom mode keeps its current transforms even when a reset is requested.
            if (_bResetTransforms && _unwrapMode != BlockUVUnwrapMode.Custom)
            {
                for (int i = 0; i < UVQuadTransforms.Length; i++)
                {
                    UVQuadTransforms[i] = BlockUVQuadTransform.None;
                }
            }
            // If ComputeUVQuadOffsets returns null, the mode still changes but the existing
            // offsets are kept.
            UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(UVUnwrapMode, _uvBaseOffset, Size) ?? UVQuadOffsets;
        }

        /// <summary>
        /// Copies all properties from a node.
        /// </summary>
        /// <param name="_node">Node to copy properties from.</param>
        public void CopyFromNode(ModelNode _node)
        {
            Position = _node.Position;
            PivotOffset = _node.PivotOffset;
            Scale = _node.Scale;
            Orientation = _node.Orientation;
            Size = _node.Size;
            UVUnwrapMode = _node.UVUnwrapMode;
            // Copies element by element into this node's own arrays, so the two nodes do not share
            // UV arrays; both must be sized for a cube.
            for (int i = 0; i < BlockLayout.QuadsPerShape[BlockShape.Cube]; i++)
            {
                UVQuadOffsets[i] = _node.UVQuadOffsets[i];
                UVQuadTransforms[i] = _node.UVQuadTransforms[i];
            }
        }

        /// <summary>
        /// Computes local matrix.
        /// Preserve order: translate pivot, rotate, translate node (World(Position) * Rotate * Translate(-PivotOffset)).
        /// </summary>
        /// <returns>The local matrix.</returns>
        public Matrix ComputeLocalMatrix()
        {
            // XNA applies these left to right to row vectors: a point is moved by PivotOffset,
            // then rotated, then moved by Position. Scale is not part of this matrix.
            return Matrix.CreateTranslation(PivotOffset) * Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position);
        }

        public Matrix ComputeGlobalBlockCenterMatrix()
        {
            Matrix localTransformMatrix = ComputeLocalMatrix();
            if (ParentNodeId != ushort.MaxValue)
            {
                // Recurses up to the root. This node's local matrix applies first, then each
                // ancestor's full local matrix, pivot offset included.
                localTransformMatrix = localTransformMatrix * NodeTree.NodesById[ParentNodeId].ComputeGlobalBlockCenterMatrix();
            }
            return localTransformMatrix;
        }

        public Matrix ComputeGlobalAnchorMatrix()
        {
            // Same as the block-center matrix but without this node's own PivotOffset, so its
            // translation is the model-space point the node rotates around.
            Matrix localTransformMatrix = Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position);
            if (ParentNodeId != ushort.MaxValue)
            {
                localTransformMatrix = localTransformMatrix * NodeTree.NodesById[ParentNodeId].ComputeGlobalBlockCenterMatrix();
            }
            return localTransformMatrix;
        }

        public void SetupFromGlobalAnchorMatrix(Matrix _matrix)
        {
            Vector3 scale;
            Quaternion rotation;
            Vector3 translation;
            // Only translation and rotation are used; the decomposed scale is discarded, and Scale
            // stays unchanged.
            _matrix.Decompose(out scale, out rotation, out translation);
            SetGlobalAnchorPosition(translation);
            SetGlobalOrientation(rotation);
        }

        public Vector3 GetGlobalAnchorPosition()
        {
            return ComputeGlobalAnchorMatrix().Translation;
        }

        public Vector3 GetGlobalBlockCenterPosition()
        {
            return ComputeGlobalBlockCenterMatrix().Translation;
        }

        public void SetGlobalAnchorPosition(Vector3 _vGlobalPosition)
        {
            // Inverts the same parent transform that ComputeGlobalAnchorMatrix applies, so
            // GetGlobalAnchorPosition afterwards returns the given position. A root node uses
            // identity, so Position becomes the global position itself.
            Matrix parentTransformMatrixInverse = (ParentNodeId != ushort.MaxValue) ? Matrix.Invert(NodeTree.NodesById[ParentNodeId].ComputeGlobalBlockCenterMatrix()) : Matrix.Identity;
            Position = (Matrix.CreateTranslation(_vGlobalPosition) * parentTransformMatrixInverse).Translation;
        }

        public Quaternion GetGlobalOrientation()
        {
            Quaternion qParentGlobalOrientation = GetParentGlobalOrientation();
            Quaternion qLocalOrientation = Orientation;
            // Only quaternions are combined here, with no translations or scales. The product is
            // the chain of ancestor orientations, then the local one.
            Quaternion qGlobalOrientation = qParentGlobalOrientation * qLocalOrientation;
            return qGlobalOrientation;
        }

        private Quaternion GetParentGlobalOrientation()
        {
            // preserve order: parentRotation * parentTranslation * rotation ...
            Quaternion qParentsGlobalOrientation = Quaternion.Identity;
            ModelNode currentNode = this;
            while (currentNode.ParentNodeId != ushort.MaxValue)
            {
                currentNode = currentNode.NodeTree.NodesById[currentNode.ParentNodeId];
                // Each ancestor is multiplied on the left, so the result reads root * ... *
                // parent.
                qParentsGlobalOrientation = currentNode.Orientation * qParentsGlobalOrientation;
            }

            return qParentsGlobalOrientation;
        }

        public void SetGlobalOrientation(Quaternion _qGlobalOrientation)
        {
            // This is the inverse of GetGlobalOrientation: afterwards, the parent orientation
            // times Orientation equals the given global orientation.
            Orientation = Quaternion.Inverse(GetParentGlobalOrientation()) * _qGlobalOrientation;
        }


        /// <summary>
        /// Works in global terms for this node. The private overload then mirrors the children in
        /// their local terms, relative to this node's already mirrored frame.
        /// </summary>
        public void Mirror(bool _bMirrorX, bool _bMirrorY, bool _bMirrorZ, bool _bRecursive)
        {
            Vector3 globalPosition = GetGlobalAnchorPosition();
            Quaternion globalOrientation = GetGlobalOrientation();

            // do direct mirroring
            if (_bMirrorX)
            {
                // Reflecting across the plane x = 0 keeps a quaternion's X and W and negates Y and
                // Z; the Y and Z cases below follow the same pattern.
                globalPosition.X = -globalPosition.X;
                globalOrientation.Y = -globalOrientation.Y;
                globalOrientation.Z = -globalOrientation.Z;

                // mirror pivot
                PivotOffset.X = -PivotOffset.X;
                // Negating the scale component also mirrors the box geometry along that axis.
                Scale.X = -Scale.X;
            }
            if (_bMirrorY)
            {
                globalPosition.Y = -globalPosition.Y;
                globalOrientation.X = -globalOrientation.X;
                globalOrientation.Z = -globalOrientation.Z;

                // mirror pivot
                PivotOffset.Y = -PivotOffset.Y;
                Scale.Y = -Scale.Y;
            }
            if (_bMirrorZ)
            {
                globalPosition.Z = -globalPosition.Z;
                globalOrientation.Y = -globalOrientation.Y;
                globalOrientation.X = -globalOrientation.X;

                // mirror pivot
                PivotOffset.Z = -PivotOffset.Z;
                Scale.Z = -Scale.Z;
            }

            // Position and orientation are written back through the global setters, which divide
            // out the parent transform.
            SetGlobalAnchorPosition(globalPosition);
            SetGlobalOrientation(globalOrientation);

            // With _bRecursive false, only this node changes.
            if (_bRecursive)
            {
                foreach (ModelNode childNode in Children)
                {
                    childNode.Mirror(_bMirrorX, _bMirrorY, _bMirrorZ);
                }
            }
        }

        /// <summary>
        /// Mirrors in local coordinates with the same sign pattern, and always recurses through the
        /// whole subtree.
        /// </summary>
        private void Mirror(bool _bMirrorX, bool _bMirrorY, bool _bMirrorZ)
        {
            // mirror position
            if (_bMirrorX)
            {
                Position.X = -Position.X;
                Orientation.Y = -Orientation.Y;
                Orientation.Z = -Orientation.Z;

                // mirror pivot
                PivotOffset.X = -PivotOffset.X;
                Scale.X = -Scale.X;
            }
            if (_bMirrorY)
            {
                Position.Y = -Position.Y;
                Orientation.X = -Orientation.X;
                Orientation.Z = -Orientation.Z;

                // mirror pivot
                PivotOffset.Y = -PivotOffset.Y;
                Scale.Y = -Scale.Y;
            }
            if (_bMirrorZ)
            {
                Position.Z = -Position.Z;
                Orientation.Y = -Orientation.Y;
                Orientation.X = -Orientation.X;

                // mirror pivot
                PivotOffset.Z = -PivotOffset.Z;
                Scale.Z = -Scale.Z;
            }

            foreach (ModelNode childNode in Children)
            {
                childNode.Mirror(_bMirrorX, _bMirrorY, _bMirrorZ);
            }
        }       
    }

}
