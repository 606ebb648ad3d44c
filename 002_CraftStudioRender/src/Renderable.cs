using System.Collections.Generic;
using CraftStudio.Render.Primitives;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render
{
    /// <summary>
    /// Base of everything the renderer draws. Draw runs with the owner's world matrix already on
    /// the renderer's stack.
    /// </summary>
    public abstract class Renderable : IRenderable
    {
        #region Constructor
        protected Renderable(Renderer _renderer)
        {
            this.Renderer = _renderer;
            this.Opacity = 1.0f;
            this.ColorModulation = Color.White;
        }
        #endregion

        #region Get / Set
        public Renderer Renderer { get; private set; }

        /// <summary>
        /// 1 is opaque; 0 or less is not drawn.
        /// </summary>
        public float Opacity { get; set; }

        /// <summary>
        /// Multiplies the texture colour (white leaves it unchanged).
        /// </summary>
        public Color ColorModulation { get; set; }
        #endregion

        #region Methods
        public abstract void Draw();

        public virtual void Update(float _fDeltaTime)
        {
        }

        /// <summary>
        /// Tests a ray given in the renderable's own space. The distance is counted in lengths of
        /// the ray direction.
        /// </summary>
        public virtual bool RayHitTest(Ray _ray, out float _fDistance, out Vector3 _vNormal)
        {
            _fDistance = 0;
            _vNormal = Vector3.Zero;
            return false;
        }

        /// <summary>
        /// Returns what is to be drawn for a camera with this view × projection matrix.
        /// </summary>
        public virtual List<IRenderable> GetRenderablesInFrustum(Matrix _viewProjection)
        {
            return new List<IRenderable>();
        }

        /// <summary>
        /// Tests the ray against each triangle of the primitive, from either side, and keeps the
        /// nearest hit in front of the ray origin. The face id is the triangle index (a quad is two
        /// triangles, so quad = id / 2). The normal is the triangle's vertex normal, or its
        /// geometric normal where the primitive has none. Degenerate triangles (repeated corners)
        /// are never hit, and a primitive without geometry or indices is not hit.
        /// </summary>
        protected bool RayIntersectsPrimitive(ref Ray _ray, Primitive _primitive, out float _fDistance, out int _iFaceId, out Vector3 _vNormal)
        {
            _fDistance = float.MaxValue;
            _iFaceId = -1;
            _vNormal = Vector3.Zero;

            if (_primitive == null || _primitive.Indices == null)
                return false;

            for (int iTriangle = 0; iTriangle < _primitive.Indices.Length / 3; iTriangle++)
            {
                Vector3 v0 = _primitive.Vertices[_primitive.Indices[iTriangle * 3]].Position;
                Vector3 v1 = _primitive.Vertices[_primitive.Indices[iTriangle * 3 + 1]].Position;
                Vector3 v2 = _primitive.Vertices[_primitive.Indices[iTriangle * 3 + 2]].Position;

                Vector3 vEdge1 = v1 - v0;
                Vector3 vEdge2 = v2 - v0;
                Vector3 vFaceNormal = Vector3.Cross(vEdge1, vEdge2);
                if (vFaceNormal == Vector3.Zero)
                    continue;

                // Möller-Trumbore: solve origin + t * direction = v0 + u * edge1 + v * edge2.
                Vector3 p = Vector3.Cross(_ray.Direction, vEdge2);
                float fDeterminant = Vector3.Dot(vEdge1, p);
                if (fDeterminant == 0.0f)
                    continue;
                float fInverseDeterminant = 1.0f / fDeterminant;

                Vector3 s = _ray.Position - v0;
                float u = Vector3.Dot(s, p) * fInverseDeterminant;
                if (u < 0.0f || u > 1.0f)
                    continue;

                Vector3 q = Vector3.Cross(s, vEdge1);
                float v = Vector3.Dot(_ray.Direction, q) * fInverseDeterminant;
                if (v < 0.0f || u + v > 1.0f)
                    continue;

                float t = Vector3.Dot(vEdge2, q) * fInverseDeterminant;
                if (t < 0.0f || t >= _fDistance)
                    continue;

                _fDistance = t;
                _iFaceId = iTriangle;
                _vNormal = _primitive.Vertices[_primitive.Indices[iTriangle * 3]].Normal;
                if (_vNormal == Vector3.Zero)
                    _vNormal = Vector3.Normalize(vFaceNormal);
            }

            return _iFaceId != -1;
        }
        #endregion
    }
}
