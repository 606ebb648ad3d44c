/*
 * Each test runs the sample game with Lua sources that become Scripts/Script0, Script1 and so on,
 * all on the Behaviors object, and reads the global r back through RunScripts. Most scripts build
 * r with the helpers. The expected strings record the order in which behaviours wake, start,
 * update and take messages, and the values that transforms and math types give.
 */
using System;
using System.IO;
using System.Linq;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.Runtime;
using Xunit;

/// <summary>Lua scripting in the running sample game: behaviours, game objects and scenes, transforms, math types.</summary>
public class ScriptingTests
{
    /// <summary>
    /// Lua helpers for the scripts below: add(...) appends each value and a space to the global r; f rounds a number
    /// to a tenth; v writes a vector as x,y,z; names lists objects' names.
    /// </summary>
    const string Helpers = """
        r = ""
        local function add(...) for i = 1, select("#", ...) do r = r .. tostring((select(i, ...))) .. " " end end
        local function f(x) return string.format("%g", math.floor(x * 10 + 0.5) / 10) end
        local function v(a) return f(a.x) .. "," .. f(a.y) .. "," .. f(a.z) end
        local function names(list) local t = {} for i, o in ipairs(list) do t[i] = o:GetName() end return table.concat(t, ",") end
        """ + "\n";

    /// <summary>
    /// frames is how many frames the game runs, and the result is whatever r holds then.
    /// </summary>
    static string Run(int frames, params string[] sources) => Convert.ToString(GameRunner.RunScripts(frames, "r", sources));

    [Fact]
    public void BehavioursRunTheirFunctionsTakeMessagesAndOutliveAFailingScript()
    {
        // The runtime writes script errors to standard error. It is captured here and restored in
        // finally, even if the run throws.
        var errors = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(errors);
        string log;
        try
        {
            // Script0 logs each call. On its first Update it makes "Added" with Script0 and adds a
            // component to its own object mid-update, and on its second it sends Hello. Script1
            // sets an empty name every frame and fails. Script2 is a new text script's content.
            log = Run(4, Helpers + """
                function asset:Awake() add("Awake", self.gameObject:GetName()) end
                function asset:Start() add("Start", self.gameObject:GetName()) end
                function asset:Update()
                    self.n = (self.n or 0) + 1
                    add("Update" .. self.n, self.gameObject:GetName())
                    if self.n == 2 then self.gameObject:SendMessage("Hello", { n = self.n }) end
                    if self.n == 1 and not added then
                        added = true
                        TX.CreateGameObject("Added"):CreateScriptedBehavior(TX.FindAsset("Scripts/Script0"))
                        self.gameObject:CreateComponent("ModelRenderer") -- while this object's components update
                    end
                end
                function asset:Hello(args) add("Hello" .. args.n, self.gameObject:GetName()) end
                """, "function asset:Update() self.gameObject:SetName('') end", new Script(0, true, false).Content);
        }
        finally
        {
            Console.SetError(stderr);
        }
        // Added wakes and starts as soon as it is made, before Behaviors' next update. SendMessage
        // calls Hello at once, and Added's own updates begin the frame after.
        Assert.StartsWith("Awake Behaviors Start Behaviors Update1 Behaviors Awake Added Start Added Update2 Behaviors Hello2 Behaviors Update1 Added ", log);
        Assert.Contains("Update3 Behaviors Update2 Added Hello2 Added ", log);
        // The failing script is logged with the C# side's own message, every frame, and the game goes on.
        Assert.Contains("Error executing script Scripts/Script1 in node 'Behaviors'", errors.ToString());
        Assert.Contains("Object name cannot be null or empty.", errors.ToString());
        // The content a new text script starts with loads.
        Assert.DoesNotContain("Scripts/Script2", errors.ToString());
    }

    /// <summary>
    /// Trace: A0, then the A1 it adds, then the loaded Script1's A1. Next comes S0, whose append
    /// wakes the copies' A0 and A1 at once, with made already set. S1 S1 finish the first Start
    /// round. The copies' S0 S1 come next frame, and their S0 appends nothing because they have a
    /// parent.
    /// </summary>
    [Fact]
    public void EveryLoadedBehaviourWakesBeforeAnyStarts()
    {
        // Script0's Awake adds a Script1 behaviour to its object, which wakes at once and starts with the others;
        // its Start appends the scene under a holder: the copies wake at once and start next frame.
        Assert.Equal("A0A1A1S0A0A1S1S1S0S1", Run(3, """
            function asset:Awake()
                r = (r or "") .. "A0"
                if not made then made = true self.gameObject:CreateScriptedBehavior(TX.FindAsset("Scripts/Script1")) end
            end
            function asset:Start()
                r = r .. "S0"
                if not self.gameObject:GetParent() then TX.AppendScene(TX.FindAsset("Scenes/Main"), TX.CreateGameObject("Holder")) end
            end
            """, "function asset:Awake() r = r .. 'A1' end function asset:Start() r = r .. 'S1' end"));
    }

