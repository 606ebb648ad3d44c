/*
 * Holds one script asset, either a visual graph of ScriptNode objects keyed by id or plain Lua
 * text with a state index, along with named, typed script properties that carry default values.
 * Serialize writes, and Deserialize reads, an entry type byte, the format version, the visual
 * flag, the graph or the text, and then the properties. Older versions load by skipping the
 * sections they predate, and on load any hole or upper link that points at the node itself, or any
 * upper link to a missing node, is cut. Nodes link through UpNodeId, DownNodeId, ChildNodeId and
 * pluggable hole values, with UInt32.MaxValue standing for no link, and the attach, detach,
 * duplicate and delete methods update both ends of the links they change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.ProjectData.Components;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    public class Script : Asset
    {
        /// <summary>
        /// Serialize always writes this version, and Deserialize rejects any file that has a higher
        /// one.
        /// </summary>
        public const UInt16 CurrentFormatVersion = 11;

        /// <summary>
        /// Keys of a script asset's Lua table.
        /// </summary>
        public static class Key
        {
            /// <summary>
            /// The field holding the Script object itself, which carries the ScriptProperties.
            /// </summary>
            public const string ScriptProperties = "original";
        }

        /// <summary>
        /// Chooses which body Serialize writes: the node graph when true, or LatestStateIndex and
        /// Content when false.
        /// </summary>
        public bool IsVisual;
        public string Content = string.Empty;
        /// <summary>
        /// Next property id; CreateScriptProperty uses it and then increments it, and
        /// RemoveScriptProperty leaves it unchanged, so removed ids are not handed out again.
        /// </summary>
        private UInt16 m_uiCurrentScriptPropertyId;
        /// <summary>
        /// Saved with text scripts only; Deserialize reads it but resets it to 0 unless asked to
        /// keep transient state.
        /// </summary>
        public int LatestStateIndex;
        /// <summary>
        /// Created only for visual scripts, either by the constructor for a new one or by
        /// Deserialize, so it stays null for text scripts.
        /// </summary>
        public Dictionary<UInt32, ScriptNode> NodesById;
        /// <summary>
        /// Next node id, saved with the graph so ids stay unique across a save and a load.
        /// </summary>
        private UInt32 m_uiCurrentNodeId;
        /// <summary>
        /// Properties in saving order, with m_scriptPropertiesById indexing the same objects; the
        /// create and remove methods update both.
        /// </summary>
        private List<ScriptProperty> m_scriptProperties;
        private Dictionary<UInt16, ScriptProperty> m_scriptPropertiesById;

        public Script(UInt16 _uiId, bool _bNew, bool _bIsVisual = true)
            : base(_uiId)
        {
            ScriptProperties = new List<ScriptProperty>();
            ScriptPropertiesById = new Dictionary<ushort,ScriptProperty>();
            // Loading sets the flag too: files older than version 4 carry none and keep this one.
            IsVisual = _bIsVisual;
            // A new visual script starts with two event nodes, Awake with id 0 and Update with id
            // 1, which leaves the node counter at 2; a new text script gets starter Lua code
            // instead. With _bNew false nothing is created, because Deserialize fills the script
            // itself.
            if (_bNew)
            {
                if (IsVisual)
                {
                    NodesById = new Dictionary<uint, ScriptNode>();
                    var beginNode = new ScriptNode(GetNextScriptNodeId());
                    beginNode.Data.SetupAsEvent(ScriptNodeEventType.Awake);
                    beginNode.Position = new Point(-192, -96);
                    NodesById[beginNode.NodeId] = beginNode;

                    var updateNode = new ScriptNode(GetNextScriptNodeId());
                    updateNode.Data.SetupAsEvent(ScriptNodeEventType.Update);
                    updateNode.Position = new Point(192, -96);
                    NodesById[updateNode.NodeId] = updateNode;
                }
                else
                {
                    Content = "-- This function is called at least once after your map, models and possibly other assets have been loaded.\nfunction Awake()\n\tgameObject.Transform.Position = Vector3.Zero;\n\nend\n\n-- This function is called once per frame.\nfunction Update()\nend";
                }
            }
        }

        public List<ScriptProperty> ScriptProperties
        {
            get { return m_scriptProperties; }
            private set { m_scriptProperties = value; }
        }

        public Dictionary<ushort, ScriptProperty> ScriptPropertiesById
        {
            get { return m_scriptPropertiesById; }
            private set { m_scriptPropertiesById = value; }
        }

        /// <summary>
        /// Returns the counter and then increments it, so ids start at 0; it throws once the
        /// counter reaches UInt32.MaxValue, so that value, which every link field uses to mean no
        /// node, never becomes a real id.
        /// </summary>
        private UInt32 GetNextScriptNodeId()
        {
            if (m_uiCurrentNodeId < UInt32.MaxValue)
                return m_uiCurrentNodeId++;
            throw new InvalidOperationException("Too many node ids have been assigned to this script");
        }

        /// <summary>
        /// After the header come either the node count, the node counter and each node, or the
        /// state index and the text; then the property count, the property counter and each
        /// property as id, name, type byte and a default value for the Boolean, Number and String
        /// types only, matching what Deserialize reads.
        /// </summary>
        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)ProjectEntryType.Script); // Make the file easily identifiable in a binary editor
            _writer.Write(CurrentFormatVersion);
            _writer.Write(IsVisual);
            if (IsVisual)
            {
                _writer.Write((UInt32)NodesById.Count);
                _writer.Write(m_uiCurrentNodeId);
                // Nodes are written in dictionary enumeration order; links are stored as ids and
                // checked on load only after every node is in place, so this order does not affect
                // them.
                foreach (var node in NodesById.Values)
                {
                    node.Serialize(_writer);
                }
            }
            else
            {
                _writer.Write(LatestStateIndex);
                _writer.Write(Content);
            }
            _writer.Write((UInt16)ScriptProperties.Count);
            _writer.Write(m_uiCurrentScriptPropertyId);
            foreach (var scriptProperty in ScriptProperties)
            {
                _writer.Write(scriptProperty.Id);
                _writer.Write(scriptProperty.PropertyName);
                _writer.Write((byte)scriptProperty.PropertyType);
                switch (scriptProperty.PropertyType)
                {
                    case ScriptProperty.ScriptPropertyType.Boolean:
                        _writer.Write(scriptProperty.DefaultValue.BooleanValue);
                        break;
                    case ScriptProperty.ScriptPropertyType.Number:
                        _writer.Write(scriptProperty.DefaultValue.NumberValue);
                        break;
                    case ScriptProperty.ScriptPropertyType.String:
                        _writer.Write(scriptProperty.DefaultValue.StringValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Throws InvalidDataException when the leading byte is not the script entry type, and
        /// NotSupportedException for a version newer than CurrentFormatVersion; each later section
        /// is read only when the version has it.
        /// </summary>
        public static Script Deserialize(UInt16 _uiId, BinaryReader _reader, bool _bKeepTransientState)
        {
            var projectEntryType = (ProjectEntryType)_reader.ReadByte();
            if (projectEntryType != ProjectEntryType.Script)
                throw new InvalidDataException();
            var uiFormatVersion = _reader.ReadUInt16();
            if (uiFormatVersion > Script.CurrentFormatVersion)
                throw new NotSupportedException();
            var script = new Script(_uiId, false, true);
            if (uiFormatVersion >= 4)
            {
                script.IsVisual = _reader.ReadBoolean();
            }
            if (script.IsVisual)
            {
                script.NodesById = new Dictionary<uint, ScriptNode>();
                var uiNodeCount = _reader.ReadUInt32();
                script.m_uiCurrentNodeId = _reader.ReadUInt32();
                for (uint i = 0; i < uiNodeCount; i++)
                {
                    var node = ScriptNode.Deserialize(_reader, uiFormatVersion);
                    script.NodesById[node.NodeId] = node;
                    // A pluggable hole that points at its own node is cut to UInt32.MaxValue, and
                    // a console message names the script and the node.
                    foreach (var holeValue in node.Data.HoleValues)
                    {
                        var holeValuePluggable = holeValue as ScriptNodeHolePluggable;
                        if (holeValuePluggable != null)
                        {
                            if (holeValuePluggable.NodeId == node.NodeId)
                            {
                                Console.WriteLine("Script Node hole cannot be connected to self in script id {0}: {1} {2}", script.Id, node.NodeId, node.Data.NodeType);
                                holeValuePluggable.NodeId = UInt32.MaxValue;
                            }
                        }
                    }
                }
                // Runs after every node is loaded so the existence check sees the whole graph; an
                // UpNodeId that points to a missing node or to the node itself is cleared to
                // UInt32.MaxValue.
                foreach (var node in script.NodesById.Values)
                {
                    if (node.UpNodeId != UInt32.MaxValue && !script.NodesById.ContainsKey(node.UpNodeId))
                    {
                        Console.WriteLine("Script Node cannot lead to unexisting node in script id {0}: {1} {2}", script.Id, node.NodeId, node.Data.NodeType);
                        node.UpNodeId = UInt32.MaxValue;
                    }
                    if (node.UpNodeId == node.NodeId)
                    {
                        Console.WriteLine("Script Node cannot lead to self in script id {0}: {1} {2}", script.Id, node.NodeId, node.Data.NodeType);
                        node.UpNodeId = UInt32.MaxValue;
                    }
                }
            }
            else
            {
                // Text scripts from version 0 or 1 hold no stored body, so they keep an empty
                // Content and a LatestStateIndex of 0.
                if (uiFormatVersion >= 2)
                {
                    script.LatestStateIndex = _reader.ReadInt32();
                    // The state index is always read so the stream position stays right, but it is
                    // zeroed unless _bKeepTransientState is set.
                    if (!_bKeepTransientState)
                        script.LatestStateIndex = 0;
                    script.Content = _reader.ReadString();
                }
            }

            // Properties exist from version 3 on; older scripts load with none and with a property
            // counter of 0.
            if (uiFormatVersion >= 3)
            {
                var uiScriptPropertyCount = _reader.ReadUInt16();
                script.m_uiCurrentScriptPropertyId = _reader.ReadUInt16();
                for (int i = 0; i < uiScriptPropertyCount; i++)
                {
                    var uiId = _reader.ReadUInt16();
                    var strName = _reader.ReadString();
                    var scriptProperty = new ScriptProperty(uiId, strName);
                    scriptProperty.PropertyType = (ScriptProperty.ScriptPropertyType)_reader.ReadByte();
                    // Only Boolean, Number and String carry a stored default; any other type byte
                    // is followed by nothing, mirroring Serialize.
                    switch (scriptProperty.PropertyType)
                    {
                        case ScriptProperty.ScriptPropertyType.Boolean:
                            scriptProperty.DefaultValue.BooleanValue = _reader.ReadBoolean();
                            break;
                        case ScriptProperty.ScriptPropertyType.Number:
                            scriptProperty.DefaultValue.NumberValue = _reader.ReadDouble();
                            break;
                        case ScriptProperty.ScriptPropertyType.String:
                            scriptProperty.DefaultValue.StringValue = _reader.ReadString();
                            break;
                    }
                    script.ScriptProperties.Add(scriptProperty);
                    // A repeated id overwrites the dictionary entry, while both properties stay in
                    // the list.
                    script.ScriptPropertiesById[scriptProperty.Id] = scriptProperty;
                }
            }

            return script;
        }

        public override void UpdateAssetReferences(Dictionary<UInt16, UInt16> _aEntryMapping)
        {
        }

        /// <summary>
        /// Uses the counter as the id and then advances it; for example, with the counter at 3 the
        /// new property gets id 3 and the name Untitled, and the counter becomes 4.
        /// </summary>
        public ScriptProperty CreateScriptProperty()
        {
            var scriptProperty = new ScriptProperty(m_uiCurrentScriptPropertyId, "Untitled");
            ScriptProperties.Add(scriptProperty);
            ScriptPropertiesById[m_uiCurrentScriptPropertyId] = scriptProperty;
            m_uiCurrentScriptPropertyId++;
            return scriptProperty;
        }

        /// <summary>
        /// An unknown id is ignored, here and in the name, type and default value setters.
        /// </summary>
        public void RemoveScriptProperty(UInt16 _uiPropertyId)
        {
            ScriptProperty scriptProperty;
            if (ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                ScriptPropertiesById.Remove(_uiPropertyId);
                ScriptProperties.Remove(scriptProperty);
            }
        }

        public void SetScriptPropertyName(UInt16 _uiPropertyId, string _strName)
        {
            ScriptProperty scriptProperty;
            if (ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                scriptProperty.PropertyName = _strName;
            }
        }

        public void SetScriptPropertyType(UInt16 _uiPropertyId, ScriptProperty.ScriptPropertyType _propertyType)
        {
            ScriptProperty scriptProperty;
            if (ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                scriptProperty.PropertyType = _propertyType;
            }
        }

        /// <summary>
        /// Stores only the argument that matches the property's current type and ignores the other
        /// two, so the type has to be set before its default; a type outside these three stores
        /// nothing.
        /// </summary>
        public void SetScriptPropertyDefaultValue(UInt16 _uiPropertyId, bool _bDefaultBoolValue, double _fDefaultDoubleValue, string _strDefaultStringValue)
        {
            ScriptProperty scriptProperty;
            if (ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                switch (scriptProperty.PropertyType)
                {
                    case ScriptProperty.ScriptPropertyType.Boolean:
                        scriptProperty.DefaultValue.BooleanValue = _bDefaultBoolValue;
                        break;
                    case ScriptProperty.ScriptPropertyType.Number:
                        scriptProperty.DefaultValue.NumberValue = _fDefaultDoubleValue;
                        break;
                    case ScriptProperty.ScriptPropertyType.String:
                        scriptProperty.DefaultValue.StringValue = _strDefaultStringValue;
                        break;
                }
            }
        }

        /// <summary>
        /// Registers a new node under the next id; linking it to other nodes is done through the
        /// attach methods.
        /// </summary>
        public ScriptNode CreateNode(Point _pPosition, ScriptNodeData _nodeData)
        {
            var node = new ScriptNode(GetNextScriptNodeId(), _pPosition, _nodeData);
            NodesById[node.NodeId] = node;
            return node;
        }

        /// <summary>
        /// Copies the string from the start node down to the end node, with everything hanging off
        /// it, and moves only the returned top copy to _pPosition; the other copies keep their
        /// source positions.
        /// </summary>
        public ScriptNode DuplicateNodeString(Point _pPosition, UInt32 _uiStartNodeId, UInt32 _uiEndNodeId)
        {
            var node = DuplicateNodeString(_uiStartNodeId, _uiEndNodeId);
            node.Position = _pPosition;
            return node;
        }

        /// <summary>
        /// The id is reserved before recursing so each copied piece, child or down node can point
        /// its UpNodeId at this copy before the copy exists. Pluggable holes get a duplicated value
        /// that points at a copied subtree, and any other hole value is added as the same object.
        /// </summary>
        private ScriptNode DuplicateNodeString(UInt32 _uiNodeId, UInt32 _uiStoppingNodeId)
        {
            var node = NodesById[_uiNodeId];
            var uiDuplicatedNodeId = GetNextScriptNodeId();
            var valuesCopy = new List<object>();
            foreach (var holeValue in node.Data.HoleValues)
            {
                var holeValuePluggable = holeValue as ScriptNodeHolePluggable;
                if (holeValuePluggable != null)
                {
                    var duplicatedValuePluggable = holeValuePluggable.DuplicateRawValue();
                    if (holeValuePluggable.NodeId != UInt32.MaxValue)
                    {
                        var duplicatedNode = DuplicateNodeString(holeValuePluggable.NodeId, _uiStoppingNodeId);
                        duplicatedValuePluggable.NodeId = duplicatedNode.NodeId;
                        // valuesCopy.Count equals the index of the hole being copied, because one
                        // entry is added per hole.
                        duplicatedNode.UpNodeHoleIndex = (Byte)valuesCopy.Count;
                        duplicatedNode.UpNodeId = uiDuplicatedNodeId;
                    }
                    valuesCopy.Add(duplicatedValuePluggable);
                }
                else
                {
                    valuesCopy.Add(holeValue);
                }
            }
            var nodeData = new ScriptNodeData(node.Data.NodeType, valuesCopy);
            var duplicatedNodeRes = new ScriptNode(uiDuplicatedNodeId, node.Position, nodeData);

            NodesById[duplicatedNodeRes.NodeId] = duplicatedNodeRes;

            if (node.ChildNodeId != UInt32.MaxValue)
            {
                var duplicatedNode = DuplicateNodeString(node.ChildNodeId, _uiStoppingNodeId);
                duplicatedNodeRes.ChildNodeId = duplicatedNode.NodeId;
                duplicatedNode.UpNodeId = uiDuplicatedNodeId;
            }

            // The down chain stops at the stopping node, although that node's children and pieces
            // are still copied; for example, with A, B and C linked downward, copying from A to B
            // yields copies of A and B only. Child chains carry the same stopping id and are
            // followed to their end unless they reach it.
            if (_uiNodeId != _uiStoppingNodeId && node.DownNodeId != UInt32.MaxValue)
            {
                var duplicatedNode = DuplicateNodeString(node.DownNodeId, _uiStoppingNodeId);
                duplicatedNodeRes.DownNodeId = duplicatedNode.NodeId;
                duplicatedNode.UpNodeId = uiDuplicatedNodeId;
            }

            return duplicatedNodeRes;
        }

        /// <summary>
        /// Detaching first relinks the nodes around the string and clears the end node's
        /// DownNodeId, so the recursive delete stops at the end node instead of removing what
        /// followed it.
        /// </summary>
        public void DeleteNodeString(UInt32 _uiStartNodeId, UInt32 _uiEndNodeId)
        {
            DetachNodeString(_uiStartNodeId, _uiEndNodeId);
            DeleteNodeString(NodesById[_uiStartNodeId]);
        }

        /// <summary>
        /// Removes plugged pieces, then the child chain and the down chain, and only then the node
        /// itself; every id it follows must be in NodesById, or the dictionary lookup throws.
        /// </summary>
        private void DeleteNodeString(ScriptNode _node)
        {
            foreach (var holeValue in _node.Data.HoleValues)
            {
                var holeValuePluggable = holeValue as ScriptNodeHolePluggable;
                if (holeValuePluggable != null && holeValuePluggable.NodeId != UInt32.MaxValue)
                {
                    DeleteNodeString(NodesById[holeValuePluggable.NodeId]);
                }
            }
            if (_node.ChildNodeId != UInt32.MaxValue)
            {
                DeleteNodeString(NodesById[_node.ChildNodeId]);
            }
            if (_node.DownNodeId != UInt32.MaxValue)
            {
                DeleteNodeString(NodesById[_node.DownNodeId]);
            }
            NodesById.Remove(_node.NodeId);
        }

        /// <summary>
        /// Inserts the node and the down chain below it under _uiUpNodeId, either as child or as
        /// down node, and moves whatever held that slot below the chain's last node. For example,
        /// attaching N1 and N2 below U, whose down node is D, gives U, N1, N2, D. Throws if the
        /// node already has an upper node or would lead to itself.
        /// </summary>
        public void AttachNode(UInt32 _uiNodeId, UInt32 _uiUpNodeId, bool _bAsChild)
        {
            var node = NodesById[_uiNodeId];
            if (node.UpNodeId != UInt32.MaxValue)
                throw new InvalidOperationException(String.Format("Script node {0} is already attached to an upper node", node.NodeId));
            if (node.NodeId == _uiUpNodeId)
                throw new InvalidOperationException(String.Format("Script node {0} cannot lead to self", node.NodeId));
            var upNode = NodesById[_uiUpNodeId];
            var lastNodeToAttach = node;
            while (lastNodeToAttach.DownNodeId != UInt32.MaxValue)
                lastNodeToAttach = NodesById[lastNodeToAttach.DownNodeId];
            node.UpNodeId = upNode.NodeId;
            if (_bAsChild)
            {
                if (upNode.ChildNodeId != UInt32.MaxValue)
                {
                    // Place the former child succeeding the last attached node
                    var currentChildNode = NodesById[upNode.ChildNodeId];
                    currentChildNode.UpNodeId = lastNodeToAttach.NodeId;
                    lastNodeToAttach.DownNodeId = currentChildNode.NodeId;
                }
                upNode.ChildNodeId = node.NodeId;
            }
            else
            {
                if (upNode.DownNodeId != UInt32.MaxValue)
                {
                    var downNode = NodesById[upNode.DownNodeId];
                    downNode.UpNodeId = lastNodeToAttach.NodeId;
                    lastNodeToAttach.DownNodeId = downNode.NodeId;
                }
                upNode.DownNodeId = node.NodeId;
            }
        }

        /// <summary>
        /// Plugs the node into hole _uiHoleIndex of the upper node and records that hole index on
        /// the node; the hole value must be a ScriptNodeHolePluggable for the cast to succeed.
        /// </summary>
        public void AttachNodePiece(UInt32 _uiNodeId, UInt32 _uiUpNodeId, Byte _uiHoleIndex)
        {
            var node = NodesById[_uiNodeId];
            if (node.UpNodeId != UInt32.MaxValue)
                throw new InvalidOperationException(String.Format("Script node {0} is already attached to an upper node", node.NodeId));
            if (node.NodeId == _uiUpNodeId)
                throw new InvalidOperationException(String.Format("Script node {0} cannot lead to self", node.NodeId));
            var upNode = NodesById[_uiUpNodeId];
            node.UpNodeId = upNode.NodeId;
            node.UpNodeHoleIndex = _uiHoleIndex;
            ((ScriptNodeHolePluggable)upNode.Data.HoleValues[_uiHoleIndex]).NodeId = _uiNodeId;
        }

        /// <summary>
        /// Checks that the node sits in a hole: a hole index other than Byte.MaxValue, a hole type
        /// that accepts pieces, and a hole that points back at this node. It then clears both
        /// sides, with UInt32.MaxValue and Byte.MaxValue as the empty markers.
        /// </summary>
        public void DetachNodePiece(UInt32 _uiNodeId)
        {
            var node = NodesById[_uiNodeId];
            if (node.UpNodeId == UInt32.MaxValue)
                throw new InvalidOperationException(String.Format("Script node {0} is not attached to an upper node", _uiNodeId));
            var upNode = NodesById[node.UpNodeId];
            if (node.UpNodeHoleIndex == Byte.MaxValue || !ScriptNodeData.HoleTypeAcceptsNodePiece(ScriptNodeData.sNodeTypeInfos[upNode.Data.NodeType].HoleTypes[node.UpNodeHoleIndex]) || ((ScriptNodeHolePluggable)upNode.Data.HoleValues[node.UpNodeHoleIndex]).NodeId != node.NodeId)
                throw new InvalidOperationException(String.Format("Script node piece {0} is not attached to an upper node hole (hole index: {1}, upper node: {2})", _uiNodeId, node.UpNodeHoleIndex, node.UpNodeId));
            var upNodeHolePluggableValue = (ScriptNodeHolePluggable)upNode.Data.HoleValues[node.UpNodeHoleIndex];
            upNodeHolePluggableValue.NodeId = uint.MaxValue;
            node.UpNodeHoleIndex = Byte.MaxValue;
            node.UpNodeId = UInt32.MaxValue;
        }

        /// <summary>
        /// Cuts the string from start to end out of its chain and closes the gap: whichever slot of
        /// the upper node, down or child, held the start node now holds the end node's former down
        /// node. For example, with U, A, B and C linked downward, detaching A to B leaves U linked
        /// to C and A, B as a separate string. Throws ArgumentException for an unknown id.
        /// </summary>
        public void DetachNodeString(UInt32 _uiStartNodeId, UInt32 _uiEndNodeId)
        {
            ScriptNode startNode;
            if (!NodesById.TryGetValue(_uiStartNodeId, out startNode))
                throw new ArgumentException(String.Format("Unknown node id {0}", _uiStartNodeId));
            ScriptNode endNode;
            if (!NodesById.TryGetValue(_uiEndNodeId, out endNode))
                throw new ArgumentException(String.Format("Unknown node id {0}", _uiEndNodeId));

            UInt32 uiLinkingNodeId = startNode.UpNodeId;
            UInt32 uiLinkedNodeId = endNode.DownNodeId;
            if (uiLinkingNodeId != UInt32.MaxValue)
            {
                var linkingNode = NodesById[uiLinkingNodeId];
                if (linkingNode.DownNodeId == startNode.NodeId)
                    linkingNode.DownNodeId = uiLinkedNodeId;
                else if (linkingNode.ChildNodeId == startNode.NodeId)
                    linkingNode.ChildNodeId = uiLinkedNodeId;
                else
                    throw new InvalidOperationException(String.Format("Cannot detach node {0}: it was not recognized as a child or a down node of its upper node: {1}", _uiStartNodeId, uiLinkingNodeId));
                startNode.UpNodeId = UInt32.MaxValue;
            }

            if (uiLinkedNodeId != UInt32.MaxValue)
            {
                var linkedNode = NodesById[uiLinkedNodeId];
                // When the start node had no upper node, this writes UInt32.MaxValue, which leaves
                // the following node without an upper node.
                linkedNode.UpNodeId = uiLinkingNodeId;
                endNode.DownNodeId = UInt32.MaxValue;
            }
        }

        /// <summary>
        /// Builds a header that names the API version, then appends the Lua for every event node
        /// that has no upper node, in dictionary enumeration order; other nodes are not passed here
        /// directly.
        /// </summary>
        public string SerializeToLua(UInt16 _uiScriptAPIVersion)
        {
            var strResult = string.Format("-- This file is only intended for display purpose: editing it will have no effect. You can find it in your Craft Studio data directory.\n-- Your version of Craft Studio is compatible with Craft Studio script API version {0}\n\n", _uiScriptAPIVersion);
            foreach (var node in NodesById.Values)
            {
                if (node.UpNodeId == UInt32.MaxValue && node.Data.NodeType == ScriptNodeType.Event)
                    strResult += node.SerializeToLua(this, 0, _uiScriptAPIVersion) + "\n";
            }
            return strResult;
        }

    }
}
