/*
 * Keeps one node of a scene tree: an ordered list of components plus an id index over the same
 * objects, with a Transform component that supplies local scale, orientation and position.
 * Component ids come from a per-node counter that DeleteComponent never rolls back, so
 * AddComponent does not hand out a removed id again. Serialize writes the counter, and Deserialize
 * either reads it or rebuilds it, depending on the format version. The matrix and orientation
 * methods reach ancestors through NodeTree.NodesById by ParentNodeId, so every ancestor must
 * already be in that tree when they are called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.ProjectData.Components;
using Microsoft.Xna.Framework;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData
{
    public class SceneNode : Node<SceneNode>
    {
        /// <summary>
        /// Also held in m_components and m_componentsById; the matrix and global position and
        /// orientation methods read and write it directly, and DeleteComponent refuses to remove
        /// it.
        /// </summary>
        public Transform Transform;
        /// <summary>
        /// Keeps insertion order, which Serialize writes and Deserialize rebuilds, while
        /// m_componentsById indexes the same objects by id, so every add or remove has to touch
        /// both collections.
        /// </summary>
        private List<Component> m_components;
        private Dictionary<UInt16, Component> m_componentsById;
        /// <summary>
        /// Next id to hand out; it starts at 0, so the default Transform of a new node gets id 0
        /// and the counter becomes 1.
        /// </summary>
        private UInt16 m_uiCurrentComponentId;

        /// <summary>
        /// With _bNew true the node starts with a fresh Transform under the first id; with false it
        /// has no components, as Clone and Deserialize need because they fill the collections
        /// themselves.
        /// </summary>
        public SceneNode(NodeTree<SceneNode> _nodeTree, ushort _uiNodeId, ushort _uiParentNodeId, string _strName, bool _bNew)
            : base(_nodeTree, _uiNodeId, _uiParentNodeId, _strName)
        {
            m_components = new List<Component>();
            m_componentsById = new Dictionary<UInt16, Component>();
            if (_bNew)
            {
                Transform = new Transform();
                m_components.Add(Transform);
                Transform.ComponentId = GetNextComponentId();
                m_componentsById[Transform.ComponentId] = Transform;
            }
        }

        public SceneNode(NodeTree<SceneNode> _nodeTree, bool _bNew)
            : base(_nodeTree)
        {
            m_components = new List<Component>();
            m_componentsById = new Dictionary<UInt16, Component>();
            if (_bNew)
            {
                Transform = new Transform();
                m_components.Add(Transform);
                Transform.ComponentId = GetNextComponentId();
                m_componentsById[Transform.ComponentId] = Transform;
            }
        }

        public IEnumerable<Component> AllComponents
        {
            get { return m_components; }
        }

        /// <summary>
        /// Returns the counter and then increments it, so ids run 0, 1, 2 and so on; once the
        /// counter reaches 65535 it throws instead, so that value is never handed out.
        /// </summary>
        private UInt16 GetNextComponentId()
        {
            if (m_uiCurrentComponentId < ushort.MaxValue)
                return m_uiCurrentComponentId++;
            throw new Exception("Too many component Ids have been assigned to this node");
        }

        /// <summary>
        /// Writes NodeId, ParentNodeId, Name, the id counter, a one-byte component count and then
        /// each component, the layout Deserialize reads for format version 4 and later.
        /// </summary>
        public virtual void Serialize(BinaryWriter _writer)
        {
            _writer.Write(NodeId);
            _writer.Write(ParentNodeId);
            _writer.Write(Name);

            _writer.Write(m_uiCurrentComponentId);

            _writer.Write((byte)m_components.Count);
            foreach (var component in m_components)
            {
                component.Serialize(_writer);
            }
        }

        /// <summary>
        /// Starts from a node with no components and reads fields in the order Serialize writes
        /// them; versions below 2 hold only a transform, versions 2 and 3 hold components without
        /// the counter, and version 4 onwards adds the counter.
        /// </summary>
        public static SceneNode Deserialize(NodeTree<SceneNode> _nodeTree, BinaryReader _reader, UInt16 _uiFormatVersion = Scene.CurrentFormatVersion)
        {
            var node = new SceneNode(_nodeTree, false);

            node.NodeId = _reader.ReadUInt16();
            node.ParentNodeId = _reader.ReadUInt16();
            node.Name = _reader.ReadString();

            if (_uiFormatVersion >= 2)
            {
                if (_uiFormatVersion >= 4)
                    node.m_uiCurrentComponentId = _reader.ReadUInt16();
                var uiComponentCount = _reader.ReadByte();
                for (int i = 0; i < uiComponentCount; i++)
                {
                    var component = Component.Deserialize(_reader, _uiFormatVersion);
                    node.m_components.Add(component);
                    // Before version 3 each component's id is replaced by its list index; for
                    // example, three loaded components get ids 0, 1 and 2, and the counter then
                    // ends at 3.
                    if(_uiFormatVersion < 3)
                        component.ComponentId = (ushort)i;
                    node.m_componentsById[component.ComponentId] = component;
                    // Before version 4 no counter is saved, so it is moved past each loaded id.
                    if (_uiFormatVersion < 4)
                        node.m_uiCurrentComponentId = Math.Max(node.m_uiCurrentComponentId, (ushort)(component.ComponentId + 1));
                    // Whichever loaded component is a Transform becomes the node's Transform; if
                    // there are several, the last one wins.
                    if (component is Transform)
                        node.Transform = (Transform)component;
                }
            }
            else // format version <= 1
            {
                // Files before version 2 hold a single transform as a position, a scale and three
                // Euler angles, so a Transform is created and registered directly.
                node.Transform = new Transform();
                node.m_components.Add(node.Transform);
                node.m_componentsById[node.Transform.ComponentId] = node.Transform;

                node.Transform.Position = _reader.ReadVector3();
                node.Transform.Scale = _reader.ReadVector3();

                // The angles become rotations about X, Y and Z, multiplied in that order, are
                // converted into a quaternion and are normalized to unit length.
                var vOrientation = _reader.ReadVector3();
                var mOrientation = MonoHelpers.MatrixMultiply(MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateRotationX(vOrientation.X), MonoHelpers.MatrixCreateRotationY(vOrientation.Y)), MonoHelpers.MatrixCreateRotationZ(vOrientation.Z));
                node.Transform.Orientation = MonoHelpers.QuaternionCreateFromRotationMatrix(mOrientation);
                MonoHelpers.NormalizeQuaternion(ref node.Transform.Orientation);
            }

            return node;
        }

        /// <summary>
        /// The copy takes _uiNewNodeId but keeps this node's ParentNodeId and Name; passing false
        /// skips the default Transform because CopyFromNode supplies every component.
        /// </summary>
        public override SceneNode Clone(NodeTree<SceneNode> _nodeTree, UInt16 _uiNewNodeId)
        {
            var res = new SceneNode(_nodeTree, _uiNewNodeId, ParentNodeId, Name, false);
            res.CopyFromNode(this);
            return res;
        }

        /// <summary>
        /// Replaces all components with clones that keep the source ids and copies the counter, so
        /// a component id taken from the source finds the matching clone here and new ids do not
        /// collide with the copied ones.
        /// </summary>
        public void CopyFromNode(SceneNode _node)
        {
            m_components.Clear();
            m_componentsById.Clear();
            foreach (var sourceComponent in _node.m_components)
            {
                var component = sourceComponent.Clone();
                component.ComponentId = sourceComponent.ComponentId;
                if (component is Transform)
                    Transform = (Transform)component;
                m_components.Add(component);
                m_componentsById[component.ComponentId] = component;
            }
            m_uiCurrentComponentId = _node.m_uiCurrentComponentId;
        }

        public Matrix ComputeLocalMatrix()
        {
            return MonoHelpers.MatrixMultiply(
                MonoHelpers.MatrixMultiply(
                MonoHelpers.MatrixCreateScale(Transform.Scale),
                MonoHelpers.MatrixCreateFromQuaternion(Transform.Orientation)),
                MonoHelpers.MatrixCreateTranslation(Transform.Position));
        }

        /// <summary>
        /// Recurses up to the root: the local matrix is multiplied by the parent's global matrix,
        /// which already includes its own parent's, so a node three levels deep combines three
        /// local matrices.
        /// </summary>
        public Matrix ComputeGlobalMatrix()
        {
            var matrix = ComputeLocalMatrix();
            if (ParentNodeId != Node<SceneNode>.NodeIdNone)
            {
                matrix = MonoHelpers.MatrixMultiply(matrix, NodeTree.NodesById[ParentNodeId].ComputeGlobalMatrix());
            }
            return matrix;
        }

        /// <summary>
        /// Decomposes the target world matrix into local values. Scale is divided componentwise by
        /// the parent's world scale; for example, world (4, 2, 2) under a parent scaled (2, 2, 2)
        /// gives local (2, 1, 1). Position and orientation go through the global setters, which
        /// remove the parent's contribution.
        /// </summary>
        public void SetupFromGlobalMatrix(Matrix _matrix)
        {
            Quaternion qOrientation;
            Vector3 vPosition, vScale;
            MonoHelpers.MatrixDecompose(_matrix, out vScale, out qOrientation, out vPosition);
            Vector3 vParentScale = Vector3.One;
            if (ParentNodeId != Node<SceneNode>.NodeIdNone)
            {
                Vector3 vPosInfo;
                Quaternion qOrientInfo;
                MonoHelpers.MatrixDecompose(NodeTree.NodesById[ParentNodeId].ComputeGlobalMatrix(), out vParentScale, out qOrientInfo, out vPosInfo);
            }
            Transform.Scale = vScale / vParentScale;
            SetGlobalPosition(vPosition);
            SetGlobalOrientation(qOrientation);
        }

        public void SetGlobalPosition(Vector3 _vGlobalPosition)
        {
            // A translation to the target point, multiplied by the inverse of the parent's global
            // matrix, yields the local offset; at the root the identity is used, so the local
            // position equals the global one.
            var parentInverseMatrix = (ParentNodeId != Node<SceneNode>.NodeIdNone ? MonoHelpers.MatrixInvert(NodeTree.NodesById[ParentNodeId].ComputeGlobalMatrix()) : MonoHelpers.MatrixIdentity);
            Transform.Position = MonoHelpers.MatrixGetTranslation(MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateTranslation(_vGlobalPosition), parentInverseMatrix));
        }

        public Quaternion GetGlobalOrientation()
        {
            return MonoHelpers.QuaternionMultiply(GetGlobalOrientationAboutParent(), Transform.Orientation);
        }

        /// <summary>
        /// Walks from the parent to the root and multiplies each ancestor's orientation on the
        /// left; with parent P and grandparent G the result is G × P, and a root node gets the
        /// identity.
        /// </summary>
        private Quaternion GetGlobalOrientationAboutParent()
        {
            var q = MonoHelpers.QuaternionIdentity;
            var node = this;
            while (node.ParentNodeId != Node<SceneNode>.NodeIdNone)
            {
                node = NodeTree.NodesById[node.ParentNodeId];
                q = MonoHelpers.QuaternionMultiply(node.Transform.Orientation, q);
            }
            return q;
        }

        /// <summary>
        /// Inverse of GetGlobalOrientation: removing the ancestors' combined rotation from the
        /// target leaves the local orientation to store.
        /// </summary>
        public void SetGlobalOrientation(Quaternion _qGlobalOrientation)
        {
            Transform.Orientation = MonoHelpers.QuaternionMultiply(MonoHelpers.QuaternionInverse(GetGlobalOrientationAboutParent()), _qGlobalOrientation);
        }

        /// <summary>
        /// An unknown type throws before anything changes; otherwise the component goes to the end
        /// of the list and takes the next id from the counter, so an id freed by DeleteComponent is
        /// not reused.
        /// </summary>
        public Component AddComponent(GameObjectComponentType _type)
        {
            Component component;
            switch (_type)
            {
                case GameObjectComponentType.Camera:
                    component = new Components.Camera();
                    break;
                case GameObjectComponentType.ModelRenderer:
                    component = new Components.ModelRenderer();
                    break;
                case GameObjectComponentType.MapRenderer:
                    component = new Components.MapRenderer();
                    break;
                case GameObjectComponentType.ScriptedBehavior:
                    component = new Components.ScriptedBehavior();
                    break;
                case GameObjectComponentType.Physics:
                    component = new Components.Physics();
                    break;
                case GameObjectComponentType.TextRenderer:
                    component = new Components.TextRenderer();
                    break;
                case GameObjectComponentType.NetworkSync:
                    component = new Components.NetworkSync();
                    break;
                default:
                    throw new NotSupportedException();
            }
            m_components.Add(component);
            component.ComponentId = GetNextComponentId();
            m_componentsById[component.ComponentId] = component;
            return component;
        }

        /// <summary>
        /// Returns false and leaves the node unchanged for an unknown id or for the Transform;
        /// otherwise it drops the component from both collections.
        /// </summary>
        public bool DeleteComponent(UInt16 _uiComponentId)
        {
            Component component;
            if (TryGetComponentById(_uiComponentId, out component))
            {
                if (component is Transform)
                    return false; // The transform cannot be deleted
                m_componentsById.Remove(_uiComponentId);
                m_components.Remove(component);
                return true;
            }
            return false;
        }

        public bool TryGetComponentById(UInt16 _uiComponentId, out Component _component)
        {
            return m_componentsById.TryGetValue(_uiComponentId, out _component);
        }

    }
}
