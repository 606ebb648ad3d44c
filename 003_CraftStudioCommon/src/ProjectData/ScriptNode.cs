/*
 * Models one node of a visual script and turns a tree of such nodes into Lua source. Each node
 * holds links into the tree, its position, and a ScriptNodeData that holds its type and hole
 * values. Links are stored as ids, not references: ChildNodeId points to the first node of a
 * nested block, DownNodeId to the next node at the same level, and uint.MaxValue means no link.
 * Serialize and Deserialize move the same fields through a binary stream in one fixed order.
 * SerializeToLua chooses the Lua text by Data.NodeType, reads each hole from Data.HoleValues at a
 * fixed index and cast, and resolves linked ids through _script.NodesById, recursing into the
 * child chain one level deeper and then into the down chain at the same level.
 */
using System;
using System.IO;
using System.Globalization;
using System.Xml.Serialization;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using CraftStudioCommon.Serialization;
using CraftStudioMasterCommon;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Represents a node of a visual Craft Studio script.
    /// </summary>
    public class ScriptNode
    {
        #region Fields
        /// <summary>
        /// Id of the node.
        /// </summary>
        public uint NodeId;

        /// <summary>
        /// Position of the node.
        /// </summary>
        public Point Position;

        /// <summary>
        /// Id of the node this node is plugged into, uint.MaxValue if none.
        /// </summary>
        public uint UpNodeId = uint.MaxValue;

        /// <summary>
        /// Id of the node following this node, uint.MaxValue if none.
        /// </summary>
        public uint DownNodeId = uint.MaxValue;

        /// <summary>
        /// Id of the first child node, uint.MaxValue if none.
        /// </summary>
        public uint ChildNodeId = uint.MaxValue;

        /// <summary>
        /// Index of the hole of the up node this node is plugged into, 255 if none.
        /// </summary>
        public byte UpNodeHoleIndex = 255;
        #endregion

        #region Constructors
        /// <summary>
        /// Instantiates a new node instance.
        /// </summary>
        /// <param name="_uiNodeId">Id of the node.</param>
        public ScriptNode(uint _uiNodeId) : this(_uiNodeId, Point.Zero, new ScriptNodeData())
        {

        }

        /// <summary>
        /// Instantiates a new node instance.
        /// </summary>
        /// <param name="_uiNodeId">Id of the node.</param>
        /// <param name="_pPosition">Position of the node.</param>
        /// <param name="_data">Data of the node.</param>
        public ScriptNode(uint _uiNodeId, Point _pPosition, ScriptNodeData _data)
        {
            // Only the id, position and data are set here. The link fields and UpNodeHoleIndex
            // keep their initializers (uint.MaxValue and 255), so a new node starts unplugged.
            // Deserialize depends on the one-argument constructor supplying Point.Zero and a fresh
            // ScriptNodeData. It then calls Data.Deserialize on that same instance rather than
            // assigning a new one. Data has a private setter, so outside this class the data
            // object can only be chosen at construction.
            NodeId = _uiNodeId;
            Position = _pPosition;
            Data = _data;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The data defining the node's type and hole values.
        /// </summary>
        public ScriptNodeData Data { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Serializes this object to the given writer.
        /// </summary>
        /// <param name="_writer">The binary writer to serialize to.</param>
        public void Serialize(BinaryWriter _writer)
        {
            // The write order is the binary layout: NodeId, UpNodeId, DownNodeId and ChildNodeId
            // as four 32-bit values, then one byte for UpNodeHoleIndex, then the position, then
            // the node data. Deserialize reads exactly this sequence. Any field added, removed or
            // moved here must be changed there too, or data already saved will be read into the
            // wrong fields.
            _writer.Write(NodeId);
            _writer.Write(UpNodeId);
            _writer.Write(DownNodeId);
            _writer.Write(ChildNodeId);
            _writer.Write(UpNodeHoleIndex);
            // The position goes through a Write overload that takes a Point, which Deserialize
            // mirrors with ReadPoint. The pair must agree on how many bytes a position takes, or
            // every later read in the record shifts.
            _writer.Write(Position);
            // Node data goes last, after every fixed-size field. A reader can therefore take the
            // whole header before handing the rest of the record to the data's own reader.
            Data.Serialize(_writer);
        }

        /// <summary>
        /// Builds a node from a stream positioned at the start of a record written by Serialize,
        /// leaving the reader just past that record so the next node can be read straight after.
        /// The header fields are read the same way for every format version. _uiFormatVersion only
        /// reaches Data.Deserialize, so any version-dependent layout lives in the node data.
        /// </summary>
        public static ScriptNode Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            // NodeId is read first and passed to the one-argument constructor. That constructor
            // also gives the node Point.Zero and an empty ScriptNodeData, both of which are
            // overwritten or filled by the reads below.
            ScriptNode ret = new ScriptNode(_reader.ReadUInt32());
            ret.UpNodeId = _reader.ReadUInt32();
            ret.DownNodeId = _reader.ReadUInt32();
            ret.ChildNodeId = _reader.ReadUInt32();
            // UpNodeHoleIndex is a single byte, matching the byte Serialize writes, so a stored
            // 255 comes back as 255 and keeps its meaning of no hole.
            ret.UpNodeHoleIndex = _reader.ReadByte();
            ret.Position = _reader.ReadPoint();
            // The data instance made by the constructor is filled in place. This must be the last
            // read of the record, after construction and after the position, to match the order
            // Serialize wrote.
            ret.Data.Deserialize(_reader, _uiFormatVersion);
            return ret;
        }

        /// <summary>
        /// Returns the Lua text for this node, followed by every node reachable through its
        /// DownNodeId chain, each on its own line at the same indentation. Block nodes also include
        /// their child chain indented one level further. _iIndentationLevel counts steps of four
        /// spaces. _uiScriptAPIVersion is passed down to every hole and nested node, so
        /// version-dependent method names are chosen consistently across the whole tree. The result
        /// never ends with a newline; callers add one where they need it.
        /// </summary>
        public string SerializeToLua(Script _script, int _iIndentationLevel, ushort _uiScriptAPIVersion)
        {
            // Starts empty. A statement node gets its indentation as a prefix below, while an
            // expression node starts at column zero because its text is spliced into another
            // node's line.
            string sCode = string.Empty;
            // Four spaces per level: level 0 gives no prefix and level 2 gives eight spaces. The
            // same string is reused for closing lines such as "end", so they line up with the line
            // that opened the block.
            string sIndentation = new string(' ', _iIndentationLevel * 4);

            // Only node types that are statements and cannot be used as pieces get the prefix. A
            // piece is emitted inline inside a hole of another node, so indenting it would put
            // spaces in the middle of an expression. A type allowed as both gets no prefix here.
            if (!Data.NodeTypeInfo.CanBeUsedAsPiece && Data.NodeTypeInfo.CanBeUsedAsStatement)
            {
                sCode = sIndentation;
            }

            // Each case appends this node's own text to sCode. There is no default case: a node
            // type not listed adds nothing beyond the prefix, and the down chain after the switch
            // is still emitted.
            switch (Data.NodeType)
            {
                case ScriptNodeType.Event:
                    // sEvent becomes the method name written after "function". sMessage becomes
                    // the parameter list and stays empty for every event kind except Message,
                    // giving "()" for Awake, Start and Update.
                    string sEvent = string.Empty;
                    string sMessage = string.Empty;
                    // Hole 0 holds the event kind as a value castable to ScriptNodeEventType. A
                    // kind not listed here leaves sEvent empty.
                    switch ((ScriptNodeEventType)Data.HoleValues[0])
                    {
                        case ScriptNodeEventType.Awake:
                            // The colon in "asset:Awake" defines a method on the asset table, so
                            // the generated function body receives that table as self.
                            sEvent = "asset:Awake";
                            break;
                        case ScriptNodeEventType.Start:
                            sEvent = "asset:Start";
                            break;
                        case ScriptNodeEventType.Update:
                            sEvent = "asset:Update";
                            break;
                        case ScriptNodeEventType.Message:
                            // For message events, the second hole supplies the function name
                            // verbatim, which SendMessage calls by that name. The parameter list is
                            // the fixed name "message", for example "OnHit" gives
                            // "function asset:OnHit(message)".
                            sEvent = "asset:" + (string)Data.HoleValues[1];
                            sMessage = "message";
                            break;
                    }
                    // For example, a Start event gives "function asset:Start()" followed by a
                    // newline; the body and the closing "end" are added next.
                    sCode += "function " + sEvent + "(" + sMessage + ")\n";
                    if (ChildNodeId != uint.MaxValue)
                    {
                        // One call produces the whole body: the child node emits itself and,
                        // through its own DownNodeId, every node after it. The body sits one level
                        // deeper, and the added newline puts the closing line on its own row.
                        sCode += _script.NodesById[ChildNodeId].SerializeToLua(_script, _iIndentationLevel + 1, _uiScriptAPIVersion) + "\n";
                    }
                    // "end" uses this node's own indentation, so it lines up with "function".
                    sCode+= sIndentation + "end";
                    break;

                case ScriptNodeType.If:
                    sCode += "if ";
                    // Hole 0 of If holds a pluggable hole whose SerializeToLua yields the
                    // condition text written between "if " and " then".
                    ScriptNodeHolePluggable ifCondition = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += ifCondition.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += " then\n";
                    if (ChildNodeId != uint.MaxValue)
                    {
                        sCode += _script.NodesById[ChildNodeId].SerializeToLua(_script, _iIndentationLevel + 1, _uiScriptAPIVersion) + "\n";
                    }
                    // An If normally closes its block. When the next node down is Else or ElseIf,
                    // that node continues the same Lua statement, so "end" is left for it to
                    // write. For example, If followed by Else gives "if c then", the body, "else",
                    // the else body, then a single "end".
                    bool bEnd = true;
                    if (DownNodeId != uint.MaxValue)
                    {
                        // The next node is only inspected here, not emitted. It is emitted by the
                        // down-chain step after the switch, joined with a newline, so "else" or
                        // "elseif" starts on the next line at the same indentation.
                        ScriptNode pNextNode = _script.NodesById[DownNodeId];
                        switch (pNextNode.Data.NodeType)
                        {
                            case ScriptNodeType.Else:
                            case ScriptNodeType.ElseIf:
                                bEnd = false;
                                break;
                        }
                    }
                    if (bEnd)
                    {
                        // The closing "end" follows the body's trailing newline and uses the If's
                        // own indentation.
                        sCode = sCode + sIndentation + "end";
                    }
                    break;
                // Else always ends with "end" because it is the last branch of the chain and
                // closes the statement begun by If.
                case ScriptNodeType.Else:
                    sCode += "else\n";
                    if (ChildNodeId != uint.MaxValue)
                    {
                        sCode += _script.NodesById[ChildNodeId].SerializeToLua(_script, _iIndentationLevel + 1, _uiScriptAPIVersion) + "\n";
                    }
                    sCode = sCode + sIndentation + "end";
                    break;
                case ScriptNodeType.ElseIf:
                    // ElseIf follows the same rule as If: it leaves "end" to a following Else or
                    // ElseIf and writes it otherwise. A chain of If, ElseIf, ElseIf, Else
                    // therefore produces exactly one "end", written by the Else.
                    sCode += "elseif ";
                    ScriptNodeHolePluggable ifElseCondition = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += ifElseCondition.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += " then\n";
                    if (ChildNodeId != uint.MaxValue)
                    {
                        sCode += _script.NodesById[ChildNodeId].SerializeToLua(_script, _iIndentationLevel + 1, _uiScriptAPIVersion) + "\n";
                    }
                    bool bElseIfEnd = true;
                    if (DownNodeId != uint.MaxValue)
                    {
                        ScriptNode pNextNode = _script.NodesById[DownNodeId];
                        switch (pNextNode.Data.NodeType)
                        {
                            case ScriptNodeType.Else:
                            case ScriptNodeType.ElseIf:
                                bElseIfEnd = false;
                                break;
                        }
                    }
                    if (bElseIfEnd)
                    {
                        sCode = sCode + sIndentation + "end";
                    }
                    break;
                case ScriptNodeType.While:
                    // The condition comes from pluggable hole 0, then the child chain forms the
                    // loop body, closed by "end" at this node's indentation.
                    sCode += "while ";
                    ScriptNodeHolePluggable whileCondition = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += whileCondition.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += " do\n";
                    if (ChildNodeId != uint.MaxValue)
                    {
                        sCode += _script.NodesById[ChildNodeId].SerializeToLua(_script, _iIndentationLevel + 1, _uiScriptAPIVersion) + "\n";
                    }
                    sCode = sCode + sIndentation + "end";
                    break;
                case ScriptNodeType.For:
                    // Hole 0 is the loop variable name, a raw string written without quoting, and
                    // holes 1 and 2 are the bounds. No step is written, so Lua's default step of 1
                    // applies. For example, "i", 1 and 10 give "for i=1,10 do".
                    string forVariable = (string)Data.HoleValues[0];
                    ScriptNodeHoleNumber forFrom = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    ScriptNodeHoleNumber forTo = (ScriptNodeHoleNumber)Data.HoleValues[2];
                    // Both bounds come from number holes through their own SerializeToLua. Only
                    // the variable name is taken directly from a stored string.
                    sCode += "for " + forVariable + "=" + forFrom.SerializeToLua(_script, _uiScriptAPIVersion) + "," + forTo.SerializeToLua(_script, _uiScriptAPIVersion) + " do\n";
                    if (ChildNodeId != uint.MaxValue)
                    {
                        sCode += _script.NodesById[ChildNodeId].SerializeToLua(_script, _iIndentationLevel + 1, _uiScriptAPIVersion) + "\n";
                    }
                    sCode = sCode + sIndentation + "end";
                    break;
                case ScriptNodeType.ForEach:
                    // The flag in hole 0 chooses between "pairs_recursive" and the standard
                    // "pairs". Holes 1 and 2 are the key and value names written raw, and hole 3
                    // is the table expression. For example, k, v, t and a false flag give "for k,v
                    // in pairs(t) do".
                    bool bForEachRecursive = (bool)Data.HoleValues[0];
                    string forEachK = (string)Data.HoleValues[1];
                    string forEachV = (string)Data.HoleValues[2];
                    ScriptNodeHolePluggable forEachTable = (ScriptNodeHolePluggable)Data.HoleValues[3];
                    string forEachPairs = bForEachRecursive ? "pairs_recursive" : "pairs";
                    sCode += "for " + forEachK + "," + forEachV + " in " + forEachPairs + "(" + forEachTable.SerializeToLua(_script, _uiScriptAPIVersion) + ") do\n";
                    if (ChildNodeId != uint.MaxValue)
                    {
                        sCode += _script.NodesById[ChildNodeId].SerializeToLua(_script, _iIndentationLevel + 1, _uiScriptAPIVersion) + "\n";
                    }
                    sCode = sCode + sIndentation + "end";
                    break;
                case ScriptNodeType.Comment:
                    // The text of hole 0 follows "-- " as a line comment, and a newline is always
                    // added after it. When there is no child, that newline stays in place, so a
                    // following node starts after an empty line.
                    sCode = sCode + "-- " + (string)Data.HoleValues[0] + "\n";
                    // A Comment node's child chain is still generated, but it is wrapped in "--[["
                    // and "--]]" so it appears in the script as commented-out code. Each wrapper
                    // line uses this node's indentation, while the wrapped body is one level
                    // deeper.
                    if (ChildNodeId != uint.MaxValue)
                    {
                        sCode = sCode + sIndentation + "--[[\n" + _script.NodesById[ChildNodeId].SerializeToLua(_script, _iIndentationLevel + 1, _uiScriptAPIVersion) 
                            + "\n" + sIndentation + "--]]";
                    }
                    break;
                // Operators
                case ScriptNodeType.BooleanNot:
                    // The operand is a ScriptNodeHoleBoolean wrapped in "not(" and ")". For
                    // example, x gives "not(x)".
                    ScriptNodeHoleBoolean pBooleanValue = (ScriptNodeHoleBoolean)Data.HoleValues[0];
                    sCode += "not(";
                    sCode = sCode + pBooleanValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.BooleanOp:
                    // Hole 0 holds the operator text, written between the operands as it is
                    // stored. The whole expression is parenthesized, so nested operator nodes keep
                    // their grouping without relying on Lua precedence. For example, an inner node
                    // a and b plugged into an outer node with c gives "((a and b) or c)".
                    string booleanOperator = (string)Data.HoleValues[0];
                    ScriptNodeHolePluggable pBooleanA = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    ScriptNodeHolePluggable pBooleanB = (ScriptNodeHolePluggable)Data.HoleValues[2];
                    sCode = sCode + "(" + pBooleanA.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + " " + booleanOperator + " ";
                    sCode = sCode + pBooleanB.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;

                // Variables
                case ScriptNodeType.DefineLocalVariable:
                    // The name from hole 0 is written raw after "local".
                    sCode = sCode + "local " + (string)Data.HoleValues[0];
                    ScriptNodeHolePluggable pVarValue = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    // The initializer is written only when hole 1 is plugged, that is, its NodeId
                    // is not uint.MaxValue. "local x" alone leaves x nil, while a plugged value of
                    // 5 gives "local x=5".
                    if (pVarValue.NodeId != uint.MaxValue)
                    {
                        sCode += "=";
                        sCode += pVarValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    }
                    break;
                case ScriptNodeType.SetValue:
                    sCode += (string)Data.HoleValues[0];
                    sCode += "=";
                    ScriptNodeHolePluggable pSetVarValue = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    // Unlike DefineLocalVariable, an assignment always needs a right-hand side, so
                    // an unplugged hole 1 writes "nil", as in "x=nil".
                    sCode += pSetVarValue.NodeId != uint.MaxValue ? pSetVarValue.SerializeToLua(_script, _uiScriptAPIVersion) : "nil";
                    break;
                case ScriptNodeType.GetValue:
                    // The stored name from hole 0 is the whole expression, written as stored.
                    sCode += (string)Data.HoleValues[0];
                    break;

                // Misc
                case ScriptNodeType.StringValue:
                    // String values are passed through ToLuaString rather than written raw as
                    // variable and loop names are.
                    sCode += ((string)Data.HoleValues[0]).ToLuaString();
                    break;
                case ScriptNodeType.NumberValue:
                    // InvariantCulture fixes the decimal separator to a period whatever the
                    // machine's regional settings. So 1.5 is written "1.5", never "1,5", which
                    // inside an argument list Lua would read as two separate values.
                    sCode += ((double)Data.HoleValues[0]).ToString(CultureInfo.InvariantCulture);
                    break;
                case ScriptNodeType.BooleanValue:
                    // C# bool.ToString gives "True" and "False", which Lua does not accept as
                    // literals, so the lowercase words are written explicitly.
                    sCode += (bool)Data.HoleValues[0] ? "true" : "false";
                    break;
                case ScriptNodeType.NilValue:
                    sCode += "nil";
                    break;

                // Math
                // Operators
                case ScriptNodeType.BigFourOp:
                    // This has the same shape as BooleanOp: the operator text from hole 0 goes
                    // between two operands inside parentheses, as in "(a + b)". The parentheses
                    // keep the visual nesting, so (a + b) plugged into a multiplication stays
                    // grouped.
                    string bigFourOp = (string)Data.HoleValues[0];
                    ScriptNodeHolePluggable pBigFourA = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    ScriptNodeHolePluggable pBigFourB = (ScriptNodeHolePluggable)Data.HoleValues[2];
                    sCode = sCode + "(" + pBigFourA.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + " " + bigFourOp + " ";
                    sCode = sCode + pBigFourB.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.Concatenate:
                    ScriptNodeHolePluggable pConcatenateA = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHolePluggable pConcatenateB = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    sCode = sCode + "(" + pConcatenateA.SerializeToLua(_script, _uiScriptAPIVersion);
                    // Lua's concatenation operator, with the whole expression in parentheses: "(a
                    // .. b)".
                    sCode += " .. ";
                    sCode = sCode + pConcatenateB.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.Compare:
                    // The comparison operator text from hole 0 is written as stored between the
                    // two operands, and the result is parenthesized like the other binary
                    // operators.
                    string comparisonOp = (string)Data.HoleValues[0];
                    ScriptNodeHolePluggable pComparisonA = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    ScriptNodeHolePluggable pComparisonB = (ScriptNodeHolePluggable)Data.HoleValues[2];
                    sCode = sCode + "(" + pComparisonA.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + " " + comparisonOp + " ";
                    sCode = sCode + pComparisonB.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;

                // Functions
                case ScriptNodeType.MathAbs:
                    ScriptNodeHoleNumber pAbsValue = (ScriptNodeHoleNumber)Data.HoleValues[0];
                    // The argument text comes from the number hole's own SerializeToLua, like
                    // every ScriptNodeHoleNumber argument below.
                    sCode = sCode + "math.abs(" + pAbsValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.MathRoundFloorCeil:
                    // The function name comes from hole 0 and is appended after "math.", so a
                    // stored "floor" gives "math.floor(x)".
                    string rounding = (string)Data.HoleValues[0];
                    ScriptNodeHoleNumber pRoundingValue = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    sCode += "math." + rounding + "(" + pRoundingValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.MathMinMax:
                    // A true flag in hole 0 gives math.max and false gives math.min. The flag is a
                    // raw bool read while the script is generated, so it fixes the function name
                    // in the output.
                    bool bMinMaxVal = (bool)Data.HoleValues[0];
                    ScriptNodeHoleNumber pMinMaxA = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    ScriptNodeHoleNumber pMinMaxB = (ScriptNodeHoleNumber)Data.HoleValues[2];
                    sCode = sCode + (bMinMaxVal ? "math.max(" : "math.min(");
                    sCode = sCode + pMinMaxA.SerializeToLua(_script, _uiScriptAPIVersion) + "," + pMinMaxB.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.MathClamp:
                    ScriptNodeHoleNumber pMinValue = (ScriptNodeHoleNumber)Data.HoleValues[0];
                    ScriptNodeHoleNumber pMaxValue = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    ScriptNodeHoleNumber pValue = (ScriptNodeHoleNumber)Data.HoleValues[2];
                    // Arguments are written in hole order, min, max, then the value: for example
                    // "math.clamp(0,1,x)".
                    sCode = sCode + "math.clamp(" + pMinValue.SerializeToLua(_script, _uiScriptAPIVersion) + ","
                        + pMaxValue.SerializeToLua(_script, _uiScriptAPIVersion) + ","
                        + pValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.MathRandomFloat:
                    ScriptNodeHoleNumber pRandomFloatMin = (ScriptNodeHoleNumber)Data.HoleValues[0];
                    ScriptNodeHoleNumber pRandomFloatMax = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    // The float case calls "math.randomf". The integer case below calls the
                    // standard "math.random" with the same min-then-max argument order.
                    sCode += "math.randomf(";
                    sCode = sCode + pRandomFloatMin.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode += pRandomFloatMax.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.MathRandomInt:
                    ScriptNodeHoleNumber pRandomIntMin = (ScriptNodeHoleNumber)Data.HoleValues[0];
                    ScriptNodeHoleNumber pRandomIntMax = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    sCode += "math.random(";
                    sCode = sCode + pRandomIntMin.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode += pRandomIntMax.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.MathCosSinTan:
                    // The function name is taken from hole 0 and written after "math.", followed
                    // by the number from hole 1 in parentheses.
                    string cosSinTan = (string)Data.HoleValues[0];
                    ScriptNodeHoleNumber pCosSinTanValue = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    sCode += "math." + cosSinTan + "(";
                    sCode = sCode + pCosSinTanValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.MathAtan2:
                    ScriptNodeHoleNumber pAtan2X = (ScriptNodeHoleNumber)Data.HoleValues[0];
                    ScriptNodeHoleNumber pAtan2Y = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    // A two-argument math.atan call, with hole 0 written first and hole 1 second.
                    sCode += "math.atan(";
                    sCode = sCode + pAtan2X.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode += pAtan2Y.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.MathDegreesRadians:
                    // The conversion function name comes from hole 0 and is written after "math.",
                    // with the number from hole 1 as its only argument.
                    string toDegreesRadians = (string)Data.HoleValues[0];
                    ScriptNodeHoleNumber pRadiansDegreesValue = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    sCode += "math." + toDegreesRadians + "(";
                    sCode = sCode + pRadiansDegreesValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;

                // Vector3
                // Functions
                case ScriptNodeType.Vector3New:
                    ScriptNodeHoleNumber pVector3NewX = (ScriptNodeHoleNumber)Data.HoleValues[0];
                    ScriptNodeHoleNumber pVector3NewY = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    ScriptNodeHoleNumber pVector3NewZ = (ScriptNodeHoleNumber)Data.HoleValues[2];
                    // Vector3:New is a colon call, so the Vector3 table itself is passed as the
                    // first argument. The three components follow in hole order 0, 1, 2.
                    sCode += "Vector3:New(";
                    sCode = sCode + pVector3NewX.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode = sCode + pVector3NewY.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode += pVector3NewZ.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.Vector3NewSingle:
                    ScriptNodeHoleNumber pVector3NewSingleValue = (ScriptNodeHoleNumber)Data.HoleValues[0];
                    sCode += "Vector3:New(";
                    // A single-argument Vector3:New gets one value for all three components.
                    sCode += pVector3NewSingleValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.Vector3Length:
                    // Hole 0 is the vector and hole 1 is a raw flag read while the script is
                    // generated.
                    ScriptNodeHoleVector3 pVector3LengthVector = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    bool bVector3LengthSquared = (bool)Data.HoleValues[1];
                    // A true flag selects ":LengthSquared()", and false selects ":Length()".
                    sCode = sCode + pVector3LengthVector.SerializeToLua(_script, _uiScriptAPIVersion) + (bVector3LengthSquared ? ":LengthSquared()" : ":Length()");
                    break;
                case ScriptNodeType.Vector3Distance:
                    ScriptNodeHoleVector3 pVector3DistanceA = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    ScriptNodeHoleVector3 pVector3DistanceB = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    // Distance is a dot call on the Vector3 table with both vectors as arguments.
                    // Length, Normalize and Normalized are instead colon calls on the vector value
                    // itself.
                    sCode = sCode + "Vector3.Distance(" + pVector3DistanceA.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ",";
                    sCode = sCode + pVector3DistanceB.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.Vector3Normalize:
                    ScriptNodeHoleVector3 pVector3NormalizeVector = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    // Normalize and Normalized are separate node types and produce different
                    // method names, ":Normalize()" and ":Normalized()".
                    sCode = sCode + pVector3NormalizeVector.SerializeToLua(_script, _uiScriptAPIVersion) + ":Normalize()";
                    break;
                case ScriptNodeType.Vector3Normalized:
                    ScriptNodeHoleVector3 pVector3NormalizedVector = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    sCode = sCode + pVector3NormalizedVector.SerializeToLua(_script, _uiScriptAPIVersion) + ":Normalized()";
                    break;
                case ScriptNodeType.Vector3Interpolation:
                    // The arguments are written as vector A, vector B, then the number from hole
                    // 2, even though the function name comes from hole 3.
                    ScriptNodeHoleVector3 pVector3InterpA = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    ScriptNodeHoleVector3 pVector3InterpB = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    ScriptNodeHoleNumber pVector3InterpTime = (ScriptNodeHoleNumber)Data.HoleValues[2];
                    // The fourth hole names the Vector3 interpolation function, Lerp or Slerp. It
                    // is written between "Vector3." and the argument list.
                    string pVector3InterpMethod = (string)Data.HoleValues[3];
                    sCode += "Vector3.";
                    sCode = sCode + pVector3InterpMethod + "(";
                    sCode = sCode + pVector3InterpA.SerializeToLua(_script, _uiScriptAPIVersion) + "," + pVector3InterpB.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode = sCode + pVector3InterpTime.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.Vector3Cross:
                    ScriptNodeHoleVector3 pVector3CrossA = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    ScriptNodeHoleVector3 pVector3CrossB = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    // Cross, Dot and AngleBetween share one form: a dot call on Vector3 with two
                    // vector arguments in hole order.
                    sCode = sCode + "Vector3.Cross(" + pVector3CrossA.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode = sCode + pVector3CrossB.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.Vector3Dot:
                    ScriptNodeHoleVector3 pVector3DotA = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    ScriptNodeHoleVector3 pVector3DotB = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    sCode = sCode + "Vector3.Dot(" + pVector3DotA.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode = sCode + pVector3DotB.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.Vector3Angle:
                    ScriptNodeHoleVector3 pVector3AngleA = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    ScriptNodeHoleVector3 pVector3AngleB = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    sCode = sCode + "Vector3.AngleBetween(" + pVector3AngleA.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode = sCode + pVector3AngleB.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.Vector3Transform:
                    ScriptNodeHoleVector3 pVector3TranformVector = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    ScriptNodeHoleQuaternion pVector3TransformQuaternion = (ScriptNodeHoleQuaternion)Data.HoleValues[1];
                    // The vector from hole 0 comes first and the quaternion from hole 1 second.
                    sCode = sCode + "Vector3.Transform(" + pVector3TranformVector.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode = sCode + pVector3TransformQuaternion.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;

                // Ray
                case ScriptNodeType.RayNew:
                    // Ray:New takes the vector in hole 0 first and the vector in hole 1 second.
                    ScriptNodeHoleVector3 rayNewFrom = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    ScriptNodeHoleVector3 rayNewDirection = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    sCode += "Ray:New(";
                    sCode = sCode + rayNewFrom.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode = sCode + rayNewDirection.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.RayIntersects:
                    ScriptNodeHolePluggable pRayIntersectsRay = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    bool bRayIntersectsDistance = (bool)Data.HoleValues[1];
                    string rayIntersectsMethod = (string)Data.HoleValues[2];
                    ScriptNodeHolePluggable pRayIntersectsObject = (ScriptNodeHolePluggable)Data.HoleValues[3];
                    // The method from the hole, such as "IntersectsPlane", gives the distance or nil.
                    // When the flag is set, that distance is the value; otherwise whether there is
                    // one. For example, "(ray:IntersectsPlane(plane) ~= nil)".
                    if (bRayIntersectsDistance)
                    {
                        sCode = sCode + pRayIntersectsRay.SerializeToLua(_script, _uiScriptAPIVersion) + ":" + rayIntersectsMethod + "(";
                    }
                    else
                    {
                        // When only a yes or no answer is wanted, an outer parenthesis opens here
                        // and is closed after the "~= nil" comparison, so the whole test stays one
                        // unit when spliced into another node.
                        sCode = sCode + "(" + pRayIntersectsRay.SerializeToLua(_script, _uiScriptAPIVersion) + ":" + rayIntersectsMethod + "(";
                    }
                    // This one ternary closes both forms: distance mode ends the call with ")",
                    // and test mode ends it with ") ~= nil)".
                    sCode = sCode + pRayIntersectsObject.SerializeToLua(_script, _uiScriptAPIVersion) + (bRayIntersectsDistance ? ")" : ") ~= nil)");
                    break;

                // Plane
                case ScriptNodeType.PlaneNew:
                    ScriptNodeHoleVector3 planeNewVector = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    ScriptNodeHoleNumber planeNewD = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    // The vector from hole 0 and the number from hole 1 are written as the two
                    // arguments to Plane:New.
                    sCode += "Plane:New(";
                    sCode = sCode + planeNewVector.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode = sCode + planeNewD.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;

                // Quaternion
                case ScriptNodeType.QuaternionFromAxisAngle:
                    ScriptNodeHoleVector3 quaternionAngleAxis = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    ScriptNodeHoleNumber quaternionAngle = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    // The axis vector from hole 0 comes first and the angle number from hole 1
                    // second.
                    sCode += "Quaternion:FromAxisAngle(";
                    sCode = sCode + quaternionAngleAxis.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode = sCode + quaternionAngle.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.QuaternionSlerp:
                    ScriptNodeHoleQuaternion quaternionSlerpA = (ScriptNodeHoleQuaternion)Data.HoleValues[0];
                    ScriptNodeHoleQuaternion quaternionSlerpB = (ScriptNodeHoleQuaternion)Data.HoleValues[1];
                    ScriptNodeHoleNumber quaternionSlerpT = (ScriptNodeHoleNumber)Data.HoleValues[2];
                    // Slerp is a dot call taking two quaternions and then the number from hole 2.
                    sCode += "Quaternion.Slerp(";
                    sCode = sCode + quaternionSlerpA.SerializeToLua(_script, _uiScriptAPIVersion) + "," + quaternionSlerpB.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode = sCode + quaternionSlerpT.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;

                // Debug
                case ScriptNodeType.Print:
                    ScriptNodeHolePluggable pMessageValue = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    // print receives the expression plugged into hole 0 as its only argument.
                    sCode += "print(";
                    sCode += pMessageValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;

                // Craft Studio
                case ScriptNodeType.FindAsset:
                    // Hole 0 and hole 1 are both string holes, emitted through
                    // ScriptNodeHoleString.SerializeToLua and separated by a comma.
                    sCode += "TX.FindAsset(";
                    sCode += ((ScriptNodeHoleString)Data.HoleValues[0]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ",";
                    sCode += ((ScriptNodeHoleString)Data.HoleValues[1]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.LoadScene:
                    sCode += "TX.LoadScene(";
                    sCode += ((ScriptNodeHolePluggable)Data.HoleValues[0]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.AppendScene:
                     // The two pluggable holes become the two arguments, in hole order.
                     sCode += "TX.AppendScene(";
                    sCode += ((ScriptNodeHolePluggable)Data.HoleValues[0]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ",";
                    sCode += ((ScriptNodeHolePluggable)Data.HoleValues[1]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.Instantiate:
                    // Unlike CreateGameObject, all three arguments are always written, whether or
                    // not the pluggable holes are plugged.
                    sCode += "TX.Instantiate(";
                    sCode += ((ScriptNodeHoleString)Data.HoleValues[0]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ",";
                    sCode += ((ScriptNodeHolePluggable)Data.HoleValues[1]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ",";
                    sCode += ((ScriptNodeHolePluggable)Data.HoleValues[2]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.FindGameObject:
                    ScriptNodeHoleString pFindGameObjectPath = (ScriptNodeHoleString)Data.HoleValues[0];
                    sCode += "TX.FindGameObject(";
                    sCode += pFindGameObjectPath.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.CreateGameObject:
                    ScriptNodeHoleString pCreateGameObjectName = (ScriptNodeHoleString)Data.HoleValues[0];
                    ScriptNodeHolePluggable pCreateGameObjectPrefab = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    // The name from hole 0 comes first; the prefab, when present, becomes the
                    // second argument.
                    sCode += "TX.CreateGameObject(";
                    sCode += pCreateGameObjectName.SerializeToLua(_script, _uiScriptAPIVersion);
                    // The prefab argument is optional. When the hole is unplugged, only the name
                    // is passed, for example "TX.CreateGameObject("Name")".
                    if (pCreateGameObjectPrefab.NodeId != uint.MaxValue)
                    {
                        sCode = sCode + "," + pCreateGameObjectPrefab.SerializeToLua(_script, _uiScriptAPIVersion);
                    }
                    sCode += ")";
                    break;
                case ScriptNodeType.Destroy:
                    ScriptNodeHolePluggable pDestroyGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    // The game object expression from hole 0 is the sole argument.
                    sCode = sCode + "TX.Destroy(" + pDestroyGameObject.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.Exit:
                    // Exit has no holes and writes a call with no arguments.
                    sCode += "TX.Exit()";
                    break;

                // Input
                case ScriptNodeType.InputGetAxisValue:
                    // The axis and button nodes each take one string hole as their only argument.
                    sCode += "TX.GetAxis(";
                    sCode += ((ScriptNodeHoleString)Data.HoleValues[0]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.InputIsButtonDown:
                    sCode += "TX.IsButtonDown(";
                    sCode += ((ScriptNodeHoleString)Data.HoleValues[0]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.InputWasButtonJustPressed:
                    sCode += "TX.WasButtonJustPressed(";
                    sCode += ((ScriptNodeHoleString)Data.HoleValues[0]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.InputWasButtonJustReleased:
                    sCode += "TX.WasButtonJustReleased(";
                    sCode += ((ScriptNodeHoleString)Data.HoleValues[0]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.InputSetMouseVisible:
                    ScriptNodeHoleBoolean pInputSetMouseVisibleVisibility = (ScriptNodeHoleBoolean)Data.HoleValues[0];
                    // Visibility is a ScriptNodeHoleBoolean emitted as argument text. The lock and
                    // delta nodes below instead read raw flags that fix the method name while the
                    // script is generated.
                    sCode = sCode + "TX.SetMouseVisible(" + pInputSetMouseVisibleVisibility.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.InputLockOrUnlockMouse:
                    bool bInputLockMouseCenterScreen = (bool)Data.HoleValues[0];
                    // A true flag emits "TX.LockMouse()", and false emits "TX.UnlockMouse()".
                    sCode = sCode + "TX." + (bInputLockMouseCenterScreen ? "LockMouse()" : "UnlockMouse()");
                    break;
                case ScriptNodeType.InputGetMousePositionOrDelta:
                    bool bInputGetMousePositionDelta = (bool)Data.HoleValues[0];
                    // A true flag emits "TX.GetMouseDelta()", and false emits
                    // "TX.GetMousePosition()".
                    sCode = sCode + "TX." + (bInputGetMousePositionDelta ? "GetMouseDelta()" : "GetMousePosition()");
                    break;

                // Screen
                case ScriptNodeType.ScreenGetSize:
                    // GetSize writes a call with no holes and no arguments.
                    sCode += "TX.GetSize()";
                    break;
                case ScriptNodeType.ScreenSetSize:
                    ScriptNodeHoleNumber pScreenWidth = (ScriptNodeHoleNumber)Data.HoleValues[0];
                    ScriptNodeHoleNumber pScreenHeight = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    // Width comes from hole 0 and height from hole 1.
                    sCode += "TX.SetSize(";
                    sCode = sCode + pScreenWidth.SerializeToLua(_script, _uiScriptAPIVersion) + ",";
                    sCode += pScreenHeight.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.ScreenSetResizable:
                    ScriptNodeHoleBoolean pScreenSetResizableResizable = (ScriptNodeHoleBoolean)Data.HoleValues[0];
                    sCode = sCode + "TX.SetResizable(" + pScreenSetResizableResizable.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;

                // Audio
                case ScriptNodeType.AudioSetMasterVolume:
                    ScriptNodeHoleNumber pAudioSetMasterVolumeVolume = (ScriptNodeHoleNumber)Data.HoleValues[0];
                    // The volume comes from number hole 0.
                    sCode = sCode + "TX.SetMasterVolume(" + pAudioSetMasterVolumeVolume.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.SoundPlay:
                    ScriptNodeHolePluggable pSoundPlayAsset = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    // SoundPlay and SoundInstancePlay produce the same ":Play()" text. They differ
                    // only in the node type and in what is plugged into hole 0.
                    sCode = sCode + pSoundPlayAsset.SerializeToLua(_script, _uiScriptAPIVersion) + ":Play()";
                    break;
                case ScriptNodeType.SoundCreateInstance:
                    ScriptNodeHolePluggable pSoundCreateInstanceAsset = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    // Sound instance methods are colon calls on the expression in hole 0. The
                    // setters below add their second hole as the only argument.
                    sCode = sCode + pSoundCreateInstanceAsset.SerializeToLua(_script, _uiScriptAPIVersion) + ":CreateInstance()";
                    break;
                case ScriptNodeType.SoundInstancePlay:
                    ScriptNodeHolePluggable pSoundInstancePlayInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pSoundInstancePlayInstance.SerializeToLua(_script, _uiScriptAPIVersion) + ":Play()";
                    break;
                case ScriptNodeType.SoundInstanceStop:
                    ScriptNodeHolePluggable pSoundInstanceStopInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pSoundInstanceStopInstance.SerializeToLua(_script, _uiScriptAPIVersion) + ":Stop()";
                    break;
                case ScriptNodeType.SoundInstancePause:
                    ScriptNodeHolePluggable pSoundInstancePauseInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pSoundInstancePauseInstance.SerializeToLua(_script, _uiScriptAPIVersion) + ":Pause()";
                    break;
                case ScriptNodeType.SoundInstanceResume:
                    ScriptNodeHolePluggable pSoundInstanceResumeInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pSoundInstanceResumeInstance.SerializeToLua(_script, _uiScriptAPIVersion) + ":Resume()";
                    break;
                case ScriptNodeType.SoundInstanceGetState:
                    ScriptNodeHolePluggable pSoundInstanceGetStateInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pSoundInstanceGetStateInstance.SerializeToLua(_script, _uiScriptAPIVersion) + ":GetState()";
                    break;
                case ScriptNodeType.SoundInstanceSetLoop:
                    ScriptNodeHolePluggable pSoundInstanceSetLoopInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleBoolean pSoundInstanceSetLoopLoop = (ScriptNodeHoleBoolean)Data.HoleValues[1];
                    sCode += pSoundInstanceSetLoopInstance.SerializeToLua(_script, _uiScriptAPIVersion);
                    // The loop setting is a ScriptNodeHoleBoolean emitted as the argument.
                    sCode = sCode + ":SetLoop(" + pSoundInstanceSetLoopLoop.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.SoundInstanceGetLoop:
                    ScriptNodeHolePluggable pSoundInstanceGetLoopInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pSoundInstanceGetLoopInstance.SerializeToLua(_script, _uiScriptAPIVersion) + ":GetLoop()";
                    break;
                case ScriptNodeType.SoundInstanceSetVolume:
                    ScriptNodeHolePluggable pSoundInstanceSetVolumeInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pSoundInstanceSetVolumeVolume = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    sCode += pSoundInstanceSetVolumeInstance.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + ":SetVolume(" + pSoundInstanceSetVolumeVolume.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.SoundInstanceGetVolume:
                    ScriptNodeHolePluggable pSoundInstanceGetVolumeInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pSoundInstanceGetVolumeInstance.SerializeToLua(_script, _uiScriptAPIVersion) + ":GetVolume()";
                    break;
                case ScriptNodeType.SoundInstanceSetPitch:
                    ScriptNodeHolePluggable pSoundInstanceSetPitchInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pSoundInstanceSetPitchPitch = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    sCode += pSoundInstanceSetPitchInstance.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + ":SetPitch(" + pSoundInstanceSetPitchPitch.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.SoundInstanceGetPitch:
                    ScriptNodeHolePluggable pSoundInstanceGetPitchInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pSoundInstanceGetPitchInstance.SerializeToLua(_script, _uiScriptAPIVersion) + ":GetPitch()";
                    break;
                case ScriptNodeType.SoundInstanceSetPan:
                    ScriptNodeHolePluggable pSoundInstanceSetPanInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pSoundInstanceSetPanValue = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    sCode += pSoundInstanceSetPanInstance.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + ":SetPan(" + pSoundInstanceSetPanValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.SoundInstanceGetPan:
                    ScriptNodeHolePluggable pSoundInstanceGetPanInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pSoundInstanceGetPanInstance.SerializeToLua(_script, _uiScriptAPIVersion) + ":GetPan()";
                    break;

                // Physics
                case ScriptNodeType.PhysicsSetGravity:
                    ScriptNodeHoleVector3 pPhysicsSetGravityValue = (ScriptNodeHoleVector3)Data.HoleValues[0];
                    // The gravity vector comes from hole 0.
                    sCode = sCode + "TX.SetGravity(" + pPhysicsSetGravityValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.PhysicsApplyForceOrImpulse:
                    ScriptNodeHolePluggable pPhysicsApplyForceGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    bool bPhysicsApplyForceImpulse = (bool)Data.HoleValues[1];
                    ScriptNodeHoleVector3 pPhysicsApplyForceValue = (ScriptNodeHoleVector3)Data.HoleValues[2];
                    // Hole 1 is a raw flag: true gives ":ApplyImpulse(" and false gives
                    // ":ApplyForce(". The game object from hole 0 precedes the method, and the
                    // vector from hole 2 is its argument.
                    string pPhysicsApplyForceMethod = bPhysicsApplyForceImpulse ? ":ApplyImpulse(" : ":ApplyForce(";
                    sCode = sCode + pPhysicsApplyForceGameObject.SerializeToLua(_script, _uiScriptAPIVersion) + pPhysicsApplyForceMethod;
                    sCode += pPhysicsApplyForceValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.PhysicsTeleport:
                    ScriptNodeHolePluggable pPhysicsTeleportGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleVector3 pPhysicsTeleportPosition = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    // Teleport takes the position vector from hole 1.
                    sCode = sCode + pPhysicsTeleportGameObject.SerializeToLua(_script, _uiScriptAPIVersion) + ":Teleport(";
                    sCode += pPhysicsTeleportPosition.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.PhysicsGetLinearVelocity:
                    ScriptNodeHolePluggable pPhysicsGetLinearVelocityGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pPhysicsGetLinearVelocityGameObject.SerializeToLua(_script, _uiScriptAPIVersion) + ":GetLinearVelocity()";
                    break;

                // Game Objects
                case ScriptNodeType.GameObjectGetName:
                    ScriptNodeHolePluggable pGetNameGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    // Game object methods follow one form: the object expression from hole 0, then
                    // a colon call, with any argument coming from hole 1.
                    sCode += pGetNameGameObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":GetName()";
                    break;
                case ScriptNodeType.GameObjectSetName:
                    ScriptNodeHolePluggable pSetNameGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleString pSetNameValue = (ScriptNodeHoleString)Data.HoleValues[1];
                    sCode += pSetNameGameObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + ":SetName(" + pSetNameValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.GameObjectGetParent:
                    ScriptNodeHolePluggable pGetParentGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pGetParentGameObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":GetParent()";
                    break;
                case ScriptNodeType.GameObjectSetParent:
                    ScriptNodeHolePluggable pSetParentGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHolePluggable pSetParentValue = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    sCode += pSetParentGameObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    // The new parent expression from pluggable hole 1 is the only argument.
                    sCode = sCode + ":SetParent(" + pSetParentValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.GameObjectFindChild:
                    ScriptNodeHolePluggable pFindChildGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleString pFindChildName = (ScriptNodeHoleString)Data.HoleValues[1];
                    sCode += pFindChildGameObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + ":FindChild(" + pFindChildName.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.GameObjectGetChildren:
                    ScriptNodeHolePluggable pGetChildrenGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pGetChildrenGameObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":GetChildren()";
                    break;
                case ScriptNodeType.GameObjectGetComponent:
                    ScriptNodeHolePluggable pGetComponentGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pGetComponentGameObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":GetComponent(";
                    // The component argument comes from string hole 1; CreateComponent below uses
                    // the same layout.
                    sCode += ((ScriptNodeHoleString)Data.HoleValues[1]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.GameObjectCreateComponent:
                    ScriptNodeHolePluggable pCreateComponentGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pCreateComponentGameObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":CreateComponent(";
                    sCode += ((ScriptNodeHoleString)Data.HoleValues[1]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.GameObjectGetScriptedBehavior:
                    ScriptNodeHolePluggable pGetScriptGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pGetScriptGameObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    // Script API version 4 and later fetch a scripted behavior by its script asset
                    // through ":GetScriptedBehavior(". Earlier versions name that lookup
                    // ":GetScriptedComponent(".
                    if (_uiScriptAPIVersion >= 4)
                    {
                        sCode += ":GetScriptedBehavior(";
                    }
                    else
                    {
                        sCode += ":GetScriptedComponent(";
                    }
                    // In either API version, the expression from pluggable hole 1 is the only
                    // argument.
                    sCode += ((ScriptNodeHolePluggable)Data.HoleValues[1]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.GameObjectCreateScriptedBehavior:
                    ScriptNodeHolePluggable pCreateScriptGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pCreateScriptGameObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    // Creation writes ":CreateScriptedBehavior(" for every API version, unlike the
                    // getter above.
                    sCode += ":CreateScriptedBehavior(";
                    sCode += ((ScriptNodeHolePluggable)Data.HoleValues[1]).SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.GameObjectSendMessage:
                    ScriptNodeHolePluggable pSendMessageGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    string sMessageName = (string)Data.HoleValues[1];
                    sCode += pSendMessageGameObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    // The message name is a raw string from hole 1 passed through ToLuaString, as
                    // StringValue does. The second argument comes from pluggable hole 2.
                    sCode = sCode + ":SendMessage(" + sMessageName.ToLuaString() + ","
                        + ((ScriptNodeHolePluggable)Data.HoleValues[2]).SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;

                // Transforms
                case ScriptNodeType.TransformSetPosition:
                    ScriptNodeHolePluggable pTransformSetPositionTransform = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    // The object is written first and the method name after it, so the three holes
                    // are read out of order: 0 for the object, 1 for the value and 2 for the flag.
                    sCode = sCode + pTransformSetPositionTransform.SerializeToLua(_script, _uiScriptAPIVersion);
                    ScriptNodeHoleVector3 pTransformSetPositionPosition = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    bool bSetPosLocal = (bool)Data.HoleValues[2];
                    // A true flag adds "Local" to the name, for example ":SetLocalPosition("
                    // instead of ":SetPosition(".
                    string localpos = bSetPosLocal ? "Local" : string.Empty;
                    // For example, a false flag gives ":SetPosition(v)" and a true flag gives
                    // ":SetLocalPosition(v)".
                    sCode = sCode + ":Set" + localpos +"Position(";
                    sCode += pTransformSetPositionPosition.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.TransformSetOrientation:
                    ScriptNodeHolePluggable pTransformSetOrientationTransform = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pTransformSetOrientationTransform.SerializeToLua(_script, _uiScriptAPIVersion);
                    ScriptNodeHoleQuaternion pTransformSetOrientationOrientation = (ScriptNodeHoleQuaternion)Data.HoleValues[1];
                    bool bSetOrientationLocal = (bool)Data.HoleValues[2];
                    // "Local" follows the same rule for orientation setters.
                    string localori = bSetOrientationLocal ? "Local" : string.Empty;
                    sCode = sCode + ":Set" + localori + "Orientation(";
                    sCode += pTransformSetOrientationOrientation.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.TransformSetEulerAngles:
                    ScriptNodeHolePluggable pTransformSetEulerAnglesTransform = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pTransformSetEulerAnglesTransform.SerializeToLua(_script, _uiScriptAPIVersion);
                    ScriptNodeHoleVector3 pTransformSetEulerAnglesEulerAngles = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    bool bSetEulerAnglesLocal = (bool)Data.HoleValues[2];
                    // "Local" follows the same rule for euler angle setters.
                    string localang = bSetEulerAnglesLocal ? "Local" : string.Empty;
                    sCode = sCode + ":Set" + localang + "EulerAngles(";
                    sCode += pTransformSetEulerAnglesEulerAngles.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.TransformSetLocalScale:
                    ScriptNodeHolePluggable pTransformSetLocalScaleTransform = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pTransformSetLocalScaleTransform.SerializeToLua(_script, _uiScriptAPIVersion);
                    ScriptNodeHoleVector3 pTransformSetLocalScaleLocalScale = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    // Local scale has no flag, so it always writes ":SetLocalScale(".
                    sCode += ":SetLocalScale(";
                    sCode += pTransformSetLocalScaleLocalScale.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;

                case ScriptNodeType.TransformGetPosition:
                    ScriptNodeHolePluggable pTransformGetPositionTransform = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pTransformGetPositionTransform.SerializeToLua(_script, _uiScriptAPIVersion);
                    // Getters read the Local flag from hole 1 because they have no value hole.
                    bool bGetPosLocal = (bool)Data.HoleValues[1];
                    // A true flag reads the local position through ":GetLocalPosition()".
                    string getpos = bGetPosLocal ? "Local" : string.Empty;
                    sCode = sCode + ":Get" + getpos + "Position()";
                    break;
                case ScriptNodeType.TransformGetOrientation:
                    ScriptNodeHolePluggable pTransformGetOrientationTransform = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pTransformGetOrientationTransform.SerializeToLua(_script, _uiScriptAPIVersion);
                    bool bGetOrientationLocal = (bool)Data.HoleValues[1];
                    string getori = bGetOrientationLocal ? "Local" : string.Empty;
                    // A true flag gives ":GetLocalOrientation()" and false gives
                    // ":GetOrientation()".
                    sCode = sCode + ":Get" + getori + "Orientation()";
                    break;
                case ScriptNodeType.TransformGetEulerAngles:
                    ScriptNodeHolePluggable pTransformGetEulerAnglesTransform = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pTransformGetEulerAnglesTransform.SerializeToLua(_script, _uiScriptAPIVersion);
                    bool bGetEulerAnglesLocal = (bool)Data.HoleValues[1];
                    string geteulerangles = bGetEulerAnglesLocal ? "Local" : string.Empty;
                    sCode = sCode + ":Get" + geteulerangles + "EulerAngles()";
                    break;
                case ScriptNodeType.TransformGetLocalScale:
                    ScriptNodeHolePluggable pTransformGetLocalScaleTransform = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pTransformGetLocalScaleTransform.SerializeToLua(_script, _uiScriptAPIVersion);
                    // Local scale has no flag, so it always writes ":GetLocalScale()".
                    sCode = sCode + ":GetLocalScale()";
                    break;
                case ScriptNodeType.TransformMove:
                    ScriptNodeHolePluggable pMoveObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pMoveObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    // The space name comes from hole 2, while the vector comes from hole 1 and is
                    // written after the method name.
                    string sTranslationSpaceString = (string)Data.HoleValues[2];
                    // The "Default" translation space maps to ":Move(", and the other space names,
                    // "Oriented" and "Local", are added to the name: ":MoveOriented(".
                    if (sTranslationSpaceString == "Default")
                    {
                        sTranslationSpaceString = string.Empty;
                    }
                    // For example, "Default" gives ":Move(v)" and "Oriented" gives
                    // ":MoveOriented(v)".
                    sCode = sCode + ":Move" + sTranslationSpaceString + "(";
                    ScriptNodeHoleVector3 pTranslationValue = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    sCode += pTranslationValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.TransformRotate:
                    ScriptNodeHolePluggable pRotateObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pRotateObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    bool bIsLocal = (bool)Data.HoleValues[2];
                    // ":RotateLocal(" is chosen by the third hole. The rotation value is taken from
                    // the second hole: Euler angles, which from script API version 2 on go to
                    // RotateEulerAngles and RotateLocalEulerAngles (Rotate then takes a quaternion).
                    string sLocalString = bIsLocal ? "Local" : string.Empty;
                    string sEulerAnglesString = _uiScriptAPIVersion >= 2 ? "EulerAngles" : string.Empty;
                    // For example, version 1 with the local flag gives ":RotateLocal(v)". Version
                    // 2 without it gives ":RotateEulerAngles(v)", and version 2 with it gives
                    // ":RotateLocalEulerAngles(v)".
                    sCode = sCode + ":Rotate" + sLocalString + sEulerAnglesString + "(";
                    ScriptNodeHoleVector3 pRotationValue = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    sCode += pRotationValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.TransformRotateEulerAngles:
                    ScriptNodeHolePluggable pRotateEulerAnglesObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pRotateEulerAnglesObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    bool bEulerAnglesIsLocal = (bool)Data.HoleValues[2];
                    string sEulerAnglesLocalString = bEulerAnglesIsLocal ? "Local" : string.Empty;
                    // This node always writes "EulerAngles", whatever _uiScriptAPIVersion is, for
                    // example ":RotateLocalEulerAngles(v)".
                    sCode = sCode + ":Rotate" + sEulerAnglesLocalString + "EulerAngles(";
                    ScriptNodeHoleVector3 pEulerAnglesRotationValue = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    sCode += pEulerAnglesRotationValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.TransformLookAt:
                    ScriptNodeHolePluggable pLookAtObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode = sCode + pLookAtObject.SerializeToLua(_script, _uiScriptAPIVersion);
                    // LookAt takes the target position vector from hole 1.
                    sCode += ":LookAt(";
                    ScriptNodeHoleVector3 pLookAtPosition = (ScriptNodeHoleVector3)Data.HoleValues[1];
                    sCode += pLookAtPosition.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;

                // Cameras
                case ScriptNodeType.CameraSetProjectionMode:
                    ScriptNodeHolePluggable pSetCameraProjectionCamera = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHolePluggable pSetCameraProjectionMode = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    sCode += pSetCameraProjectionCamera.SerializeToLua(_script, _uiScriptAPIVersion);
                    // The camera comes from hole 0, and the mode expression from pluggable hole 1
                    // is the argument.
                    sCode = sCode + ":SetProjectionMode(" + pSetCameraProjectionMode.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.CameraProjectionMode:
                    // Hole 0 holds the mode name as a raw string; ToString on a string returns
                    // that same text.
                    string sProjectionMode = (string)Data.HoleValues[0];
                    // The projection mode name from the hole becomes a member of ProjectionMode.
                    sCode = sCode + "ProjectionMode." + sProjectionMode.ToString();
                    break;
                case ScriptNodeType.CameraSetFOV:
                    ScriptNodeHolePluggable pSetFOVCamera = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pSetFOVValue = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    sCode += pSetFOVCamera.SerializeToLua(_script, _uiScriptAPIVersion);
                    // The FOV value comes from number hole 1.
                    sCode = sCode + ":SetFOV(" + pSetFOVValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.CameraSetOrthographicScale:
                    ScriptNodeHolePluggable pSetOrthoScaleCamera = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pSetOrthoScaleValue = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    sCode += pSetOrthoScaleCamera.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + ":SetOrthographicScale(" + pSetOrthoScaleValue.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.CameraSetRenderViewportPosition:
                    ScriptNodeHolePluggable pSetRenderViewportPositionCamera = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pSetRenderViewportPositionX = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    ScriptNodeHoleNumber pSetRenderViewportPositionY = (ScriptNodeHoleNumber)Data.HoleValues[2];
                    sCode += pSetRenderViewportPositionCamera.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":SetRenderViewportPosition(";
                    // The x value from hole 1 comes before the y value from hole 2.
                    sCode = sCode + pSetRenderViewportPositionX.SerializeToLua(_script, _uiScriptAPIVersion) + "," + pSetRenderViewportPositionY.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.CameraSetRenderViewportSize:
                    ScriptNodeHolePluggable pSetRenderViewportSizeCamera = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pSetRenderViewportSizeWidth = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    ScriptNodeHoleNumber pSetRenderViewportSizeHeight = (ScriptNodeHoleNumber)Data.HoleValues[2];
                    sCode += pSetRenderViewportSizeCamera.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":SetRenderViewportSize(";
                    // The width from hole 1 comes before the height from hole 2.
                    sCode = sCode + pSetRenderViewportSizeWidth.SerializeToLua(_script, _uiScriptAPIVersion) + "," + pSetRenderViewportSizeHeight.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.CameraCreateRay:
                    ScriptNodeHolePluggable pScreenToRayCamera = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHolePluggable pScreenToRayValue = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    sCode += pScreenToRayCamera.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":CreateRay(";
                    // CreateRay takes the expression in pluggable hole 1 as its only argument.
                    sCode += pScreenToRayValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;

                // Rendering
                case ScriptNodeType.RendererSetOpacity:
                    ScriptNodeHolePluggable pSetOpacityRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pSetOpacityValue = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    // Renderer methods follow the game object form: the renderer from hole 0, then
                    // a colon call with any argument from hole 1.
                    sCode += pSetOpacityRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":SetOpacity(";
                    sCode += pSetOpacityValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.RendererGetOpacity:
                    ScriptNodeHolePluggable pGetOpacityRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pGetOpacityRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":GetOpacity()";
                    break;
                case ScriptNodeType.ModelRendererSetModel:
                    ScriptNodeHolePluggable pSetModelRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHolePluggable pSetModelValue = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    sCode += pSetModelRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    // The model expression from pluggable hole 1 is the argument; SetAnimation
                    // below has the same layout.
                    sCode += ":SetModel(";
                    sCode += pSetModelValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.ModelRendererGetModel:
                    ScriptNodeHolePluggable pGetModelRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pGetModelRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":GetModel()";
                    break;
                case ScriptNodeType.ModelRendererSetAnimation:
                    ScriptNodeHolePluggable pSetAnimationRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHolePluggable pSetAnimationValue = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    sCode += pSetAnimationRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":SetAnimation(";
                    sCode += pSetAnimationValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.ModelRendererGetAnimation:
                    ScriptNodeHolePluggable pGetAnimationRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pGetAnimationRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":GetAnimation()";
                    break;
                case ScriptNodeType.ModelRendererSetAnimationTime:
                    ScriptNodeHolePluggable pSetAnimationTimeRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pSetAnimationTimeValue = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    sCode += pSetAnimationTimeRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":SetAnimationTime(";
                    sCode += pSetAnimationTimeValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.ModelRendererStartAnimationPlayback:
                    ScriptNodeHolePluggable pStartPlaybackRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleBoolean pStartPlaybackLoop = (ScriptNodeHoleBoolean)Data.HoleValues[1];
                    sCode += pStartPlaybackRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":StartAnimationPlayback(";
                    // The loop argument is a ScriptNodeHoleBoolean emitted as text.
                    sCode += pStartPlaybackLoop.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.ModelRendererStopAnimationPlayback:
                    ScriptNodeHolePluggable pStopPlaybackRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pStopPlaybackRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":StopAnimationPlayback()";
                    break;
                case ScriptNodeType.ModelRendererIsAnimationPlaying:
                    ScriptNodeHolePluggable pIsAnimationPlayingRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pIsAnimationPlayingRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":IsAnimationPlaying()";
                    break;
                case ScriptNodeType.ModelRendererGetBlockTransform:
                    ScriptNodeHolePluggable pGetBlockTransform = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleString pGetBlockTransformGroupName = (ScriptNodeHoleString)Data.HoleValues[1];
                    sCode += pGetBlockTransform.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":GetBlockTransform(";
                    // The argument comes from string hole 1.
                    sCode += pGetBlockTransformGroupName.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.MapRendererSetMap:
                    ScriptNodeHolePluggable pSetMapMapRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHolePluggable pSetMapMapValue = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    sCode += pSetMapMapRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    // The map and tile set setters both take the expression in pluggable hole 1.
                    sCode += ":SetMap(";
                    sCode += pSetMapMapValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.MapRendererGetMap:
                    ScriptNodeHolePluggable pGetMapMapRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pGetMapMapRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":GetMap()";
                    break;
                case ScriptNodeType.MapRendererSetTileSet:
                    ScriptNodeHolePluggable pSetTileSetMapRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHolePluggable pSetTileSetTileSetValue = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    sCode += pSetTileSetMapRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":SetTileSet(";
                    sCode += pSetTileSetTileSetValue.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ")";
                    break;
                case ScriptNodeType.MapRendererGetTileSet:
                    ScriptNodeHolePluggable pGetTileSetMapRenderer = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    sCode += pGetTileSetMapRenderer.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode += ":GetTileSet()";
                    break;

                // Maps
                case ScriptNodeType.MapGetBlockIDAt:
                    ScriptNodeHolePluggable pGetBlockIDAtMap = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pGetBlockIDAtX = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    ScriptNodeHoleNumber pGetBlockIDAtY = (ScriptNodeHoleNumber)Data.HoleValues[2];
                    ScriptNodeHoleNumber pGetBlockIDAtZ = (ScriptNodeHoleNumber)Data.HoleValues[3];
                    // The map comes from hole 0, and the coordinates x, y and z come from number
                    // holes 1 to 3. GetBlockOrientationAt below uses the same layout.
                    sCode += pGetBlockIDAtMap.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + ":GetBlockIDAt(" + pGetBlockIDAtX.SerializeToLua(_script, _uiScriptAPIVersion) + ","
                        + pGetBlockIDAtY.SerializeToLua(_script, _uiScriptAPIVersion) + ","
                        + pGetBlockIDAtZ.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.MapGetBlockOrientationAt:
                    ScriptNodeHolePluggable pGetBlockOrientationAtMap = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pGetBlockOrientationAtX = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    ScriptNodeHoleNumber pGetBlockOrientationAtY = (ScriptNodeHoleNumber)Data.HoleValues[2];
                    ScriptNodeHoleNumber pGetBlockOrientationAtZ = (ScriptNodeHoleNumber)Data.HoleValues[3];
                    sCode += pGetBlockOrientationAtMap.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + ":GetBlockOrientationAt(" + pGetBlockOrientationAtX.SerializeToLua(_script, _uiScriptAPIVersion) + ","
                        + pGetBlockOrientationAtY.SerializeToLua(_script, _uiScriptAPIVersion) + ","
                        + pGetBlockOrientationAtZ.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
                case ScriptNodeType.MapSetBlockAt:
                    ScriptNodeHolePluggable pSetBlockAtMap = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pSetBlockAtX = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    ScriptNodeHoleNumber pSetBlockAtY = (ScriptNodeHoleNumber)Data.HoleValues[2];
                    ScriptNodeHoleNumber pSetBlockAtZ = (ScriptNodeHoleNumber)Data.HoleValues[3];
                    ScriptNodeHoleNumber pSetBlockAtId = (ScriptNodeHoleNumber)Data.HoleValues[4];
                    ScriptNodeHoleMapBlockOrientation pSetBlockAtOrientation = (ScriptNodeHoleMapBlockOrientation)Data.HoleValues[5];
                    // There are six holes, in order: map, x, y, z, block id and orientation. The
                    // orientation uses its own hole type, whose SerializeToLua supplies the text.
                    sCode += pSetBlockAtMap.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + ":SetBlockAt(" + pSetBlockAtX.SerializeToLua(_script, _uiScriptAPIVersion) + ","
                        + pSetBlockAtY.SerializeToLua(_script, _uiScriptAPIVersion) + ","
                        + pSetBlockAtZ.SerializeToLua(_script, _uiScriptAPIVersion) + ","
                        + pSetBlockAtId.SerializeToLua(_script, _uiScriptAPIVersion) + ","
                        + pSetBlockAtOrientation.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;

                case ScriptNodeType.MapBlockOrientation:
                    // Hole 0 stores the BlockOrientation value itself, not a hole object, so the
                    // text is fixed while the script is generated.
                    BlockOrientation pMapBlockOrientation = (BlockOrientation)Data.HoleValues[0];
                    // The enum member name is used directly as the Lua field name under
                    // BlockOrientation. Renaming a BlockOrientation member therefore changes
                    // the generated script.
                    sCode = sCode + "BlockOrientation." + pMapBlockOrientation.ToString();
                    break;

                // Tile Sets
                case ScriptNodeType.TileSetGetBlockTypeShape:
                    ScriptNodeHolePluggable pGetBlockTypeShapeTileSet = (ScriptNodeHolePluggable)Data.HoleValues[0];
                    ScriptNodeHoleNumber pGetBlockTypeShapeId = (ScriptNodeHoleNumber)Data.HoleValues[1];
                    // The tile set comes from hole 0 and the block id number from hole 1.
                    sCode += pGetBlockTypeShapeTileSet.SerializeToLua(_script, _uiScriptAPIVersion);
                    sCode = sCode + ":GetBlockTypeShape(" + pGetBlockTypeShapeId.SerializeToLua(_script, _uiScriptAPIVersion) + ")";
                    break;
            }

            // Every node type reaches this step, so any node with a DownNodeId pulls in the
            // following node, whether it is a statement or not. For statements this builds the
            // sequence of a block: each next node is joined by a newline at the same level. The
            // next node is produced by one more nested call, so a chain of n nodes recurses n
            // levels deep.
            if (DownNodeId != uint.MaxValue)
            {
                // For example, at level 1, nodes A then B give "    A\n    B". The next node works
                // out its own indentation prefix from the same level.
                sCode = sCode + "\n" + _script.NodesById[DownNodeId].SerializeToLua(_script, _iIndentationLevel, _uiScriptAPIVersion);
            }

            // No trailing newline is added here. Block cases append "\n" themselves before "end",
            // and the top-level caller decides how the text ends.
            return sCode;
        }
        #endregion
    }
}
