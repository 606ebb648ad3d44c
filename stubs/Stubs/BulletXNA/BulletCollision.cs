// Stand-in for BulletXNA.BulletCollision (the physics engine is not served here): the collision
// shapes kept as plain data (they give a body its inertia; nothing collides), the triangle mesh
// data, the body flags and the world's collision set-up objects.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BulletXNA.LinearMath;

namespace BulletXNA.BulletCollision
{
    public abstract class CollisionShape
    {
        /// <summary>
        /// The inertia of a solid box of the shape's bounds, about its own axes.
        /// </summary>
        public virtual void CalculateLocalInertia(float _mass, out IndexedVector3 _inertia)
        {
            Vector3 min = Vector3.Zero, max = Vector3.Zero;
            bool first = true;
            foreach (Vector3 point in GetBoundingPoints())
            {
                min = first ? point : Vector3.Min(min, point);
                max = first ? point : Vector3.Max(max, point);
                first = false;
            }
            _inertia = BoxInertia(_mass, (max - min) * 0.5f);
        }

        internal static Vector3 BoxInertia(float _mass, Vector3 _halfExtents)
        {
            Vector3 squared = _halfExtents * _halfExtents;
            return new Vector3(squared.Y + squared.Z, squared.X + squared.Z, squared.X + squared.Y) * (_mass / 3f);
        }

        /// <summary>
        /// Points in the shape's own space whose bounds are the shape's bounds.
        /// </summary>
        internal abstract IEnumerable<Vector3> GetBoundingPoints();

        internal static IEnumerable<Vector3> BoxCorners(Vector3 _halfExtents)
        {
            for (int i = 0; i < 8; i++)
                yield return new Vector3((i & 1) != 0 ? _halfExtents.X : -_halfExtents.X, (i & 2) != 0 ? _halfExtents.Y : -_halfExtents.Y, (i & 4) != 0 ? _halfExtents.Z : -_halfExtents.Z);
        }
    }

    public class BoxShape : CollisionShape
    {
        readonly Vector3 m_halfExtents;

        public BoxShape(IndexedVector3 _halfExtents)
        {
            m_halfExtents = _halfExtents;
        }

        internal override IEnumerable<Vector3> GetBoundingPoints()
        {
            return BoxCorners(m_halfExtents);
        }
    }

    public class SphereShape : CollisionShape
    {
        readonly float m_radius;

        public SphereShape(float _radius)
        {
            m_radius = _radius;
        }

        public override void CalculateLocalInertia(float _mass, out IndexedVector3 _inertia)
        {
            float inertia = 0.4f * _mass * m_radius * m_radius;
            _inertia = new IndexedVector3(inertia, inertia, inertia);
        }

        internal override IEnumerable<Vector3> GetBoundingPoints()
        {
            return BoxCorners(new Vector3(m_radius));
        }
    }

    /// <summary>
    /// Along the Y axis; the height is that of the cylinder between the two half-sphere caps.
    /// </summary>
    public class CapsuleShape : CollisionShape
    {
        readonly float m_radius;
        readonly float m_height;

        public CapsuleShape(float _radius, float _height)
        {
            m_radius = _radius;
            m_height = _height;
        }

        internal override IEnumerable<Vector3> GetBoundingPoints()
        {
            return BoxCorners(new Vector3(m_radius, m_height * 0.5f + m_radius, m_radius));
        }
    }

    public class TriangleIndexVertexArray
    {
        internal readonly ObjectArray<int> Indices;
        internal readonly ObjectArray<Vector3> Vertices;

        /// <summary>
        /// Strides count elements: indices per triangle and elements per vertex.
        /// </summary>
        public TriangleIndexVertexArray(int _numTriangles, ObjectArray<int> _indices, int _indexStride, int _numVertices, ObjectArray<Vector3> _vertices, int _vertexStride)
        {
            Indices = _indices;
            Vertices = _vertices;
        }
    }

    /// <summary>
    /// A triangle mesh kept as data; no bounding volume tree is built, since nothing collides.
    /// </summary>
    public class BvhTriangleMeshShape : CollisionShape
    {
        readonly TriangleIndexVertexArray m_meshInterface;

        public BvhTriangleMeshShape(TriangleIndexVertexArray _meshInterface, bool _useQuantizedAabbCompression, bool _buildBvh)
        {
            m_meshInterface = _meshInterface;
        }

        internal override IEnumerable<Vector3> GetBoundingPoints()
        {
            return m_meshInterface.Vertices;
        }
    }

    public class CompoundShape : CollisionShape
    {
        readonly List<KeyValuePair<IndexedMatrix, CollisionShape>> m_children = new List<KeyValuePair<IndexedMatrix, CollisionShape>>();

        public void AddChildShape(ref IndexedMatrix _localTransform, CollisionShape _shape)
        {
            m_children.Add(new KeyValuePair<IndexedMatrix, CollisionShape>(_localTransform, _shape));
        }

        internal override IEnumerable<Vector3> GetBoundingPoints()
        {
            return m_children.SelectMany(child => child.Value.GetBoundingPoints().Select(point => child.Key.Apply(point)));
        }
    }

    [Flags]
    public enum CollisionFlags
    {
        /// <summary>
        /// Moved by code only; the world takes its transform from its motion state.
        /// </summary>
        CF_KINEMATIC_OBJECT = 1
    }

    public enum ActivationState
    {
        /// <summary>
        /// Bodies never go to sleep here, so this only records the request.
        /// </summary>
        DISABLE_DEACTIVATION = 1
    }

    public class DefaultCollisionConfiguration
    {
    }

    public class CollisionDispatcher
    {
        public CollisionDispatcher(DefaultCollisionConfiguration _configuration)
        {
        }
    }

    public interface IBroadphaseInterface
    {
    }

    /// <summary>
    /// Nothing collides here, so it pairs nothing.
    /// </summary>
    public class AxisSweep3Internal : IBroadphaseInterface
    {
        public AxisSweep3Internal(ref IndexedVector3 _worldAabbMin, ref IndexedVector3 _worldAabbMax, int _handleMask, int _handleSentinel, int _maxHandles, object _pairCache, bool _disableRaycastAccelerator)
        {
        }
    }
}
