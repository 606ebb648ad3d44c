/*
 * Runs the sample game with Lua scripts that drive a map renderer. It then checks either pixels
 * read from the back buffer or a result string left in a Lua global. Frames keys each captured
 * frame by the Lua global phase, so a script marks which state a frame shows by setting phase.
 * Colours are compared with the sample tile set's quad colours within a small tolerance. The last
 * tests use reflection on MonoGame's internal thread queue and resource list to watch vertex and
 * index buffers, and build block geometry directly to compare texture coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CraftStudio.Render.Map;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Xunit;

/// <summary>Maps from scripts: every block shape drawn, blocks read and written with redraw, map and tile set switched, picking.</summary>
public class MapTests
{
    /// <summary>Runs the sample game with the script; gives the last frame drawn while the Lua global phase had each value.</summary>
    static Dictionary<long, Color[]> Frames(string lua, int frames, Action<GameHost> check = null)
    {
        // A later frame with the same phase overwrites an earlier one, so each key holds the last
        // frame drawn in that phase.
        var shots = new Dictionary<long, Color[]>();
        GameRunner.Run(GameRunner.WriteGame(lua), frames, check, (game, frame) =>
        {
            var pixels = new Color[game.GraphicsDevice.PresentationParameters.BackBufferWidth * game.GraphicsDevice.PresentationParameters.BackBufferHeight];
            game.GraphicsDevice.GetBackBufferData(pixels);
            // Until the script sets phase, the global is nil and the frame is filed under 0.
            shots[Convert.ToInt64(((GameHost)game).World.GetScriptApi().Lua["phase"] ?? 0L)] = pixels;
        });
        return shots;
    }

    /// <summary>
    /// Takes the top three bytes of the packed quad colour as red, green and blue. The lowest byte
    /// is not used.
    /// </summary>
    static Color Tile(int quad) => new Color((byte)(SampleGame.QuadColours[quad] >> 24), (byte)(SampleGame.QuadColours[quad] >> 16), (byte)(SampleGame.QuadColours[quad] >> 8));
    /// <summary>
    /// A summed channel difference under 8 allows for filtering and rounding when the tile texture
    /// is sampled.
    /// </summary>
    static bool Near(Color a, Color b) => Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B) < 8;
    /// <summary>
    /// Assumes an 800-pixel-wide back buffer.
    /// </summary>
    static Color At(Color[] frame, int x, int y) => frame[y * 800 + x];

    /// <summary>
    /// Rounds to two decimals so that values such as √2 / 2 print as 0.71.
    /// </summary>
    const string Round = "function Round ( v ) return math.floor ( v * 100 + 0.5 ) / 100 end\n";

    /// <summary>
    /// A format string whose placeholder takes the camera position. The camera is pitched -90
    /// degrees to look straight down. Start also stores the map and a frame counter for Update.
    /// </summary>
    const string LookDown = @"
        function asset:Start ()
            TX.FindGameObject ( 'Camera' ).transform:SetPosition ( Vector3:New ( {0} ) )
            TX.FindGameObject ( 'Camera' ).transform:SetEulerAngles ( Vector3:New ( -90, 0, 0 ) )
            self.map, self.frame = TX.FindGameObject ( 'Ground' ).mapRenderer:GetMap (), 0
        end
        ";

    [Fact]
    public void EveryShapeIsDrawnWithTheTileSetTexture()
    {
        // The sample map holds each shape in each orientation; each quad of a block type has its own tile colour, and
        // only the stairs corner has a twelfth quad.
        Color[] frame = Frames("", 40)[0];
        // Twelve quad colours: every block type's quads plus the stairs corner's extra one.
        for (int quad = 0; quad < 12; quad++)
            Assert.Contains(frame, p => Near(p, Tile(quad)));
    }

    [Fact]
    public void MapRendererSwitchesMapTileSetAndOpacity()
    {
        var shots = Frames(@"
            function asset:Start ()
                local ground = TX.FindGameObject ( 'Ground' ).mapRenderer
                local tiles, copy, copyTiles = ground:GetTileSet (), TX.Map.LoadFromPackage ( 'Maps/Ground' ), TX.TileSet.new ( 'TileSets/Blocks' )
                ground:SetMap ( copy )
                mapSet = ground:GetMap () == copy and ground:GetTileSet () == tiles
                ground:SetTileSet ( copyTiles )
                ground:SetOpacity ( 0.5 )
                tileSetSet = ground:GetTileSet () == copyTiles and ground:GetOpacity () == 0.5
            end", 40, host => Assert.Equal(new object[] { true, true }, new[] { host.World.GetScriptApi().Lua["mapSet"], host.World.GetScriptApi().Lua["tileSetSet"] }));
        // A floor tile in front of the crate: drawn, but no more in its own colour once the map is half transparent.
        Color floor = At(shots[0], 400, 300);
        // A red channel above 0x30 shows the tile was drawn. At half opacity it blends with what
        // lies behind, so it no longer matches tile colour 5.
        Assert.True(floor.R > 0x30 && !Near(floor, Tile(5)), floor.ToString());
    }

    [Fact]
    public void BlocksSetAndClearedByAScriptAreRedrawn()
    {
        // The camera sits above block (3, 0, 2). A block is set at frame 30 and cleared at frame
        // 90, and phase marks each state only if the reads agree with what was written.
        var shots = Frames(string.Format(LookDown, "3, 6, 2") + @"
            function asset:Update ()
                self.frame = self.frame + 1
                if self.frame == 30 then
                    self.map:SetBlockAt ( 3, 0, 2, 1, BlockOrientation.East )
                    phase = self.map:GetBlockIDAt ( 3, 0, 2 ) == 1 and self.map:GetBlockOrientationAt ( 3, 0, 2 ) == BlockOrientation.East and 1
                elseif self.frame == 90 then
                    self.map:SetBlockAt ( 3, 0, 2, BlockOrientation.NoneId )
                    phase = self.map:GetBlockIDAt ( 3, 0, 2 ) == 255 and 2
                end
            end", 150);
        // Straight down on the floor tile's top, then on the slope's slanted face, then on the floor again.
        Assert.True(Near(At(shots[0], 400, 240), Tile(5)));
        // Block 1 facing east shows its slanted face under the camera, in quad colour 2.
        Assert.True(Near(At(shots[1], 400, 240), Tile(2)));
        Assert.True(Near(At(shots[2], 400, 240), Tile(5)));
    }

    [Fact]
    public void LoadedCopyChangesWithoutTouchingTheOriginal()
    {
        // The copy's block is changed to 0 while the original and a fresh load still read 255, so
        // LoadFromPackage gives an independent map. The tile set reports a size of 16, shape Slope
        // for block 1 and SlopeCorner for block 10.
        Assert.Equal("0 255 255 true | 16 Slope SlopeCorner", GameRunner.RunScripts(2, "result", @"
            function asset:Start ()
                local original = TX.FindGameObject ( 'Ground' ).mapRenderer:GetMap ()
                local copy = TX.Map.LoadFromPackage ( 'Maps/Ground' )
                copy:SetBlockAt ( 0, 0, 2, 0 )
                local tiles = TX.FindGameObject ( 'Ground' ).mapRenderer:GetTileSet ()
                result = table.concat ( { copy:GetBlockIDAt ( 0, 0, 2 ), original:GetBlockIDAt ( 0, 0, 2 ), TX.Map.LoadFromPackage ( 'Maps/Ground' ):GetBlockIDAt ( 0, 0, 2 ),
                    tostring ( copy.original.Id ~= original.original.Id ), '|', tiles:GetTileSize (), tostring ( tiles:GetBlockTypeShape ( 1 ) ):match ( '%a+' ),
                    tiles:GetBlockTypeShape ( 10 ) == BlockShape.SlopeCorner and 'SlopeCorner' }, ' ' )
            end"));
    }

    [Fact]
    public void CameraRayPicksTheBlockUnderTheScreenCentre()
    {
        // The ray through the screen centre hits block (0, -1, 0) with id 0. The cell before the
        // hit, (0, 0, 0), is empty (255). The hit is 5.90 away, and the face's normal points up.
        Assert.Equal("0 -1 0 id 0 | 0 0 0 id 255 | 5.90 | (0, 1, 0)", GameRunner.RunScripts(10, "result", string.Format(LookDown, "0.2, 6, 0.3") + @"
            function asset:Update ()
                self.frame = self.frame + 1
                if self.frame ~= 5 then return end
                local ray = TX.FindGameObject ( 'Camera' ).camera:CreateRay ( { x = 400, y = 240 } )
                local distance, normal, hit, before = ray:IntersectsMapRenderer ( TX.FindGameObject ( 'Ground' ).mapRenderer )
                result = string.format ( '%d %d %d id %d | %d %d %d id %d | %.2f | %s', hit.x, hit.y, hit.z, self.map:GetBlockIDAt ( hit.x, hit.y, hit.z ),
                    before.x, before.y, before.z, self.map:GetBlockIDAt ( before.x, before.y, before.z ), distance, tostring ( normal ) )
            end"));
    }

    [Fact]
    public void BlockCoordinatesFloorIntoChunks()
    {
        // Script coordinates count from the map's first block (16, 16, 16); a chunk is 32 blocks a side.
        Map map = null;
        string result = null;
        // Writes ids 1 to 4 at X = -17, -16, 15 and 16, at the chunk edges on either side of the
        // map's first block.
        GameRunner.Run(GameRunner.WriteGame(@"
            function asset:Start ()
                local map = TX.FindGameObject ( 'Ground' ).mapRenderer:GetMap ()
                for i, x in ipairs ( { -17, -16, 15, 16 } ) do map:SetBlockAt ( x, 100, 0, i ) end
                result = table.concat ( { map:GetBlockIDAt ( -17, 100, 0 ), map:GetBlockIDAt ( -16, 100, 0 ), map:GetBlockIDAt ( 15, 100, 0 ), map:GetBlockIDAt ( 16, 100, 0 ),
                    map:GetBlockIDAt ( 500, -500, 500 ), tostring ( map:GetBlockOrientationAt ( 500, -500, 500 ) ) }, ' ' )
            end"), 2, host =>
        {
            map = (Map)host.GamePackage.Assets[SampleGame.MapId];
            result = (string)host.World.GetScriptApi().Lua["result"];
        });
        // A position far outside the map reads as empty (255) with the North orientation.
        Assert.Equal("1 2 3 4 255 North: 0", result);
        // X = -17 becomes -1 from the map's first block, which lands in chunk -1 at local 31. Y =
        // 100 becomes 116, which is chunk 3 at local 20. Z = 0 becomes 16, which is chunk 0 at
        // local 16.
        Assert.Equal(1, map.Chunks[new IntVector3(-1, 3, 0)].GetBlockIDAt(new IntVector3(31, 20, 16)));
        // X = 16 becomes 32, which is the first block of chunk 1.
        Assert.Equal(4, map.Chunks[new IntVector3(1, 3, 0)].GetBlockIDAt(new IntVector3(0, 20, 16)));
    }

    [Fact]
    public void OrientationsTurnTheBlockByQuarterTurns()
    {
        // The sample's slopes in the orientations North, East, South, West; straight down each hits its slanted face.
        Assert.Equal("North East South West true | (0, 0.71, 0.71) (0.71, 0.71, 0) (0, 0.71, -0.71) (-0.71, 0.71, 0)", GameRunner.RunScripts(2, "result", Round + @"
            function asset:Start ()
                local ground = TX.FindGameObject ( 'Ground' ).mapRenderer
                local names, normals = {}, {}
                for i, x in ipairs ( { -7, -5, -3, -1 } ) do
                    names [ i ] = tostring ( ground:GetMap ():GetBlockOrientationAt ( x, 0, -4 ) ):match ( '%a+' )
                    local _, n = Ray:New ( Vector3:New ( x, 5, -4 ), Vector3:New ( 0, -1, 0 ) ):IntersectsMapRenderer ( ground )
                    normals [ i ] = string.format ( '(%g, %g, %g)', Round ( n.x ), Round ( n.y ), Round ( n.z ) )
                end
                result = table.concat ( names, ' ' ) .. ' ' .. tostring ( BlockOrientation.Default == BlockOrientation.North ) .. ' | ' .. table.concat ( normals, ' ' )
            end"));
    }

    [Fact]
    public void PickingWalksPastTheFirstChunkOfAScaledMap()
    {
        // The map at twice its size: blocks two chunks away west and north, none upward.
        Assert.Equal("39 -20 0 0 -19 0 0 (1, 0, 0) | 99 0 0 -50 0 0 -49 (0, 0, 1) | nil", GameRunner.RunScripts(2, "result", Round + @"
            function asset:Start ()
                local ground = TX.FindGameObject ( 'Ground' )
                ground.mapRenderer:GetMap ():SetBlockAt ( -20, 0, 0, 0 )
                ground.mapRenderer:GetMap ():SetBlockAt ( 0, 0, -50, 0 )
                ground.transform:SetLocalScale ( Vector3:New ( 2, 2, 2 ) )
                local function pick ( direction )
                    local d, n, hit, before = Ray:New ( Vector3:New ( 0, 1, 0 ), direction ):IntersectsMapRenderer ( ground.mapRenderer )
                    return d and string.format ( '%g %d %d %d %d %d %d (%g, %g, %g)', Round ( d ), hit.x, hit.y, hit.z, before.x, before.y, before.z, Round ( n.x ), Round ( n.y ), Round ( n.z ) ) or 'nil'
                end
                result = pick ( Vector3:New ( -1, 0, 0 ) ) .. ' | ' .. pick ( Vector3:New ( 0, 0, -1 ) ) .. ' | ' .. pick ( Vector3:New ( 0, 1, 0 ) )
            end"));
    }

    [Fact]
    public void AChunkDisposedWhileItsBuildRunsFreesTheBuffersTheBuildMade()
    {
        GameRunner.Run(GameRunner.WriteGame(""), 2, host =>
        {
            // Queued graphics work is run first so that buffers from earlier frames are already
            // counted in before.
            GameRunner.FlushGraphicsWork();
            // Run is MonoGame's internal method that carries out work queued for the UI thread.
            // Calling it here lets this thread complete the build's graphics work.
            var run = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic);
            Func<string, object> field = name => typeof(GraphicsDevice).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.GraphicsDevice);
            var resources = (List<WeakReference>)field("_resources");
            // The device's resource list is read under its own lock, because other threads add to
            // it while the build runs.
            Func<GraphicsResource[]> buffers = () => { lock (field("_resourcesLock")) return resources.Select(r => r.Target).OfType<GraphicsResource>().Where(r => r is VertexBuffer || r is IndexBuffer).ToArray(); };
            var before = buffers();
            var tileSet = (TileSet)host.GamePackage.Assets[SampleGame.TileSetId];
            // Takes the first map chunk with any non-empty block (anything other than 255), so the
            // build has geometry and makes buffers.
            var mapChunk = ((Map)host.GamePackage.Assets[SampleGame.MapId]).Chunks.Values.First(c => c.BlockIDs.Any(id => id != 255));
            var chunk = new RenderedMapChunk(host.GraphicsDevice);
            // The build gets the texture size, the tile set, a scale and the chunk, and runs on
            // its own thread so that this thread can pump its graphics work.
            var build = new Thread(() => chunk.SetContent(new Vector2(256, 256), tileSet, 0.0625f, mapChunk));
            GraphicsResource[] made;
            lock (chunk)
            {
                // The build makes its buffers past its last check (this thread runs the work it hands to the UI
                // thread), then waits for the chunk: the chunk is disposed in between.
                build.Start();
                // Work is pumped until the build's new buffers appear. Only then is the chunk
                // disposed, while the build is still waiting.
                do { run.Invoke(null, null); made = buffers().Except(before).ToArray(); } while (made.Length == 0);
                chunk.Dispose();
            }
            while (build.IsAlive) run.Invoke(null, null);
            // Every buffer the build made, and any new one still listed, must end up disposed.
            Assert.All(made.Concat(buffers().Except(before)), b => Assert.True(b.IsDisposed));
        });
    }

    /// <summary>
    /// Turned or mirrored, each quad's texture keeps the middle of its own area of the tile set: the slabs' and the
    /// post's full and half faces, the slopes' faces that reach 0.4 tile past their tile.
    /// </summary>
    [Theory]
    [InlineData(BlockShape.HorizontalSlab)]
    [InlineData(BlockShape.InvertedSlope)]
    [InlineData(BlockShape.Slope)]
    [InlineData(BlockShape.Post)]
    [InlineData(BlockShape.VerticalSlab)]
    [InlineData(BlockShape.SlopeCorner)]
    public void ATurnedOrMirroredTextureKeepsTheMiddleOfItsArea(BlockShape shape)
    {
        // Builds a block of the given shape with every quad pointing at tile (64, 64) and the same
        // transform. The tile size is 16 and the texture is 256 wide. It then prints the centre of
        // each quad's texture area in pixels.
        int quads = BlockLayout.QuadsPerShape[shape];
        Func<BlockUVQuadTransform, string> middles = transform =>
        {
            var block = BlockGeometryGenerator.CreateBlock(new BlockType(shape, BlockUVUnwrapMode.Custom, Enumerable.Repeat(new Point(64, 64), quads).ToArray(),
                Enumerable.Repeat(transform, quads).ToArray()), 16, new Vector2(256), BlockOrientation.North, null);
            // Vertices come four per quad. The centre is the middle of the quad's texture
            // coordinates, scaled to pixels, at one decimal.
            return string.Join(" ", Enumerable.Range(0, quads).Select(q => block.Vertices.Skip(q * 4).Take(4).Select(v => v.TextureCoordinate * 256).ToArray())
                .Select(uv => $"{(uv.Min(u => u.X) + uv.Max(u => u.X)) / 2:0.0},{(uv.Min(u => u.Y) + uv.Max(u => u.Y)) / 2:0.0}"));
        };
        // Every rotation and mirror must leave each quad's centre where the untransformed block
        // has it.
        foreach (var transform in new[] { BlockUVQuadTransform.Rotate90, BlockUVQuadTransform.Rotate180, BlockUVQuadTransform.Rotate270, BlockUVQuadTransform.MirrorHorizontal, BlockUVQuadTransform.MirrorVertical })
            Assert.Equal(middles(BlockUVQuadTransform.None), middles(transform));
    }
}