    [Fact]
    public void PropertiesTakeTheScenesValueElseTheScriptsDefault()
    {
        // Judging by the result, a property line gives a name, type, default and, optionally, the
        // scene's value. Behaviors gets 2.5, fromScene and true, while Made gets its argument 4
        // and the defaults. count has no scene value, and numbers print as floats, such as 7.0.
        Assert.Equal("Behaviors 2.5 fromScene true 7.0 Made 4 none false 7.0 ", Run(1, Helpers + """
            -- property speed number 1 2.5
            -- property label string none fromScene
            -- property flag boolean false true
            -- property count number 7
            local script = asset
            function asset:Awake()
                add(self.gameObject:GetName(), self.speed, self.label, self.flag, self.count)
                if not made then made = true TX.CreateGameObject("Made"):CreateScriptedBehavior(script, { speed = 4 }) end
            end
            """));
    }

    [Fact]
    public void GameObjectsAndScenesAreMadeFoundAndLoadedFromScripts()
    {
        int drawn = 0;
        // The first root Start builds objects, appends and instantiates the scene, then calls
        // LoadScene, which leaves the six roots in place for now. The reloaded scene's Start logs
        // its roots and exits.
        GameRunner.Run(GameRunner.WriteGame(Helpers + """
            function asset:Start()
                if self.gameObject:GetParent() then return end
                if started then add("reloaded", names(TX.GetRootGameObjects())) TX.Exit() return end
                started = true
                local a, c, crate, scene = TX.CreateGameObject("A"), TX.CreateGameObject("C"), TX.FindGameObject("Crate"), TX.FindAsset("Scenes/Main", "Scene")
                local b = TX.CreateGameObject("B", a)
                c:SetParent(a)
                c:SetName("C2")
                add(names(a:GetChildren()), c:GetParent():GetName(), a:FindChild("C2"):GetName(), a:GetParent())
                add(crate:GetComponent("ModelRenderer") == crate.modelRenderer, crate:GetComponent("Camera"), b:CreateComponent("Camera") == b:GetComponent("Camera"))
                add(self.gameObject:GetScriptedBehavior(TX.FindAsset("Scripts/Script0")) == self, TX.FindAsset("Maps/Ground", "Model"), TX.FindAsset("Maps/Ground", "Map"):GetPathInPackage())
                TX.AppendScene(scene, b)
                local copy = TX.Instantiate("Copy", scene, c)
                add(names(b:GetChildren()), copy:GetParent():GetName(), names(copy:GetChildren()), copy:FindChild("Crate").modelRenderer ~= nil, names(TX.GetRootGameObjects()))
                TX.LoadScene(scene)
                add(#TX.GetRootGameObjects())
            end
            """), 60, host =>
        {
            // Crate has no Camera and Maps/Ground is not a Model asset, so both give nil. The Copy
            // under C2 holds the scene's roots.
            Assert.Equal("B,C2 A C2 nil true nil true true nil Maps/Ground Camera,Crate,Ground,Behaviors,Text C2 Camera,Crate,Ground,Behaviors,Text true "
                + "Camera,Crate,Ground,Behaviors,Text,A 6 reloaded Camera,Crate,Ground,Behaviors,Text ", host.World.GetScriptApi().Lua["r"]);
            // After the reload, only the scene's five objects remain.
            Assert.Equal(5, host.World.GetSceneTree().NodesById.Count);
        }, (host, frame) => drawn = frame + 1);
        Assert.True(drawn < 5, "TX.Exit ends the game");
    }

    [Fact]
    public void DestroyWaitsForTheEndOfTheFrameAndADestroyedObjectCannotBeMoved()
    {
        // In the frame of Destroy, Q and the Crate's renderer are still found, and the root count
        // 5 leaves P out. The next frame, all three are gone. Setting P's parent fails at once.
        Assert.Equal("true true 5 You can't set the parent of a destroyed object. nil nil nil ", Run(3, Helpers + """
            function asset:Update()
                n = (n or 0) + 1
                if n == 1 then
                    local p = TX.CreateGameObject("P")
                    local q = TX.CreateGameObject("Q", p)
                    TX.Destroy(p)
                    TX.Destroy(q)
                    TX.Destroy(TX.FindGameObject("Crate").modelRenderer)
                    local ok, e = pcall(function() p:SetParent(TX.FindGameObject("Crate")) end)
                    add(TX.FindGameObject("Q") ~= nil, TX.FindGameObject("Crate"):GetComponent("ModelRenderer") ~= nil, #TX.GetRootGameObjects(), e.InnerException.Message)
                elseif n == 2 then
                    add(TX.FindGameObject("P"), TX.FindGameObject("Q"), TX.FindGameObject("Crate"):GetComponent("ModelRenderer"))
                end
            end
            """));
    }

