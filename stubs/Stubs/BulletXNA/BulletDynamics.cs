// Stand-in for BulletXNA.BulletDynamics (the physics engine is not served here): rigid bodies and
// the world that steps them. Dynamic bodies move under gravity, forces, impulses, torques and set
// velocities, with their mass, inertia and linear/angular factors; static and kinematic bodies are
// moved only by code; there is no collision response. Constraints are kept, not solved.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BulletXNA.BulletCollision;
using BulletXNA.LinearMath;

namespace BulletXNA.BulletDynamics
{
    public class RigidBodyConstructionInfo
    {
        internal readonly float Mass;
        internal readonly IMotionState MotionState;
        internal readonly CollisionShape CollisionShape;
        internal readonly Vector3 LocalInertia;

        public RigidBodyConstructionInfo(float _mass, IMotionState _motionState, CollisionShape _collisionShape, IndexedVector3 _localInertia)
        {
            Mass = _mass;
            MotionState = _motionState;
            CollisionShape = _collisionShape;
            LocalInertia = _localInertia;
        }
    }

    public class RigidBody
    {
        public IndexedMatrix m_worldTransform;
        IndexedMatrix m_interpolationWorldTransform;

        readonly IMotionState m_motionState;
        readonly CollisionShape m_collisionShape;
        CollisionFlags m_collisionFlags;
        ActivationState m_activationState;

        float m_inverseMass;
        Vector3 m_inverseInertiaLocal;
        Vector3 m_linearFactor = Vector3.One;
        Vector3 m_angularFactor = Vector3.One;
        Vector3 m_linearVelocity;
        Vector3 m_angularVelocity;
        Vector3 m_totalForce;
        Vector3 m_totalTorque;

        float m_friction = 0.5f;
        Vector3 m_anisotropicFriction = Vector3.One;

        public RigidBody(RigidBodyConstructionInfo _info)
        {
            m_motionState = _info.MotionState;
            m_collisionShape = _info.CollisionShape;
            m_motionState.GetWorldTransform(out m_worldTransform);
            m_interpolationWorldTransform = m_worldTransform;
            // Bullet's setMassProps also sets or clears CF_STATIC_OBJECT in the collision flags
            // depending on whether the mass is zero; this stub leaves the flags as they are.
            SetMassProps(_info.Mass, _info.LocalInertia);
        }

        public CollisionShape GetCollisionShape() { return m_collisionShape; }
        public IMotionState GetMotionState() { return m_motionState; }
        public IndexedMatrix GetInterpolationWorldTransform() { return m_interpolationWorldTransform; }

        public CollisionFlags GetCollisionFlags() { return m_collisionFlags; }
        public void SetCollisionFlags(CollisionFlags _flags) { m_collisionFlags = _flags; }
        /// <summary>
        /// The state is stored but never read, so disabling deactivation or simulation changes
        /// nothing here, unlike in Bullet.
        /// </summary>
        public void SetActivationState(ActivationState _state) { m_activationState = _state; }

        /// <summary>
        /// Bodies never go to sleep here, so there is nothing to wake.
        /// </summary>
        public void Activate() { }

        public void SetMassProps(float _mass, IndexedVector3 _inertia)
        {
            m_inverseMass = _mass == 0f ? 0f : 1f / _mass;
            Vector3 inertia = _inertia;
            m_inverseInertiaLocal = new Vector3(inertia.X == 0f ? 0f : 1f / inertia.X, inertia.Y == 0f ? 0f : 1f / inertia.Y, inertia.Z == 0f ? 0f : 1f / inertia.Z);
        }

        public void SetLinearFactor(IndexedVector3 _factor) { m_linearFactor = _factor; }
        public void SetAngularFactor(IndexedVector3 _factor) { m_angularFactor = _factor; }

        public IndexedVector3 GetLinearVelocity() { return m_linearVelocity; }
        public void SetLinearVelocity(IndexedVector3 _velocity) { m_linearVelocity = _velocity; }
        public IndexedVector3 GetAngularVelocity() { return m_angularVelocity; }
        public void SetAngularVelocity(IndexedVector3 _velocity) { m_angularVelocity = _velocity; }

        public float GetFriction() { return m_friction; }
        public void SetFriction(float _friction) { m_friction = _friction; }
        public IndexedVector3 GetAnisotropicFriction() { return m_anisotropicFriction; }
        public void SetAnisotropicFriction(ref IndexedVector3 _friction) { m_anisotropicFriction = _friction; }

        public void ApplyCentralForce(ref IndexedVector3 _force)
        {
            m_totalForce += (Vector3)_force * m_linearFactor;
        }

        public void ApplyTorque(ref IndexedVector3 _torque)
        {
            m_totalTorque += (Vector3)_torque * m_angularFactor;
        }

        /// <summary>
        /// _relativePosition is the point of application from the body's centre, in world axes.
        /// </summary>
        public void ApplyForce(ref IndexedVector3 _force, ref IndexedVector3 _relativePosition)
        {
            ApplyCentralForce(ref _force);
            IndexedVector3 torque = Vector3.Cross(_relativePosition, (Vector3)_force * m_linearFactor);
            ApplyTorque(ref torque);
        }

        public void ApplyCentralImpulse(ref IndexedVector3 _impulse)
        {
            m_linearVelocity += (Vector3)_impulse * m_linearFactor * m_inverseMass;
        }

        public void ApplyTorqueImpulse(ref IndexedVector3 _torque)
        {
            m_angularVelocity += InverseInertiaWorld((Vector3)_torque * m_angularFactor);
        }

