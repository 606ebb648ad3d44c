/*
 * Gives a game object a Bullet rigid body built from its project physics settings, and exposes it
 * to Lua as physics. Each collider setter builds a shape and passes it to ApplyDynamics.
 * ApplyDynamics creates the world's physics world on first use, removes any earlier body, and adds
 * a new one. Body type, mass and freeze flags are kept in fields, so a rebuilt body gets them
 * again. Dynamic bodies move the object in Update. Static and kinematic bodies are moved from the
 * object through SyncTransformToBody.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using NLua;

using BulletXNA;
using BulletXNA.LinearMath;
using BulletXNA.BulletDynamics;
using BulletXNA.BulletCollision;

using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;

sealed class PhysicsComponent : ScriptComponent
{
    Physics.RigidBodyType bodyType;
    float bodyMass;
    RigidBody _rigidBody;
    /// <summary>
    /// One flag per axis X, Y, Z; a true flag gives that axis a factor of 0 on a dynamic body.
    /// </summary>
    bool[] freezePosition = new bool[3];
    bool[] freezeRotation = new bool[3];

    public PhysicsComponent(GameObject gameObject, Physics physicsComponent)
        : base(gameObject)
    {
        // Initialize
        this.gameObject.GetLuaObject()["physics"] = this.luaTable;
        // Component
        this.bodyMass = physicsComponent.Mass;

        // Copied one element at a time, so later SetFreeze calls change this component's arrays,
        // not the project data's.
        this.freezePosition[0] = physicsComponent.FreezePosition[0];
        this.freezePosition[1] = physicsComponent.FreezePosition[1];
        this.freezePosition[2] = physicsComponent.FreezePosition[2];

        this.freezeRotation[0] = physicsComponent.FreezeRotation[0];
        this.freezeRotation[1] = physicsComponent.FreezeRotation[1];
        this.freezeRotation[2] = physicsComponent.FreezeRotation[2];

        this.bodyType = physicsComponent.BodyType;

        // Each listed collider ends in ApplyDynamics, so the body exists once the constructor
        // returns; any other collider type leaves the rigid body null.
        switch (physicsComponent.ColliderType)
        {
            case Physics.PhysicsColliderType.Box:
                this.SetBoxCollider(physicsComponent.BoxSize);

                break;
            case Physics.PhysicsColliderType.Sphere:
                this.SetSphereCollider(physicsComponent.SphereRadius);

                break;
            case Physics.PhysicsColliderType.Capsule:
                this.SetCapsuleCollider(physicsComponent.CapsuleRadius, physicsComponent.CapsuleHeight);

                break;
            case Physics.PhysicsColliderType.Map:
                {
                    Map map;
                    if (!this.gameObject.GetWorld().GetHost().GamePackage.TryGetAsset<Map>(physicsComponent.MapId, out map))
                    {
                        throw new ContentException("Unable to find the physics map. Id = " + physicsComponent.MapId);
                    }

                    TileSet tileSet;
                    // ushort.MaxValue means the map's own tileset is used; for example, TileSetId
                    // 3 overrides it, while 65535 falls back to map.TileSetId.
                    var tileSetId = (physicsComponent.TileSetId != ushort.MaxValue) ? physicsComponent.TileSetId : map.TileSetId;
                    if (!this.gameObject.GetWorld().GetHost().GamePackage.TryGetAsset<TileSet>(tileSetId, out tileSet))
                    {
                        throw new ContentException("Unable to find the tileset. Id = " + tileSetId);
                    }

                    this.SetMapCollider(map, tileSet);
                    break;
                }
        }
    }

    public RigidBody GetRigidBody()
    {
        return this._rigidBody;
    }

    private void SetRigidBody(RigidBody rigidBody)
    {
        this._rigidBody = rigidBody;
    }

    public void SetBodyType(Physics.RigidBodyType bodyType)
    {

        // An unchanged type returns early and skips a full rebuild of the body.
        if (bodyType == this.bodyType)
            return;

        this.bodyType = bodyType;

        if (this.GetRigidBody() != null)
        {
            // The body is rebuilt from its current shape, because mass, inertia and the kinematic
            // flag are fixed when a body is built.
            CollisionShape shape = this.GetRigidBody().GetCollisionShape();
            this.ApplyDynamics(shape);
        }
    }

    public void SetFreezePosition(bool x, bool y, bool z)
    {
        this.freezePosition[0] = x;
        this.freezePosition[1] = y;
        this.freezePosition[2] = z;

        if (this.GetRigidBody() != null)
        {
            // Only dynamic bodies get the factors now; otherwise the flags are stored and take
            // effect when the body is next rebuilt as dynamic.
            if (this.bodyType == Physics.RigidBodyType.Dynamic)
            {
                this.GetRigidBody().SetLinearFactor(new IndexedVector3(this.freezePosition[0] ? 0 : 1, this.freezePosition[1] ? 0 : 1, this.freezePosition[2] ? 0 : 1));
            }
        }
    }
    public void SetFreezeRotation(bool x, bool y, bool z)
    {
        this.freezeRotation[0] = x;
        this.freezeRotation[1] = y;
        this.freezeRotation[2] = z;

        if (this.GetRigidBody() != null)
        {
            if (this.bodyType == Physics.RigidBodyType.Dynamic)
            {
                this.GetRigidBody().SetAngularFactor(new IndexedVector3(this.freezeRotation[0] ? 0 : 1, this.freezeRotation[1] ? 0 : 1, this.freezeRotation[2] ? 0 : 1));
            }
        }
    }

    private void ApplyDynamics(CollisionShape collisionShape)
    {
        // The first body built in a world creates the physics world.
        if (this.gameObject.GetWorld().GetPhysicsWorld() == null)
            this.gameObject.GetWorld().CreatePhysics();
        // The old body is removed first, so each component has at most one body in the physics
        // world.
        this.DisableRigidBody();

        IndexedVector3 localInertia = IndexedVector3.Zero;
        // Static and kinematic bodies get mass 0 and zero inertia, which Bullet treats as not
        // moved by forces; only dynamic bodies use bodyMass.
        float mass = 0.0f;
        if (this.bodyType == Physics.RigidBodyType.Dynamic)
        {
            mass = this.bodyMass;
            collisionShape.CalculateLocalInertia(this.bodyMass, out localInertia);
        }

        // The body starts at the object's current world transform, with no offset for the centre
        // of mass.
        DefaultMotionState rigidBodyState = new DefaultMotionState(this.gameObject.GetPrimaryComponent().GetWorldMatrix(), IndexedMatrix.Identity);
        RigidBodyConstructionInfo bodyInfo = new RigidBodyConstructionInfo(mass, rigidBodyState, collisionShape, localInertia);

        this.SetRigidBody(new RigidBody(bodyInfo));


        if (this.bodyType == Physics.RigidBodyType.Kinematic)
        {
            // Kinematic bodies never go to sleep, so they stay awake while their transform is set
            // from outside.
            this.GetRigidBody().SetCollisionFlags(this.GetRigidBody().GetCollisionFlags() | CollisionFlags.CF_KINEMATIC_OBJECT);
            this.GetRigidBody().SetActivationState(ActivationState.DISABLE_DEACTIVATION);   
        }
        else if (this.bodyType == Physics.RigidBodyType.Dynamic)
        {
            // Each frozen axis gets a factor of 0 and each free axis 1; for example,
            // freezePosition {false, true, false} gives (1, 0, 1), so the body cannot move along
            // Y.
            this.GetRigidBody().SetLinearFactor(new IndexedVector3(this.freezePosition[0] ? 0 : 1, this.freezePosition[1] ? 0 : 1, this.freezePosition[2] ? 0 : 1));
            this.GetRigidBody().SetAngularFactor(new IndexedVector3(this.freezeRotation[0] ? 0 : 1, this.freezeRotation[1] ? 0 : 1, this.freezeRotation[2] ? 0 : 1));
        }

        this.gameObject.GetWorld().GetPhysicsWorld().AddRigidBody(this.GetRigidBody());
    }

    public void SetMass(float mass)
    {
        if (mass == this.bodyMass)
            return;

        this.bodyMass = mass;

        // Static and kinematic bodies keep the mass 0 that ApplyDynamics gave them.
        if (this.GetRigidBody() != null && this.bodyType == Physics.RigidBodyType.Dynamic)
        {
            IndexedVector3 localInertia = IndexedVector3.Zero;
            // SetMassProps needs both the mass and the inertia, so the inertia is recomputed from
            // the shape for the new mass.
            this.GetRigidBody().GetCollisionShape().CalculateLocalInertia(this.bodyMass, out localInertia);
            this.GetRigidBody().SetMassProps(this.bodyMass, localInertia);
        }
    }

    public void SetBoxCollider(Vector3 bodySize)
    {
        // BoxShape takes half extents, so a size of (2, 4, 2) gives (1, 2, 1).
        this.ApplyDynamics(new BoxShape(new IndexedVector3(bodySize / 2)));
    }
    public void SetSphereCollider(float sphereRadius)
    {
        this.ApplyDynamics(new SphereShape(sphereRadius));
    }
    public void SetCapsuleCollider(float capsuleRadius, float capsuleHeight)
    {
        this.ApplyDynamics(new CapsuleShape(capsuleRadius, capsuleHeight));
    }

    public void SetMapCollider(Map map, TileSet tileSet)
    {
        this.ApplyDynamics(this.GetMapCollisionShape(map, tileSet));
    }

    private CollisionShape GetMapCollisionShape(Map map, TileSet tileSet)
    {
        List<Vector3> positions = null;
        List<int> indices = null;
        var compoundShape = new CompoundShape();
        // Transforms
        var shapeTransform = Matrix.CreateTranslation(-MapChunk.ChunkSizeVector * 0.5f * tileSet.TileSize * 0.0625f);
        foreach (var chunkPair in map.Chunks)
        {
            var chunkCoords = chunkPair.Key;
            var renderedChunk = new CraftStudio.Render.Map.RenderedMapChunk();
            // CreateGeometry replaces positions and indices with this chunk's block triangles on
            // every pass of the loop.
            renderedChunk.CreateGeometry(shapeTransform, chunkPair.Value, tileSet.BlockTypes, tileSet.TileSize, out positions, out indices);
            // An empty chunk adds no child, so a map with only empty chunks gives a compound shape
            // with no children.
            if (positions.Count > 0)
            {
                // The triangle count is indices.Count / 3; for example, 36 indices describe 12
                // triangles.
                var meshInterface = new TriangleIndexVertexArray(indices.Count / 3, new ObjectArray<int>(indices), 3, positions.Count, new ObjectArray<Vector3>(positions), 1);
                var bvhShape = new BvhTriangleMeshShape(meshInterface, true, true);
                // Each child sits at its chunk coordinates times the chunk size in world units;
                // for example, chunk (1, 0, 2) goes to (1, 0, 2) × ChunkSizeVector × TileSize ×
                // 0.0625.
                var relativeTransform = new IndexedMatrix(Matrix.CreateTranslation(chunkCoords.ToVector3() * MapChunk.ChunkSizeVector * tileSet.TileSize * 0.0625f));
                compoundShape.AddChildShape(ref relativeTransform, bvhShape);
            }
        }
        return compoundShape;
    }

    public void SyncTransformToBody()
    {
        // Static bodies cannot be moved this way; Teleport has already moved the object before
        // this throws.
        if (this.bodyType == Physics.RigidBodyType.Static)
        {
            throw new Exception("You cannot move or teleport static body.");
        }
        else
        {
            // The object's transform is written into the body and then into its motion state, so
            // the next step starts from the new place.
            this.GetRigidBody().m_worldTransform._origin = this.gameObject.GetPrimaryComponent().GetWorldPosition();
            this.GetRigidBody().m_worldTransform.SetRotation(this.gameObject.GetPrimaryComponent().GetWorldOrientation());

            IMotionState motionState = this.GetRigidBody().GetMotionState();

            motionState.SetWorldTransform(this.GetRigidBody().m_worldTransform);
        }
    }

    public override void Update(float deltaTime)
    {
        // Only dynamic bodies drive the object. Static and kinematic bodies follow it through
        // SyncTransformToBody instead.
        // A Model collider builds no body.
        if (this.bodyType == Physics.RigidBodyType.Dynamic && this.GetRigidBody() != null)
        {
            // The interpolated transform smooths motion between fixed physics steps.
            var transform = this.GetRigidBody().GetInterpolationWorldTransform();

            this.gameObject.GetPrimaryComponent().SetWorldPosition(transform._origin);
            this.gameObject.GetPrimaryComponent().SetWorldOrientation(transform.GetRotation());
        }
    }

    /// <summary>
    /// Moves the object to a world position and the body with it.
    /// </summary>
    public void Teleport(Vector3 position)
    {
        this.gameObject.GetPrimaryComponent().SetWorldPosition(position);
        this.SyncTransformToBody();
    }

    public override void OnRelease()
    {
        // The body is removed before the base release so the world holds no body for a released
        // object.
        this.DisableRigidBody();
        base.OnRelease();
    }

    private void DisableRigidBody()
    {
        // The null check lets this run when no body exists, for example on a first build or a
        // repeated release.
        if (this.GetRigidBody() != null)
        {
            this.gameObject.GetWorld().GetPhysicsWorld().RemoveRigidBody(this.GetRigidBody());
            this.SetRigidBody(null);
        }
    }
}