    [Fact]
    public void TransformsMoveAndTurnFromScripts()
    {
        // With no parent, local equals world. After the 90-degree turn, Move and MoveLocal reach
        // (1,2,0). MoveOriented turns (0,0,-1) into (-1,0,0), giving (0,2,0). The turns then add
        // 45 about Y and 10 about X. Starting from no rotation, 90 then -30 about Y leave 60.
        // Vector3:New(2) sets all three parts.
        Assert.Equal("1,2,0 0,2,0 0,2,-1 0,135,0 10,135,0 0,60,0 1,1,1 2,2,2 ", Run(2, Helpers + """
            function asset:Awake()
                local t = self.gameObject.transform
                t:SetEulerAngles(Vector3:New(0, 90, 0))
                t:Move(Vector3:New(1, 0, 0)) t:MoveLocal(Vector3:New(0, 2, 0)) add(v(t:GetPosition()))
                t:MoveOriented(Vector3:New(0, 0, -1)) add(v(t:GetLocalPosition()))
                t:SetLocalPosition(Vector3:New(0, 2, -1)) add(v(t:GetPosition()))
                t:RotateEulerAngles(Vector3:New(0, 45, 0)) add(v(t:GetEulerAngles()))
                t:RotateLocalEulerAngles(Vector3:New(10, 0, 0)) add(v(t:GetLocalEulerAngles()))
                t:SetLocalOrientation(Quaternion:New())
                t:Rotate(Quaternion:FromAxisAngle(Vector3:New(0, 1, 0), 90)) t:RotateLocal(Quaternion:FromAxisAngle(Vector3:New(0, 1, 0), -30))
                add(v(t:GetEulerAngles()), v(t:GetLocalScale()))
                t:SetLocalScale(Vector3:New(2)) add(v(t:GetLocalScale()))
            end
            """));
    }

    /// <summary>
    /// A table missing z, a string y and a quaternion without w are refused and leave the position
    /// at 0,0,0. A full table is taken.
    /// </summary>
    [Fact]
    public void VectorAndQuaternionTablesNeedEachFieldAsANumber()
    {
        // One refused call a frame: NLua on Linux can't catch a second .NET exception within one call into Lua.
        Assert.Equal("false 0,0,0 false 0,0,0 false true 1,2.5,3 ", Run(5, Helpers + """
            function asset:Update()
                n = (n or 0) + 1
                local t = self.gameObject.transform
                if n == 1 then add((pcall(t.SetPosition, t, { x = 1, y = 2 })), v(t:GetPosition()))
                elseif n == 2 then add((pcall(t.SetPosition, t, { x = 1, y = "2", z = 3 })), v(t:GetPosition()))
                elseif n == 3 then add((pcall(t.SetOrientation, t, { x = 0, y = 0, z = 0 })))
                elseif n == 4 then add((pcall(t.SetPosition, t, { x = 1, y = 2.5, z = 3 })), v(t:GetPosition())) end
            end
            """));
    }

    [Fact]
    public void WorldValuesFollowTheParentChainAndSetParentKeepsThem()
    {
        // C's local (0,0,-5), turned 90 degrees with P, gives (-5,0,0); adding P's (10,0,0) gives
        // (5,0,0). Doubling P's scale makes it (0,0,0). S keeps its world values when parented.
        // SetParent(nil, true) keeps the local ones instead: (3,4,5) minus (10,0,0) is (-7,4,5),
        // turned back to (-5,4,-7) and halved to (-2.5,2,-3.5).
        Assert.Equal("5,0,0 0,45,0 0,135,0 0,0,0 3,4,5 0.5,0.5,0.5 0,0,0 -2.5,2,-3.5 ", Run(2, Helpers + """
            function asset:Awake()
                local p, s = TX.CreateGameObject("P"), TX.CreateGameObject("S")
                local c = TX.CreateGameObject("C", p)
                p.transform:SetPosition(Vector3:New(10, 0, 0))
                c.transform:SetLocalPosition(Vector3:New(0, 0, -5))
                p.transform:SetEulerAngles(Vector3:New(0, 90, 0))
                c.transform:SetEulerAngles(Vector3:New(0, 135, 0))
                add(v(c.transform:GetPosition()), v(c.transform:GetLocalEulerAngles()), v(c.transform:GetEulerAngles()))
                p.transform:SetLocalScale(Vector3:New(2))
                add(v(c.transform:GetPosition()))
                s.transform:SetPosition(Vector3:New(3, 4, 5))
                s:SetParent(p)
                add(v(s.transform:GetPosition()), v(s.transform:GetLocalScale()), v(s.transform:GetEulerAngles()))
                s:SetParent(nil, true)
                add(v(s.transform:GetPosition()))
            end
            """));
    }

