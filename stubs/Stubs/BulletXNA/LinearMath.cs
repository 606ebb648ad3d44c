// Stand-in for BulletXNA.LinearMath (the physics engine is not served here): the vector and the
// rigid transform (rotation and origin) with their conversions from and to XNA types, and the
// motion states that carry a body's transform to and from the game.
using System;
using Microsoft.Xna.Framework;

namespace BulletXNA.LinearMath
{
    public struct IndexedVector3
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly IndexedVector3 Zero = new IndexedVector3(0f, 0f, 0f);

        public IndexedVector3(float _x, float _y, float _z)
        {
            X = _x;
            Y = _y;
            Z = _z;
        }

        public IndexedVector3(Vector3 _v) : this(_v.X, _v.Y, _v.Z)
        {
        }

        public static IndexedVector3 operator -(IndexedVector3 _v)
        {
            return new IndexedVector3(-_v.X, -_v.Y, -_v.Z);
        }

        public static implicit operator Vector3(IndexedVector3 _v)
        {
            return new Vector3(_v.X, _v.Y, _v.Z);
        }

        public static implicit operator IndexedVector3(Vector3 _v)
        {
            return new IndexedVector3(_v);
        }
    }

    /// <summary>
    /// A rotation and a translation; the scale of a matrix it is made from is dropped.
    /// </summary>
    public struct IndexedMatrix
    {
        public IndexedVector3 _origin;
        Quaternion m_rotation;

        public static IndexedMatrix Identity { get { return new IndexedMatrix(Quaternion.Identity, Vector3.Zero); } }

        internal IndexedMatrix(Quaternion _rotation, Vector3 _origin)
        {
            m_rotation = _rotation;
            this._origin = _origin;
        }

        public IndexedMatrix(Matrix _matrix)
        {
            Vector3 scale, translation;
            if (!_matrix.Decompose(out scale, out m_rotation, out translation))
                m_rotation = Quaternion.Identity;
            _origin = _matrix.Translation;
        }

        public static implicit operator IndexedMatrix(Matrix _matrix)
        {
            return new IndexedMatrix(_matrix);
        }

        public Quaternion GetRotation()
        {
            return m_rotation;
        }

        public void SetRotation(Quaternion _rotation)
        {
            m_rotation = Quaternion.Normalize(_rotation);
        }

        internal Vector3 Apply(Vector3 _point)
        {
            return Vector3.Transform(_point, m_rotation) + _origin;
        }

        /// <summary>
        /// _first applied, then _second.
        /// </summary>
        internal static IndexedMatrix Combine(IndexedMatrix _first, IndexedMatrix _second)
        {
            return new IndexedMatrix(Quaternion.Concatenate(_first.m_rotation, _second.m_rotation), _second.Apply(_first._origin));
        }

        internal IndexedMatrix Inverse()
        {
            Quaternion inverse = Quaternion.Inverse(m_rotation);
            return new IndexedMatrix(inverse, -Vector3.Transform(_origin, inverse));
        }
    }

    public interface IMotionState
    {
        void GetWorldTransform(out IndexedMatrix _worldTransform);
        void SetWorldTransform(IndexedMatrix _worldTransform);
    }

    /// <summary>
    /// Keeps the transform of the game object; the body's transform is that one with the centre of
    /// mass offset taken out.
    /// </summary>
    public class DefaultMotionState : IMotionState
    {
        IndexedMatrix m_graphicsWorldTransform;
        readonly IndexedMatrix m_centerOfMassOffset;

        public DefaultMotionState(IndexedMatrix _startTransform, IndexedMatrix _centerOfMassOffset)
        {
            m_graphicsWorldTransform = _startTransform;
            m_centerOfMassOffset = _centerOfMassOffset;
        }

        public void GetWorldTransform(out IndexedMatrix _worldTransform)
        {
            _worldTransform = IndexedMatrix.Combine(m_centerOfMassOffset.Inverse(), m_graphicsWorldTransform);
        }

        public void SetWorldTransform(IndexedMatrix _worldTransform)
        {
            m_graphicsWorldTransform = IndexedMatrix.Combine(m_centerOfMassOffset, _worldTransform);
        }
    }
}
