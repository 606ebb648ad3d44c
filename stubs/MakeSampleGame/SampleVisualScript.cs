// Part of the stand-in for the editor's export: the sample game's visual script, built node by node
// with the script-editing calls the editor makes (Script.CreateNode, AttachNode, AttachNodePiece and
// the script property calls). The runtime turns it into Lua with Script.SerializeToLua.
using System.Collections.Generic;
using System.Linq;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;

public static class SampleVisualScript
{
    /// <summary>
    /// Awake prints the object's name and zeroes a step count; Update counts, moves the object by
    /// Cross((0,1,0), (0,0,1)) × speed (a script property, 0.5) and, on the third step, prints a loop
    /// of two lines and the object's position. sample/visual.lua is the same written as text.
    /// </summary>
    public static Script Build(ushort id)
    {
        var script = new Script(id, true);
        ScriptNode awake = script.NodesById.Values.First(), update = script.NodesById.Values.Last();
        var speed = script.CreateScriptProperty();
        script.SetScriptPropertyName(speed.Id, "speed");
        script.SetScriptPropertyType(speed.Id, ScriptProperty.ScriptPropertyType.Number);
        script.SetScriptPropertyDefaultValue(speed.Id, false, 0.5, null);

        var print = Statement(script, awake, true, ScriptNodeType.Print, new ScriptNodeHolePluggable());
        var concatenate = Piece(script, print, 0, ScriptNodeType.Concatenate, new ScriptNodeHolePluggable(), new ScriptNodeHolePluggable());
        Piece(script, concatenate, 0, ScriptNodeType.StringValue, "Visual awake on ");
        Piece(script, Piece(script, concatenate, 1, ScriptNodeType.GameObjectGetName, new ScriptNodeHolePluggable()), 0, ScriptNodeType.GetValue, "self.gameObject");
        Piece(script, Statement(script, print, false, ScriptNodeType.SetValue, "self.steps", new ScriptNodeHolePluggable()), 1, ScriptNodeType.NumberValue, 0.0);

        var count = Statement(script, update, true, ScriptNodeType.SetValue, "self.steps", new ScriptNodeHolePluggable());
        var sum = Piece(script, count, 1, ScriptNodeType.BigFourOp, "+", new ScriptNodeHolePluggable(), new ScriptNodeHolePluggable());
        Piece(script, sum, 1, ScriptNodeType.GetValue, "self.steps");
        Piece(script, sum, 2, ScriptNodeType.NumberValue, 1.0);
        var move = Statement(script, count, false, ScriptNodeType.TransformMove, new ScriptNodeHolePluggable(), new ScriptNodeHoleVector3(), "Default");
        Piece(script, move, 0, ScriptNodeType.GetValue, "self.gameObject.transform");
        var product = Piece(script, move, 1, ScriptNodeType.BigFourOp, "*", new ScriptNodeHolePluggable(), new ScriptNodeHolePluggable());
        Piece(script, product, 1, ScriptNodeType.Vector3Cross, new ScriptNodeHoleVector3 { RawValue = Vector3.Up }, new ScriptNodeHoleVector3 { RawValue = Vector3.Backward });
        Piece(script, product, 2, ScriptNodeType.GetValue, "self.speed");
        var test = Statement(script, move, false, ScriptNodeType.If, new ScriptNodeHoleBoolean());
        var compare = Piece(script, test, 0, ScriptNodeType.Compare, "==", new ScriptNodeHolePluggable(), new ScriptNodeHolePluggable());
        Piece(script, compare, 1, ScriptNodeType.GetValue, "self.steps");
        Piece(script, compare, 2, ScriptNodeType.NumberValue, 3.0);
        var loop = Statement(script, test, true, ScriptNodeType.For, "i", new ScriptNodeHoleNumber { RawValue = 1 }, new ScriptNodeHoleNumber { RawValue = 2 });
        var line = Piece(script, Statement(script, loop, true, ScriptNodeType.Print, new ScriptNodeHolePluggable()), 0, ScriptNodeType.Concatenate, new ScriptNodeHolePluggable(), new ScriptNodeHolePluggable());
        Piece(script, line, 0, ScriptNodeType.StringValue, "Visual loop ");
        Piece(script, line, 1, ScriptNodeType.GetValue, "i");
        var position = Piece(script, Statement(script, loop, false, ScriptNodeType.Print, new ScriptNodeHolePluggable()), 0, ScriptNodeType.TransformGetPosition, new ScriptNodeHolePluggable(), false);
        Piece(script, position, 0, ScriptNodeType.GetValue, "self.gameObject.transform");
        return script;
    }

    /// <summary>A new node with these hole values, placed after the node above, or as its first child.</summary>
    public static ScriptNode Statement(Script script, ScriptNode up, bool asChild, ScriptNodeType type, params object[] holeValues)
    {
        var node = script.CreateNode(Point.Zero, new ScriptNodeData(type, holeValues.ToList()));
        script.AttachNode(node.NodeId, up.NodeId, asChild);
        return node;
    }

    /// <summary>A new node with these hole values, plugged into the given hole of the node above.</summary>
    public static ScriptNode Piece(Script script, ScriptNode up, byte holeIndex, ScriptNodeType type, params object[] holeValues)
    {
        var node = script.CreateNode(Point.Zero, new ScriptNodeData(type, holeValues.ToList()));
        script.AttachNodePiece(node.NodeId, up.NodeId, holeIndex);
        return node;
    }
}
