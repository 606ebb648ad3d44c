/*
 * Bodies come either from Physics components added to the sample scene and saved as a package, or
 * from Lua through body(). After a few frames, the tests read the Lua globals the script filled
 * and the engine's side: BulletXNA rigid bodies and shapes, and the scene nodes' positions. Find
 * and BodyOf locate a node and its body by a name that must be unique. Num, Near and Floats read
 * Lua values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BulletXNA.BulletDynamics;
using BulletXNA.LinearMath;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using Microsoft.Xna.Framework;
using NLua;
using Xunit;
using static CraftStudioCommon.ProjectData.Components.Physics;

/// <summary>Physics bodies from scenes and scripts move their objects.</summary>
public class PhysicsTests
{
    // body(name): a new object at (0, 10, 0) with a physics component from CreateComponent.
    const string Body = "local function body(name) local o = TX.CreateGameObject(name) o.transform:SetPosition(Vector3:New(0, 10, 0)) return o:CreateComponent('Physics') end\n";

    static GameObject Find(GameHost host, string name) => host.World.GetSceneTree().NodesById.Values.Single(o => o.Name == name);

    /// <summary>
    /// Single also requires exactly one physics component. GetRigidBody can return null, as it does
    /// for the model collider.
    /// </summary>
    static RigidBody BodyOf(GameHost host, string name) => ((PhysicsComponent)Find(host, name).GetComponentsByType(typeof(PhysicsComponent)).Single()).GetRigidBody();

    static float Num(GameHost host, string path) => Convert.ToSingle(host.World.GetScriptApi().Lua[path]);

    static void Near(GameHost host, string vector, float x, float y, float z)
    {
        // Rounding to three places lets float noise such as 0.99999994 compare equal to 1.
        Assert.Equal(new[] { x, y, z }, new[] { "x", "y", "z" }.Select(c => MathF.Round(Num(host, vector + "." + c), 3)));
    }

    static float[] Floats(GameHost host, string global)
    {
        var table = (LuaTable)host.World.GetScriptApi().Lua[global];
        // Reads indexes 1 to the key count, so the table must be a sequence with no holes. Each
        // value is converted to float.
        return Enumerable.Range(1, table.Keys.Count).Select(i => Convert.ToSingle(table[i])).ToArray();
    }

    static void Run(int frames, string lua, Action<GameHost> check) => GameRunner.Run(GameRunner.WriteGame(Body + lua), frames, check);

    [Fact]
    public void SceneBodiesAndCollidersMoveTheirObjects()
    {
        string dir = Directory.CreateTempSubdirectory("physics").FullName;
        var package = SampleGame.Build(new string[0]);
        var scene = (Scene)package.Assets[SampleGame.SceneId];
        // Places a node at height 10 and sets its body and collider type together.
        Physics Add(string name, RigidBodyType type, PhysicsColliderType collider)
        {
            var physics = (Physics)SampleGame.AddNode(scene, name, new Vector3(0, 10, 0)).AddComponent(GameObjectComponentType.Physics);
            (physics.BodyType, physics.ColliderType) = (type, collider);
            return physics;
        }
        Add("Box", RigidBodyType.Dynamic, PhysicsColliderType.Box);
        // Index 1 of FreezePosition is Y, so this dynamic sphere stays at 10 instead of falling.
        Add("Held", RigidBodyType.Dynamic, PhysicsColliderType.Sphere).FreezePosition[1] = true;
        Add("Ball", RigidBodyType.Kinematic, PhysicsColliderType.Sphere);
        Add("Pill", RigidBodyType.Static, PhysicsColliderType.Capsule);
        Add("Statue", RigidBodyType.Dynamic, PhysicsColliderType.Model);
        SampleGame.Save(package, dir);

        var heights = new List<float>();
        // Runs ten frames. onDraw records Box's height each frame, so the check can see it fell.
        GameRunner.Run(dir, 10, host =>
        {
            // The ground's static body has the triangles of its map's chunks.
            BodyOf(host, "Ground").GetCollisionShape().CalculateLocalInertia(1, out IndexedVector3 inertia);
            // Positive inertia for mass 1 along X and Y means the ground's shape has extent on
            // those axes.
            Assert.True(inertia.X > 0 && inertia.Y > 0);
            Assert.True(heights[0] > heights[^1]);
            Assert.All(new[] { "Held", "Ball", "Pill" }, name => Assert.Equal(10, Find(host, name).GetPrimaryComponent().Position.Y));
            Assert.Null(BodyOf(host, "Statue"));                         // a model collider builds no body
        }, (host, frame) => heights.Add(Find(host, "Box").GetPrimaryComponent().Position.Y));
    }

    [Fact]
    public void ScriptedBodiesFallRiseFreezeAndFollowGravity()
    {
        // The impulse throws Box up, and then it falls. Slide's X is frozen, so only the Z of its
        // impulse moves it. Lift is kinematic and moves only when warped to 12 on frame 25.
        // Gravity changes on frame 20.
        Run(40, @"
function asset:Awake()
    self.box = body('Box')
    self.box:ApplyImpulse(Vector3:New(0, 2, 0))
    self.slide = body('Slide')
    self.slide:FreezePosition(true, false, false)
    self.slide:ApplyImpulse(Vector3:New(3, 0, 3))
    self.lift = body('Lift')
    self.lift:SetBodyType(BodyType.Kinematic)
    heights, xs, lifts = {}, {}, {}
end
function asset:Update()
    heights[#heights + 1] = self.box.gameObject.transform:GetPosition().y
    xs[#xs + 1] = self.slide.gameObject.transform:GetPosition().x
    lifts[#lifts + 1] = self.lift.gameObject.transform:GetPosition().y
    if #heights == 20 then TX.SetGravity(Vector3:New(0, -40, 0)) end
    if #heights == 25 then self.lift:WarpPosition(Vector3:New(0, 12, 0)) end
end", host =>
        {
            float[] y = Floats(host, "heights");
            // These are the per-frame falls. Under a constant pull each is larger than the one
            // before, which the next check asserts past the first pair.
            float[] drops = y.Zip(y.Skip(1), (a, b) => a - b).ToArray();
            Assert.True(y[5] > 10 && y[^1] < 10);                       // thrown up first, then down
            Assert.All(drops.Zip(drops.Skip(1)).Skip(1), d => Assert.True(d.Second > d.First));
            // The change between falls is the pull per frame. One is taken before gravity changes
            // at frame 20 and the other after, and their ratio is compared to one decimal place.
            float early = drops[6] - drops[5], late = drops[30] - drops[29];
            Assert.Equal(4, late / early, 1);                             // SetGravity: 4 times the pull
            Assert.All(Floats(host, "xs"), x => Assert.Equal(0, x));    // frozen axis
            Assert.True(Find(host, "Slide").GetPrimaryComponent().Position.Z > 1);
            Assert.Equal(new[] { 10f, 12f }, Floats(host, "lifts").Distinct());
        });
    }

    [Fact]
    public void ScriptApiReachesTheBody()
    {
        // Gravity is zero, so only the script's pushes count. Mass 2 and an impulse of 2 give 1
        // unit/s. A sphere of radius 1 and mass 2 has inertia 2/5·2·1 = 0.8, so a torque impulse
        // of 0.8 gives 1 rad/s.
        Run(4, @"
function asset:Awake()
    TX.SetGravity(Vector3:New(0, 0, 0))
    local p = body('A')
    p:SetMass(2)
    p:SetupAsSphere(1)
    p:ApplyImpulse(Vector3:New(2, 0, 0))
    p:ApplyTorqueImpulse(Vector3:New(0, 0.8, 0))
    v1, w1 = p:GetLinearVelocity(), p:GetAngularVelocity()
    p:SetFriction(0.25)
    p:SetAnisotropicFriction(Vector3:New(1, 0.5, 1))
    friction, aniso = p:GetFriction(), p:GetAnisotropicFriction()
    p:SetLinearVelocity(Vector3:New(0, 0, 0))
    p:SetAngularVelocity(Vector3:New(0, 0, 0))
    p:ApplyForce(Vector3:New(0, 60, 0))
    p:AddForce(Vector3:New(0, 60, 0))
    p:ApplyTorque(Vector3:New(0, 0, 48))
    self.p = p

    local k = body('K')
    k:SetBodyType(BodyType.Kinematic)
    k:WarpPosition(Vector3:New(1, 2, 3))
    k:OffsetPosition(Vector3:New(1, 0, 0))
    k:WarpEulerAngles(Vector3:New(0, 90, 0))
    k:OffsetPositionOriented(Vector3:New(0, 0, 1))
    k:OffsetEulerAngles(Vector3:New(0, 90, 0))
    k:WarpOrientation(Quaternion:New())
    k:OffsetOrientation(Quaternion:FromAxisAngle(Vector3:New(0, 1, 0), 90))
    moved = k.gameObject.transform:GetPosition()
    k:Teleport(Vector3:New(5, 5, 5))

    local c = body('C')
    c:SetupAsBox(Vector3:New(2, 2, 2))
    c:SetupAsCapsule(0.5, 1)
    p:CreateHingeJoint(c, Vector3:New(0, 1, 0), Vector3:New(0, -1, 0), Vector3:New(1, 0, 0), Vector3:New(1, 0, 0))
    local m = body('M')
    m:SetBodyType(BodyType.Static)
    m:SetupAsMap(TX.FindAsset('Maps/Ground'))
end
function asset:Update()
    v2, w2 = self.p:GetLinearVelocity(), self.p:GetAngularVelocity()
end", host =>
        {
            Near(host, "v1", 1, 0, 0);
            Near(host, "w1", 0, 1, 0);
            Near(host, "aniso", 1, 0.5f, 1);
            Assert.Equal(0.25f, Num(host, "friction"));
            // The two forces add up to 120 over one step on mass 2: 120/60/2 = 1. Torque 48 over
            // the step against inertia 0.8 gives 48/60/0.8 = 1.
            Near(host, "v2", 0, 1, 0);                                    // force and AddForce for one 1/60 s step
            Near(host, "w2", 0, 0, 1);
            // Warp to (1,2,3), then offset along X to (2,2,3), then turn 90 degrees about Y. The
            // oriented offset (0,0,1) then becomes (1,0,0), giving (3,2,3).
            Near(host, "moved", 3, 2, 3);
            Assert.Equal(new Vector3(5, 5, 5), (Vector3)BodyOf(host, "K").GetInterpolationWorldTransform()._origin);
            // For a turn about Y alone, the quaternion's Y is sin(angle/2), so this recovers the
            // 90 degrees left by WarpOrientation then OffsetOrientation.
            Assert.Equal(90, MathHelper.ToDegrees(2 * MathF.Asin(Find(host, "K").GetPrimaryComponent().Orientation.Y)), 2);
            BodyOf(host, "M").GetCollisionShape().CalculateLocalInertia(1, out IndexedVector3 inertia);
            Assert.True(inertia.Y > 0);
        });
    }

    [Fact]
    public void DestroyedObjectOrRemovedComponentLeavesTheWorld()
    {
        Run(4, @"
function asset:Awake()
    self.a, self.b = body('A'), body('B')
end
function asset:Update()
    if self.a then TX.Destroy(self.a.gameObject) TX.Destroy(self.b) self.a = nil end
end", host =>
        {
            // The physics world's body list is private, so it is read by reflection. Only the
            // ground's body may remain.
            var bodies = (List<RigidBody>)typeof(DiscreteDynamicsWorld).GetField("m_bodies", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.World.GetPhysicsWorld());
            Assert.Equal(new[] { BodyOf(host, "Ground") }, bodies);
            // Destroying the component removes it from B, while B itself stays.
            Assert.Empty(Find(host, "B").GetComponentsByType(typeof(PhysicsComponent)));
        });
    }

    /// <summary>
    /// Velocities are read inside Awake before any step, so gravity plays no part. Frozen X and Z
    /// drop those parts of the impulse, and frozen Y rotation drops that part of the spin. After
    /// unfreezing, X takes the next impulse. B's freeze, set while static, still holds once it
    /// turns dynamic.
    /// </summary>
    [Fact]
    public void FreezeFlagsSetTheFactorsOfDynamicBodies()
    {
        // A box of size 1 and mass 1 turns at 6 rad/s per unit of torque impulse.
        Run(2, @"
function asset:Awake()
    local a = body('A')
    a:FreezePosition(true, false, true)
    a:FreezeRotation(false, true, false)
    a:ApplyImpulse(Vector3:New(1, 1, 1))
    a:ApplyTorqueImpulse(Vector3:New(1, 1, 1))
    va, wa = a:GetLinearVelocity(), a:GetAngularVelocity()
    a:FreezePosition(false, false, false)
    a:ApplyImpulse(Vector3:New(1, 0, 0))
    freed = a:GetLinearVelocity()
    local b = body('B')
    b:SetBodyType(BodyType.Static)
    b:FreezePosition(false, true, false)
    b:SetBodyType(BodyType.Dynamic)
    b:ApplyImpulse(Vector3:New(1, 1, 1))
    vb = b:GetLinearVelocity()
end", host =>
        {
            Near(host, "va", 0, 1, 0);
            Near(host, "wa", 6, 0, 6);
            Near(host, "freed", 1, 1, 0);
            Near(host, "vb", 1, 0, 1);
        });
    }

    /// <summary>
    /// 1.50 comes from the box inertia m(1+1)/12 = 4·2/12 ≈ 0.67, and 1/0.67 = 1.5. S turns dynamic
    /// last and then behaves like D.
    /// </summary>
    [Fact]
    public void MassAndInertiaFollowTheBodyType()
    {
        // Size 1, mass 4: an impulse of 4 gives 1 unit/s, a torque impulse of 1 gives 1.5 rad/s. Static and
        // kinematic bodies keep mass 0 whatever SetMass says, until they turn dynamic.
        Run(2, @"
function asset:Awake()
    local function kick(p, type)
        p:SetBodyType(type)
        p:SetMass(4)
        p:ApplyImpulse(Vector3:New(4, 0, 0))
        p:ApplyTorqueImpulse(Vector3:New(0, 1, 0))
        return string.format('%.2f %.2f', p:GetLinearVelocity().x + 0, p:GetAngularVelocity().y + 0)
    end
    local s = body('S')
    result = kick(body('D'), BodyType.Dynamic) .. ', ' .. kick(s, BodyType.Static) .. ', ' .. kick(body('K'), BodyType.Kinematic) .. ', ' .. kick(s, BodyType.Dynamic)
end", host => Assert.Equal("1.00 1.50, 0.00 0.00, 0.00 0.00, 1.00 1.50", host.World.GetScriptApi().Lua["result"]));
    }

    [Fact]
    public void MovingAStaticBodyFailsWithTheCodesMessage()
    {
        // The error reaches Lua as a .NET exception whose InnerException carries the runtime's
        // message. The body stays at 10.
        Run(2, @"
function asset:Awake()
    local s = body('S')
    s:SetBodyType(BodyType.Static)
    local ok, err = pcall(function() s:Teleport(Vector3:New(1, 1, 1)) end)
    message = err.InnerException.Message
end", host =>
        {
            Assert.Equal("You cannot move or teleport static body.", host.World.GetScriptApi().Lua["message"]);
            Assert.Equal(10, BodyOf(host, "S").GetInterpolationWorldTransform()._origin.Y);
        });
    }
}