    [Fact]
    public void MathTypesComputeInLua()
    {
        // Some values traced: |(3,4,0)| = 5, and 1·4+2·5+3·6 = 32. A 90-degree turn about Y gives
        // x,y,z (0,0.7,0) and w 0.7, and it turns X into (0,0,-1). A ray from height 10 going down
        // meets the plane y = 2 after 8, while one going up gives nil. Vector2:New(1) adds 1 to
        // both parts, and bgr reverses the order.
        Assert.Equal("5,7,9 3,3,3 2,4,6 2,2.5,3 -1,-2,-3 true 5 0.6,0.8,0 32 0,0,1 90 0,0.7,0 0.7 true 0,0,-1 0,1,0 8 nil 3 5 (4, 5) (0, 0.5, 1, 1) ", Run(1, Helpers + """
            local a, b, n, x, y = Vector3:New(1, 2, 3), Vector3:New(4, 5, 6), Vector3:New(3, 4, 0), Vector3:New(1, 0, 0), Vector3:New(0, 1, 0)
            add(v(a + b), v(b - a), v(a * 2), v(b / 2), v(-a), a == Vector3:New(1, 2, 3))
            add(f(n:Length()), v(n:Normalized()), Vector3.Dot(a, b), v(Vector3.Cross(x, y)), f(Vector3.AngleBetween(x, y * 2)))
            local q = Quaternion:FromAxisAngle(y, 90)
            add(v(q), f(q.w), math.abs(Quaternion.Dot(q, Quaternion:FromEulerAngles(Vector3:New(0, 90, 0))) - 1) < 1e-6, v(q * x), v(q * q))
            local plane = Plane:New(y, -2)
            add(f(Ray:New(y * 10, -y):IntersectsPlane(plane)), Ray:New(y * 10, y):IntersectsPlane(plane), f(plane:DotCoordinate(y * 5)))
            add(f(Vector2:New(3, 4):Length()), Vector2:New(3, 4) + Vector2:New(1), TX.Color:New(1, 0.5, 0).bgr)
            """));
    }

    [Fact]
    public void EveryScriptApiVersionRegistersExistingMethods()
    {
        // Each pass writes one script in the calling style the comment below gives for that
        // version, then runs it for one frame.
        for (ushort version = 0; version <= 5; version++)
        {
            string dir = Directory.CreateTempSubdirectory("version").FullName, file = Path.Combine(dir, "Script0.lua");
            // Version 0 moves by three numbers, below 2 Rotate takes Euler angles, below 4 GetScriptedBehavior takes a name.
            File.WriteAllText(file, "function asset:Awake() local t = self.gameObject.transform "
                + (version < 1 ? "t:SetPosition(1, 2, 3) t:Rotate(0, 90, 0) " : "t:SetPosition(Vector3:New(1, 2, 3)) ")
                + (version == 1 ? "t:Rotate(Vector3:New(0, 90, 0)) " : version > 1 ? "t:Rotate(Quaternion:FromAxisAngle(Vector3:New(0, 1, 0), 90)) " : "")
                + "r = tostring(self.gameObject:GetScriptedBehavior(" + (version < 4 ? "'Scripts/Script0'" : "TX.FindAsset('Scripts/Script0')") + ") == self) "
                + ".. tostring(vec3 ~= nil) .. tostring(Vector2 ~= nil) .. math.floor(t:GetEulerAngles().y + 0.5) end");
            var package = SampleGame.Build(new[] { file });
            // The version is set on the built package through reflection before saving.
            typeof(GamePackage).GetProperty(nameof(GamePackage.ScriptAPIVersion)).SetValue(package, version);
            SampleGame.Save(package, dir);
            GameRunner.Run(dir, 1, host =>
            {
                // vec3 is expected below version 3 and Vector2 from version 5 on. Every style must
                // still turn by 90 and find the behaviour.
                Assert.Equal("true" + (version < 3 ? "true" : "false") + (version >= 5 ? "true" : "false") + "90", host.World.GetScriptApi().Lua["r"]);
                // Whatever the style, the Behaviors object ends at (1,2,3).
                Assert.Equal(new Microsoft.Xna.Framework.Vector3(1, 2, 3), host.World.GetSceneTree().NodesById.Values.Single(o => o.Name == "Behaviors").GetPrimaryComponent().Position);
            });
        }
    }
}
