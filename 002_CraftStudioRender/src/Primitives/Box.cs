using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Primitives
{
    /// <summary>
    /// Box centred on the origin. Its quads come in the order -Z, +Z, +X, -Y, -X, +Y, so triangle
    /// id / 2 tells which face was hit; map picking relies on that order.
    /// </summary>
    public class Box : Primitive
    {
        public Box(Vector3 _vSize)
        {
            BuildArraysForQuads(6);

            Vector3 vHalf = _vSize * 0.5f;
            Vector3 vLeftUpFront = new Vector3(-vHalf.X, vHalf.Y, -vHalf.Z);
            Vector3 vRightUpFront = new Vector3(vHalf.X, vHalf.Y, -vHalf.Z);
            Vector3 vRightDownFront = new Vector3(vHalf.X, -vHalf.Y, -vHalf.Z);
            Vector3 vLeftDownFront = new Vector3(-vHalf.X, -vHalf.Y, -vHalf.Z);
            Vector3 vLeftUpBack = new Vector3(-vHalf.X, vHalf.Y, vHalf.Z);
            Vector3 vRightUpBack = new Vector3(vHalf.X, vHalf.Y, vHalf.Z);
            Vector3 vRightDownBack = new Vector3(vHalf.X, -vHalf.Y, vHalf.Z);
            Vector3 vLeftDownBack = new Vector3(-vHalf.X, -vHalf.Y, vHalf.Z);

            // Each quad is wound counter-clockwise seen from outside, as the cube block is.
            SetupQuadPositions(0, vLeftUpFront, vRightUpFront, vRightDownFront, vLeftDownFront);
            SetupQuadPositions(1, vRightUpBack, vLeftUpBack, vLeftDownBack, vRightDownBack);
            SetupQuadPositions(2, vRightUpFront, vRightUpBack, vRightDownBack, vRightDownFront);
            SetupQuadPositions(3, vRightDownBack, vLeftDownBack, vLeftDownFront, vRightDownFront);
            SetupQuadPositions(4, vLeftUpBack, vLeftUpFront, vLeftDownFront, vLeftDownBack);
            SetupQuadPositions(5, vRightUpFront, vLeftUpFront, vLeftUpBack, vRightUpBack);

            SetupQuadNormal(0, -Vector3.UnitZ);
            SetupQuadNormal(1, Vector3.UnitZ);
            SetupQuadNormal(2, Vector3.UnitX);
            SetupQuadNormal(3, -Vector3.UnitY);
            SetupQuadNormal(4, -Vector3.UnitX);
            SetupQuadNormal(5, Vector3.UnitY);
        }
    }
}
