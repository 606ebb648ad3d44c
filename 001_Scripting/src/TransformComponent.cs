/*
 * Holds a game object's local position, orientation and scale, exposes them to Lua as "transform",
 * and converts between local and world space. A ParentNodeId of ushort.MaxValue marks a root
 * object. World getters compose the local transform with the parent's primary component, walking
 * up to the root, and world setters undo the parent's world transform to recover local values.
 */
using CraftStudio.Render;

using Microsoft.Xna.Framework;

sealed class TransformComponent : ScriptComponent
{
    public Vector3 Position;
    public Quaternion Orientation;
    public Vector3 Scale;

    public TransformComponent(GameObject node, CraftStudioCommon.ProjectData.Components.Transform component)
        : base(node)
    {
        this.GetGameObject().GetLuaObject()["transform"] = this.GetLuaTable();

        this.Position = component.Position;
        this.Orientation = component.Orientation;
        this.Scale = component.Scale;
    }

    public Matrix GetLocalMatrix()
    {
        // With XNA row vectors this scales first, then rotates, then translates.
        return Matrix.CreateScale(this.Scale) * Matrix.CreateFromQuaternion(this.Orientation) * Matrix.CreateTranslation(this.Position);
    }

    public Matrix GetWorldMatrix()
    {
        Matrix mat = this.GetLocalMatrix();
        if (this.GetGameObject().ParentNodeId != ushort.MaxValue)
        {
            // Recurses to the root, so each ancestor's world matrix is rebuilt on every call.
            mat = mat * this.GetGameObject().GetWorld().GetSceneTree().NodesById[this.GetGameObject().ParentNodeId].GetPrimaryComponent().GetWorldMatrix();
        }
        return mat;
    }

    public void SetWorldMatrix(Matrix matrix)
    {
        Vector3 scale;
        Quaternion rotation;
        Vector3 translation;
        matrix.Decompose(out scale, out rotation, out translation);
        // The local scale is what is left of the world scale once the parent's is taken out.
        Vector3 parentScale = Vector3.One;
        if (this.GetGameObject().ParentNodeId != ushort.MaxValue)
            this.GetGameObject().NodeTree.NodesById[this.GetGameObject().ParentNodeId].GetPrimaryComponent().GetWorldMatrix().Decompose(out parentScale, out _, out _);
        // Component-wise division: world scale (4, 4, 4) under a parent scale of (2, 2, 2) gives a
        // local scale of (2, 2, 2).
        this.Scale = scale / parentScale;
        this.SetWorldPosition(translation);
        this.SetWorldOrientation(rotation);
    }

    public Vector3 GetWorldPosition()
    {
        return GetWorldMatrix().Translation;
    }

    public void SetWorldPosition(Vector3 pos)
    {
        // Example: a parent whose world matrix is only a translation by (10, 0, 0) turns world
        // position (12, 0, 0) into local position (2, 0, 0).
        Matrix m = (this.GetGameObject().ParentNodeId != ushort.MaxValue) ? Matrix.Invert(this.GetGameObject().NodeTree.NodesById[this.GetGameObject().ParentNodeId].GetPrimaryComponent().GetWorldMatrix()) : Matrix.Identity;
        this.Position = (Matrix.CreateTranslation(pos) * m).Translation;
    }

    public Quaternion GetWorldOrientation()
    {
        return this.GetParentOrientation() * this.Orientation;
    }

    /// <summary>
    /// Multiplies in the orientations of every ancestor from the nearest upward, so the root ends
    /// up leftmost; parent scale and position are not included.
    /// </summary>
    private Quaternion GetParentOrientation()
    {
        Quaternion q = Quaternion.Identity;

        GameObject node = this.GetGameObject();
        while (node.ParentNodeId != ushort.MaxValue)
        {
            node = node.NodeTree.NodesById[node.ParentNodeId];
            q = node.GetPrimaryComponent().Orientation * q;
        }

        return q;
    }

    public void SetWorldOrientation(Quaternion q)
    {
        // Multiplying by the inverse of the ancestor orientation cancels it out, so
        // GetWorldOrientation returns q afterward.
        this.Orientation = Quaternion.Inverse(this.GetParentOrientation()) * q;
    }

    public override void Update(float deltaT)
    {
    }
}
