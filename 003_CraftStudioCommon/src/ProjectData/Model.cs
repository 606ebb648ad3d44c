/*
 * Holds a model asset made of a tree of box nodes, a texture and a list of animation asset IDs,
 * stored in a versioned binary format. Serialize writes nodes depth-first from each root, so every
 * parent comes before its children. Deserialize depends on that order: it links each node to a
 * parent that is already loaded and rejects duplicate IDs or unknown parents. Files up to
 * CurrentFormatVersion are accepted, and animation IDs are present only from version 3 on.
 * UpdateAssetReferences remaps animation IDs after entries are renumbered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData
{
    public class Model : Asset
    {
        public const ushort CurrentFormatVersion = 5;

        #region Properties

        public Texture Texture;
        private NodeTree<ModelNode> m_nodeTree;

        private List<ushort> m_aAnimations;

        #endregion
        #region Constants

        public const ushort MinimumTextureWidth = 16;
        public const ushort MinimumTextureHeight = 16;
        public const ushort MaximumTextureWidth = 2048;
        public const ushort MaximumTextureHeight = 2048;
        public const ushort DefaultTextureWidth = 64;
        public const ushort DefaultTextureHeight = 32;

        #endregion
        #region Alternative Accessors

        public NodeTree<ModelNode> NodeTree { get { return m_nodeTree; } private set { m_nodeTree = value; } }
        public List<ushort> Animations { get { return m_aAnimations; } private set { m_aAnimations = value; } }

        #endregion

        /// <summary>
        /// With _bCreateTexture false, Texture stays null. Deserialize uses this and assigns the
        /// texture read from the stream; Serialize needs a non-null Texture.
        /// </summary>
        public Model(ushort _uiId, bool _bCreateTexture)
            : base(_uiId)
        {
            NodeTree = new NodeTree<ModelNode>(0);
            Animations = new List<ushort>();
            if (_bCreateTexture)
            {
                Texture = new Texture(DefaultTextureWidth, DefaultTextureHeight);
            }
        }

        #region Serialization

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)ProjectEntryType.Model);
            _writer.Write(CurrentFormatVersion);

            // The next free node ID is stored so that IDs handed out after loading continue from
            // this value.
            _writer.Write(NodeTree.NextNodeId);
            // The count comes from NodesById, while the nodes themselves come from walking
            // RootNodes. Deserialize reads exactly this many nodes.
            _writer.Write((ushort)NodeTree.NodesById.Count);
            foreach (ModelNode rootNode in NodeTree.RootNodes)
            {
                SerializeRecursively(rootNode, _writer);
            }

            Texture.Serialize(_writer);
            _writer.Write((ushort)Animations.Count);
            foreach (ushort uiAnimationID in Animations)
            {
                _writer.Write(uiAnimationID);
            }
        }

        /// <summary>
        /// A helper method for serializling a model node and its children.
        /// We don't do object traversal in ModelNode so that it's clear when a version bump is needed.
        /// </summary>
        private void SerializeRecursively(ModelNode _node, BinaryWriter _writer)
        {
            // Pre-order: each node is written before its children, so Deserialize finds the parent
            // already loaded.
            _node.Serialize(_writer);
            foreach (ModelNode childNode in _node.Children)
            {
                SerializeRecursively(childNode, _writer);
            }
        }

        public static Model Deserialize(ushort _uiId, BinaryReader _reader)
        {
            ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
            // The first byte must be the Model entry tag. After it, any version newer than
            // CurrentFormatVersion raises NotSupportedException; older versions are converted
            // inside ModelNode.Deserialize.
            if (entryType != ProjectEntryType.Model)
            {
                throw new InvalidDataException();
            }
            Model model = new Model(_uiId, false);

            ushort uiFormatVersion = _reader.ReadUInt16();
            if (uiFormatVersion > CurrentFormatVersion)
            {
                throw new NotSupportedException();
            }

            model.NodeTree.SetNextNodeId(_reader.ReadUInt16());
            ushort uiNodeCount = _reader.ReadUInt16();
            for (ushort i = 0; i < uiNodeCount; i++)
            {
                ModelNode node = ModelNode.Deserialize(model.NodeTree, _reader, uiFormatVersion);
                // A repeated NodeId, or a parent ID not read earlier, makes the data invalid. A
                // ParentNodeId of ushort.MaxValue marks a root node.
                if (model.NodeTree.NodesById.ContainsKey(node.NodeId))
                {
                    throw new InvalidDataException();
                }
                ModelNode parentNode = null;
                if (node.ParentNodeId != ushort.MaxValue && !model.NodeTree.NodesById.TryGetValue(node.ParentNodeId, out parentNode))
                {
                    throw new InvalidDataException();
                }
                model.NodeTree.NodesById[node.NodeId] = node;
                if (node.ParentNodeId != ushort.MaxValue)
                {
                    parentNode.Children.Add(node);
                }
                else
                {
                    model.NodeTree.RootNodes.Add(node);
                }
            }

            model.Texture = Texture.Deserialize(_reader);
            // Before version 3 no animation list is stored, so Animations stays empty.
            if (uiFormatVersion >= 3)
            {
                ushort uiAnimationCount = _reader.ReadUInt16();
                for (ushort i = 0; i < uiAnimationCount; i++)
                {
                    model.Animations.Add(_reader.ReadUInt16());
                }
            }

            return model;
        }

        #endregion

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            // Builds a new list, so IDs missing from the mapping are dropped. Example: with
            // mapping {3 → 7}, the list [3, 5] becomes [7].
            List<ushort> aNewAnimations = new List<ushort>();
            foreach (ushort uiAnimationID in Animations)
            {
                ushort uiNewAnimationID;
                if (_aEntryMapping.TryGetValue(uiAnimationID, out uiNewAnimationID))
                {
                    aNewAnimations.Add(uiNewAnimationID);
                }
            }
            Animations = aNewAnimations;
        }
    }
}