        public void ApplyImpulse(ref IndexedVector3 _impulse, ref IndexedVector3 _relativePosition)
        {
            if (m_inverseMass == 0f) return;

            ApplyCentralImpulse(ref _impulse);
            IndexedVector3 torque = Vector3.Cross(_relativePosition, (Vector3)_impulse * m_linearFactor);
            ApplyTorqueImpulse(ref torque);
        }

        Vector3 InverseInertiaWorld(Vector3 _torque)
        {
            Quaternion rotation = m_worldTransform.GetRotation();
            Vector3 local = Vector3.Transform(_torque, Quaternion.Inverse(rotation)) * m_inverseInertiaLocal;
            return Vector3.Transform(local, rotation);
        }

        internal bool IsKinematic { get { return (m_collisionFlags & CollisionFlags.CF_KINEMATIC_OBJECT) != 0; } }
        internal bool IsDynamic { get { return m_inverseMass != 0f && !IsKinematic; } }

        /// <summary>
        /// One step: a kinematic body takes the transform its motion state holds, a dynamic one
        /// integrates its velocities and passes its new transform to its motion state.
        /// </summary>
        internal void Step(float _timeStep, Vector3 _gravity)
        {
            if (IsKinematic)
                m_motionState.GetWorldTransform(out m_worldTransform);
            else if (IsDynamic)
            {
                m_linearVelocity += (_gravity * m_linearFactor + m_totalForce * m_inverseMass) * _timeStep;
                m_angularVelocity += InverseInertiaWorld(m_totalTorque) * _timeStep;

                m_worldTransform._origin = (Vector3)m_worldTransform._origin + m_linearVelocity * _timeStep;

                float angularSpeed = m_angularVelocity.Length();
                if (angularSpeed > 0f)
                {
                    Quaternion turn = Quaternion.CreateFromAxisAngle(m_angularVelocity / angularSpeed, angularSpeed * _timeStep);
                    m_worldTransform.SetRotation(Quaternion.Concatenate(m_worldTransform.GetRotation(), turn));
                }

                // Bullet hands the motion state a transform interpolated by the leftover time,
                // once per StepSimulation call; here the motion state gets the unblended transform
                // after every step.
                m_motionState.SetWorldTransform(m_worldTransform);
            }

            // Bullet clears forces once at the end of StepSimulation, so a force acts on every
            // substep of a call; here it is cleared after the first step, and later steps of the
            // same call run without it.
            m_totalForce = Vector3.Zero;
            m_totalTorque = Vector3.Zero;
            m_interpolationWorldTransform = m_worldTransform;
        }
    }

    public abstract class TypedConstraint
    {
    }

    /// <summary>
    /// Kept with its bodies, pivots and axes, each in its body's own frame; it is not solved.
    /// </summary>
    public class HingeConstraint : TypedConstraint
    {
        readonly RigidBody m_bodyA;
        readonly RigidBody m_bodyB;
        readonly Vector3 m_pivotInA, m_pivotInB, m_axisInA, m_axisInB;

        public HingeConstraint(RigidBody _bodyA, RigidBody _bodyB, ref IndexedVector3 _pivotInA, ref IndexedVector3 _pivotInB, ref IndexedVector3 _axisInA, ref IndexedVector3 _axisInB)
        {
            m_bodyA = _bodyA;
            m_bodyB = _bodyB;
            m_pivotInA = _pivotInA;
            m_pivotInB = _pivotInB;
            m_axisInA = _axisInA;
            m_axisInB = _axisInB;
        }
    }

    public class DiscreteDynamicsWorld
    {
        const float FixedTimeStep = 1f / 60f;

        readonly List<RigidBody> m_bodies = new List<RigidBody>();
        readonly List<TypedConstraint> m_constraints = new List<TypedConstraint>();
        Vector3 m_gravity;
        float m_localTime;

        /// <summary>
        /// The dispatcher, broadphase, solver and configuration are ignored, whereas in Bullet they
        /// drive collision detection and constraint solving.
        /// </summary>
        public DiscreteDynamicsWorld(CollisionDispatcher _dispatcher, IBroadphaseInterface _broadphase, object _constraintSolver, DefaultCollisionConfiguration _collisionConfiguration)
        {
        }

        public void SetGravity(IndexedVector3 _gravity) { m_gravity = _gravity; }

        public void AddRigidBody(RigidBody _body) { m_bodies.Add(_body); }
        public void RemoveRigidBody(RigidBody _body) { m_bodies.Remove(_body); }
        public void AddConstraint(TypedConstraint _constraint) { m_constraints.Add(_constraint); }

        /// <summary>
        /// Runs as many fixed steps of 1/60 s as the time passed holds, at most _maxSubSteps
        /// (with 0, one step of _timeStep); the time left over waits for the next call.
        /// Returns the number of steps run.
        /// </summary>
        public int StepSimulation(float _timeStep, int _maxSubSteps)
        {
            int steps;
            float stepLength;
            if (_maxSubSteps == 0)
            {
                steps = 1;
                stepLength = _timeStep;
            }
            else
            {
                m_localTime += _timeStep;
                steps = (int)(m_localTime / FixedTimeStep);
                m_localTime -= steps * FixedTimeStep;
                steps = Math.Min(steps, _maxSubSteps);
                stepLength = FixedTimeStep;
            }

            for (int i = 0; i < steps; i++)
                foreach (RigidBody body in m_bodies)
                    body.Step(stepLength, m_gravity);

            return steps;
        }
    }
}
