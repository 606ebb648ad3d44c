/*
 * Draws a block map one chunk at a time and finds which block a ray hits. On each call,
 * RenderChunks takes the map's chunks and frees the mesh of any chunk outside the cube of chunks
 * around every camera's centre chunk. It draws the remaining chunks from a cache of
 * RenderedMapChunk meshes keyed by chunk location. A mesh is rebuilt on a pool thread when it is
 * first created, or after MarkChunkDirty or MarkAllChunksDirty. RayIntersects converts a world ray
 * into block units and walks it chunk by chunk, then block by block, testing each block's shaped
 * geometry from BlockGeometryGenerator. Both paths scale a block to TileSize * 0.0625 world units
 * and shift by half a chunk, which puts the world origin at the centre of chunk 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using CraftStudio.Render.Camera;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudio.Render.Primitives;

namespace CraftStudio.Render.Map
{
    public abstract class BaseMapRenderer
            : Renderable
    {
        TileSet                     mTileSet;

        /// <summary>
        /// Called once per RenderChunks call to get the centre chunks of the proximity cubes; it
        /// can be replaced and defaults to one chunk per camera. Duplicate entries do no harm,
        /// because ShouldRenderChunk only asks whether any entry is near. An empty list clears
        /// every chunk and draws none.
        /// </summary>
        public Func<List<IntVector3>> GetCameraCenterChunks;
        /// <summary>
        /// Owns the built meshes. An entry is disposed when ClearRenderedChunk,
        /// ClearAllRenderedChunks, a TileSet change or leaving every proximity cube removes it.
        /// </summary>
        protected Dictionary<IntVector3, RenderedMapChunk> maRenderedChunks;
        /// <summary>
        /// Locations whose mesh is rebuilt the next time they are drawn. A location with no mesh
        /// can also be listed; its first build consumes the mark.
        /// </summary>
        HashSet<IntVector3>         maDirtyChunks;
        /// <summary>
        /// A full-size cube used only by RayIntersectsWithChunk to learn which side of a block a
        /// ray enters, whatever the block's shape.
        /// </summary>
        Box                         mFullBlockBox;

        /// <summary>
        /// Half-size of the drawn region in chunks, per axis. The default of 4 keeps a cube of 1 +
        /// 2 * 4 = 9 chunks per side around each centre chunk.
        /// </summary>
        public IntVector3           ProximityCubeChunkDistance = new IntVector3(4);

        public BaseMapRenderer(Renderer _renderer)
            : base(_renderer)
        {
            maRenderedChunks                = new Dictionary<IntVector3, RenderedMapChunk>();
            maDirtyChunks                   = new HashSet<IntVector3>();
            mFullBlockBox                   = new Box(Vector3.One);
            GetCameraCenterChunks           = GetDefaultCameraCenterChunks;
        }

        public TileSet              TileSet
        {
            get
            {
                return mTileSet;
            }

            set
            {
                // Any assignment, even of the same tile set, disposes every cached mesh, so each
                // visible chunk is rebuilt with the new tile sizes on the next RenderChunks call.
                mTileSet                    = value;
                ClearAllRenderedChunks();
            }
        }

        protected Vector3            HalfChunkOffset
        {
            get
            {
                // Minus half a chunk, in world units. A block measures TileSize * 0.0625, so with
                // a TileSize of 32 a block is 2 units and the offset equals -ChunkSizeVector.
                return (-MapChunk.ChunkSizeVector * .5f) * TileSet.TileSize * 0.0625f;
            }
        }

        public int                  ProximityCubeChunkCount
        {
            // Number of chunks in one proximity cube: 9 * 9 * 9 = 729 with the default distance of
            // 4.
            get { return (1 + ProximityCubeChunkDistance.X * 2) * (1 + ProximityCubeChunkDistance.Y * 2) * (1 + ProximityCubeChunkDistance.Z * 2); }
        }

        public void                 ClearRenderedChunk(IntVector3 _vChunkLocation)
        {
            RenderedMapChunk renderedMapChunk;
            if (maRenderedChunks.TryGetValue(_vChunkLocation, out renderedMapChunk))
            {
                renderedMapChunk.Dispose();
                maRenderedChunks.Remove(_vChunkLocation);
            }
            // The dirty mark is dropped as well. A mesh created later is always built anyway, so
            // the mark has no further use, and this also applies to a chunk that was never drawn.
            maDirtyChunks.Remove(_vChunkLocation);
        }

        public void                 ClearAllRenderedChunks()
        {
            foreach (RenderedMapChunk renderedMapChunk in maRenderedChunks.Values)
            {
                renderedMapChunk.Dispose();
            }
            maRenderedChunks.Clear();
            maDirtyChunks.Clear();
        }

        public void                 MarkChunkDirty(IntVector3 _vChunkLocation)
        {
            // The rebuild happens only when RenderChunks next reaches this location inside a
            // proximity cube. Clearing the chunk before then discards the mark.
            maDirtyChunks.Add(_vChunkLocation);
        }

        public void                 MarkAllChunksDirty()
        {
            // Marks only locations that already have a mesh; chunks without one are built on their
            // first draw in any case.
            foreach (IntVector3 vChunkLocation in maRenderedChunks.Keys)
            {
                maDirtyChunks.Add(vChunkLocation);
            }
        }

        protected void                    RenderChunks(Dictionary<IntVector3, MapChunk> _aChunks, Vector2 _vTileSetSize)
        {
            // Fetched once per call, so every chunk is tested against the same centres. Chunks
            // missing from _aChunks are not visited here, so their meshes stay cached until one of
            // the clear methods removes them.
            List<IntVector3> lCameraCenterChunks                         = GetCameraCenterChunks();

            foreach (KeyValuePair<IntVector3, MapChunk> chunkObjectMapping in _aChunks)
            {
                IntVector3 vChunkLocation                                = chunkObjectMapping.Key;
                MapChunk chunk                                           = chunkObjectMapping.Value;

                if (!ShouldRenderChunk(vChunkLocation, lCameraCenterChunks))
                {
                    // The mesh is disposed on every call while the chunk is out of range, so a
                    // chunk coming back into range needs a full rebuild.
                    ClearRenderedChunk(vChunkLocation);
                    continue;
                }

                // For a new or dirty chunk this only queues the build on the thread pool, so the
                // Draw below runs at once with whatever content the mesh already holds.
                RenderedMapChunk renderedChunk                          = GetRenderedMapChunk(vChunkLocation, chunk, _vTileSetSize);
                // The chunk's mesh is centred on its own origin; its location goes on the stack.
                Renderer.PushWorldMatrix(renderedChunk.MeshWorldMatrix);
                Renderer.ApplyEffect();
                renderedChunk.Draw();
                Renderer.PopWorldMatrix();
            }
        }

        protected bool              ShouldRenderChunk(IntVector3 _vChunkLocation, List<IntVector3> _lCameraCenterChunks)
        {
            // Compares the absolute per-axis offset from each centre chunk with
            // ProximityCubeChunkDistance using IntVector3's <= operator; matching one centre is
            // enough.
            return _lCameraCenterChunks.Any((IntVector3 _vCameraCenterChunkLocation) => { return ((_vChunkLocation - _vCameraCenterChunkLocation).Abs() <= ProximityCubeChunkDistance); });
        }

        protected Matrix                            GetChunkLocationMatrix(IntVector3 _vChunkLocation)
        {
            // Translation to the chunk's centre in world units: chunk location times chunk size in
            // blocks times TileSize * 0.0625. With TileSize 16, chunk (1, 0, -2) moves by (1, 0,
            // -2) * ChunkSizeVector.
            return Matrix.CreateTranslation(_vChunkLocation.ToVector3() * MapChunk.ChunkSizeVector * TileSet.TileSize * 0.0625f);
        }

        RenderedMapChunk              GetRenderedMapChunk(IntVector3 _vChunkLocation, MapChunk _mapChunk, Vector2 _vTileSetSize)
        {
            bool bContentUpdated                        = false;
            RenderedMapChunk renderedMapChunk;
            if (!maRenderedChunks.TryGetValue(_vChunkLocation, out renderedMapChunk))
            {
                bContentUpdated                         = true;
                renderedMapChunk                        = new RenderedMapChunk(Renderer.Game.GraphicsDevice);
                maRenderedChunks[_vChunkLocation]       = renderedMapChunk;
            }

            // Checked after creation, so a mark on a location that had no mesh is consumed by its
            // first build and causes no second build.
            if (maDirtyChunks.Contains(_vChunkLocation))
            {
                maDirtyChunks.Remove(_vChunkLocation);
                bContentUpdated                         = true;
            }
            if (bContentUpdated)
            {
                // Computed on the calling thread. The pool job captures this value, the mesh,
                // _mapChunk and _vTileSetSize, but reads TileSet and Renderer.BlockScale only when
                // it runs.
                Matrix chunkLocationMatrix              = GetChunkLocationMatrix(_vChunkLocation);
                System.Threading.ThreadPool.QueueUserWorkItem((object _oState) =>
                {
                    renderedMapChunk.SetContent(_vTileSetSize, TileSet, Renderer.BlockScale, _mapChunk);
                    // Set only after SetContent returns, so a newly created mesh is drawn with the
                    // matrix it was created with until then.
                    renderedMapChunk.MeshWorldMatrix    = chunkLocationMatrix;
                });

            }
            return renderedMapChunk;
        }

        /// <summary>
        /// Returns the first block hit and the neighbour on the side where the ray entered it, both
        /// in map block coordinates across chunks. It also returns the hit distance scaled by
        /// TileSize * 0.0625 and the normal of the shaped surface. With no hit, or with no TileSet,
        /// the outputs are zero vectors and float.MaxValue.
        /// </summary>
        public bool                 RayIntersects(Ray _ray, Dictionary<IntVector3, MapChunk> _aChunks, out IntVector3 _vHitBlockPosition, out IntVector3 _vAdjacentBlockPosition, out float _fClosestIntersection, out Vector3 _vNormal)
        {
            _vHitBlockPosition                          = new IntVector3(0, 0, 0);
            _vAdjacentBlockPosition                     = new IntVector3(0, 0, 0);
            _fClosestIntersection                       = float.MaxValue;
            _vNormal                                    = Vector3.Zero;

            if (TileSet == null) return false;

            // Converts to block units by dividing by the block size and adding half a chunk. With
            // TileSize 16, world x = 0 becomes half of ChunkSizeVector.X, which is the middle of
            // chunk 0.
            Vector3 vRayPosition                        = _ray.Position / TileSet.TileSize / 0.0625f  + MapChunk.ChunkSizeVector * .5f;
            // Rounds half away from zero, then floor-divides by the chunk size, the same rule
            // GetProximityCubeCenterChunk uses. This sends negative positions into negative
            // chunks: a rounded x of -1 gives floor(-1 / ChunkWidth) = -1.
            IntVector3 vChunkLocation                   = new IntVector3((int)Math.Floor(Math.Round(vRayPosition.X, 0, MidpointRounding.AwayFromZero) / MapChunk.ChunkWidth), (int)Math.Floor(Math.Round(vRayPosition.Y, 0, MidpointRounding.AwayFromZero) / MapChunk.ChunkHeight), (int)Math.Floor(Math.Round(vRayPosition.Z, 0, MidpointRounding.AwayFromZero) / MapChunk.ChunkDepth));

            // After this shift, block i spans [i, i + 1) on each axis, which is the space whose
            // floor RayIntersectsWithChunk takes.
            vRayPosition += new Vector3(0.5f);
            Ray worldRay                                = new Ray(vRayPosition, _ray.Direction);

            // The chunk holding the origin is tested first; its hit distance needs no walked part
            // added, because the ray starts inside it.
            if (RayIntersectsWithChunk(worldRay, _aChunks, vChunkLocation, out _vHitBlockPosition, out _vAdjacentBlockPosition, out _fClosestIntersection, out _vNormal))
            {
                _vHitBlockPosition                      = _vHitBlockPosition + vChunkLocation * MapChunk.ChunkSize;
                _vAdjacentBlockPosition                 = _vAdjacentBlockPosition + vChunkLocation * MapChunk.ChunkSize;
                _fClosestIntersection                   = _fClosestIntersection * (TileSet.TileSize * 0.0625f);
                return true;
            }

            // Steps into at most three more chunks along the ray, so no more than four chunks are
            // tested. A chunk missing from _aChunks is stepped over without a test.
            for (int i = 0; i < 3; i++)
            {
                float distToNextX                       = float.MaxValue;
                // Distance to the next chunk face on X: the face above when Direction.X > 0,
                // otherwise the face at or below. With chunk width W, x = 1.5W and Direction.X = 2
                // give |(1.5W - 2W) / 2| = 0.25W.
                if (_ray.Direction.X != 0.0f)
                    distToNextX                         = (vRayPosition.X - (int)Math.Floor(vRayPosition.X / MapChunk.ChunkWidth + ((_ray.Direction.X > 0.0f) ? 1 : 0)) * MapChunk.ChunkWidth) / _ray.Direction.X;
                // Zero means the position lies on a face while moving down. A full chunk width is
                // used instead, so the step reaches the next face and does not stay in place.
                if (distToNextX == 0.0f)
                    distToNextX                         = MapChunk.ChunkWidth / _ray.Direction.X;

                float distToNextY                       = float.MaxValue;
                if (_ray.Direction.Y != 0.0f)
                    distToNextY                         = (vRayPosition.Y - (int)Math.Floor(vRayPosition.Y / MapChunk.ChunkHeight + ((_ray.Direction.Y > 0.0f) ? 1 : 0)) * MapChunk.ChunkHeight) / _ray.Direction.Y;
                if (distToNextY == 0.0f)
                    distToNextY                         = MapChunk.ChunkHeight / _ray.Direction.Y;

                float distToNextZ                       = float.MaxValue;
                if (_ray.Direction.Z != 0.0f)
                    distToNextZ                         = (vRayPosition.Z - (int)Math.Floor(vRayPosition.Z / MapChunk.ChunkDepth + ((_ray.Direction.Z > 0.0f) ? 1 : 0)) * MapChunk.ChunkDepth) / _ray.Direction.Z;
                if (distToNextZ == 0.0f)
                    distToNextZ                         = MapChunk.ChunkDepth / _ray.Direction.Z;

                distToNextX                             = Math.Abs(distToNextX);
                distToNextY                             = Math.Abs(distToNextY);
                distToNextZ                             = Math.Abs(distToNextZ);

                // Moves to the nearest chunk face and steps the chunk on that axis. On a tie, Y
                // wins over X, and Z wins over both.
                if (distToNextX < distToNextY)
                {
                    if (distToNextX < distToNextZ)
                    {
                        vRayPosition                    += _ray.Direction * distToNextX;
                        vChunkLocation.X                += (_ray.Direction.X > 0.0f) ? 1 : -1;
                    }
                    else
                    {
                        vRayPosition                    += _ray.Direction * distToNextZ;
                        vChunkLocation.Z                += (_ray.Direction.Z > 0.0f) ? 1 : -1;
                    }
                }
                else
                {
                    if (distToNextY < distToNextZ)
                    {
                        vRayPosition                    += _ray.Direction * distToNextY;
                        vChunkLocation.Y                += (_ray.Direction.Y > 0.0f) ? 1 : -1;
                    }
                    else
                    {
                        vRayPosition                    += _ray.Direction * distToNextZ;
                        vChunkLocation.Z                += (_ray.Direction.Z > 0.0f) ? 1 : -1;
                    }
                }

                Ray chunkRay                            = new Ray(vRayPosition, _ray.Direction);
                if (RayIntersectsWithChunk(chunkRay, _aChunks, vChunkLocation, out _vHitBlockPosition, out _vAdjacentBlockPosition, out _fClosestIntersection, out _vNormal))
                {
                    // The hit distance is measured from the moved chunkRay origin, so the distance
                    // already travelled from worldRay is added before scaling to world units. Both
                    // count lengths of the ray direction, which need not be of unit length.
                    _fClosestIntersection               = _fClosestIntersection + (chunkRay.Position - worldRay.Position).Length() / _ray.Direction.Length();
                    _fClosestIntersection               = _fClosestIntersection * (TileSet.TileSize * 0.0625f);
                    _vHitBlockPosition                  = _vHitBlockPosition + vChunkLocation * MapChunk.ChunkSize;
                    _vAdjacentBlockPosition             = _vAdjacentBlockPosition + vChunkLocation * MapChunk.ChunkSize;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks one chunk's blocks in the order the ray meets them and returns the first whose
        /// shaped geometry it hits. _ray is in RayIntersects' block units; outputs are chunk-local.
        /// Returns false when the chunk is missing from _aChunks or the ray leaves it without a
        /// hit.
        /// </summary>
        bool                        RayIntersectsWithChunk(Ray _ray, Dictionary<IntVector3, MapChunk> _aChunks, IntVector3 _vChunkLocation, out IntVector3 _vHitBlockPosition, out IntVector3 _vAdjacentBlockPosition, out float _fClosestIntersection, out Vector3 _vNormal)
        {
            _vHitBlockPosition                          = new IntVector3(0, 0, 0);
            _vAdjacentBlockPosition                     = new IntVector3(0, 0, 0);
            _fClosestIntersection                       = float.MaxValue;
            _vNormal                                    = Vector3.Zero;

            MapChunk chunkToTest;
            if (!_aChunks.TryGetValue(_vChunkLocation, out chunkToTest))
            {
                return false;
            }

            // Chunk-local block units: block (x, y, z) of this chunk spans [x, x + 1) on each
            // axis.
            Vector3 vRayPosition                        = _ray.Position - (_vChunkLocation * MapChunk.ChunkSize).ToVector3();
            Vector3 vWalkPosition                       = vRayPosition;
            IntVector3 vBlockLocation                   = new IntVector3((int)Math.Floor(vWalkPosition.X), (int)Math.Floor(vWalkPosition.Y), (int)Math.Floor(vWalkPosition.Z));
            // A start exactly on a face while moving down belongs to the block below, because
            // floor alone would pick the block behind the ray. For example, x = 3.0 with
            // Direction.X < 0 starts in block 2.
            if (vWalkPosition.X % 1.0f == 0.0f && _ray.Direction.X < 0.0f)
                --vBlockLocation.X;
            if (vWalkPosition.Y % 1.0f == 0.0f && _ray.Direction.Y < 0.0f)
                --vBlockLocation.Y;
            if (vWalkPosition.Z % 1.0f == 0.0f && _ray.Direction.Z < 0.0f)
                --vBlockLocation.Z;
            // Ends once the walk leaves the chunk on any side; RayIntersects then moves on to the
            // next chunk.
            while (vBlockLocation.X >= 0 && vBlockLocation.X < MapChunk.ChunkWidth && vBlockLocation.Y >= 0 && vBlockLocation.Y < MapChunk.ChunkHeight && vBlockLocation.Z >= 0 && vBlockLocation.Z < MapChunk.ChunkDepth)
            {
                // Blocks are stored X fastest, then Y, then Z: block (2, 1, 0) in a chunk of width
                // W has index W + 2.
                int iBlockIndex                         = vBlockLocation.Z * MapChunk.ChunkWidth * MapChunk.ChunkHeight + vBlockLocation.Y * MapChunk.ChunkWidth + vBlockLocation.X;
                byte iBlockID                           = chunkToTest.BlockIDs[iBlockIndex];
                BlockOrientation orientation            = (BlockOrientation)chunkToTest.BlockOrientations[iBlockIndex];
                // ID 255 is skipped without a geometry test; any other ID indexes
                // TileSet.BlockTypes.
                if (iBlockID != 255)
                {
                    // Centred on the block and measured from the chunk entry point, not from
                    // vWalkPosition. Every block's hit distance therefore shares one origin, which
                    // lets RayIntersects add its walked distance.
                    Ray blockRay                        = new Ray(vRayPosition - vBlockLocation.ToVector3() - new Vector3(.5f), _ray.Direction);

                    // A new rotated primitive is built for each non-empty block the walk visits.
                    Primitive blockPrimitive            = BlockGeometryGenerator.CreateUnitBlock(TileSet.BlockTypes[iBlockID], orientation);
                    float fBlockRayDistance             = float.MaxValue;
                    int iFaceID                         = -1;
                    Vector3 vBlockNormal                = Vector3.Zero;
                    // Blocks are met in ray order, so the first hit accepted here is the nearest
                    // in this chunk.
                    if (RayIntersectsPrimitive(ref blockRay, blockPrimitive, out fBlockRayDistance, out iFaceID, out vBlockNormal) && fBlockRayDistance < _fClosestIntersection)
                    {
                        float distToBlock               = 0.0f;
                        int iFullBlockFaceID            = -1;
                        Vector3 vFullBlockNormal        = Vector3.Zero;
                        // The full-size box is tested only to find which side the ray enters. If
                        // it misses, the shaped hit is dropped and the walk continues.
                        if (RayIntersectsPrimitive(ref blockRay, mFullBlockBox, out distToBlock, out iFullBlockFaceID, out vFullBlockNormal))
                        {
                            _fClosestIntersection       = fBlockRayDistance;
                            _vNormal                    = vBlockNormal;
                            _vHitBlockPosition          = vBlockLocation;
                            // Face IDs are taken two at a time and mapped to one of the six
                            // neighbours, which relies on the face order of Box. A slope or slab
                            // therefore still yields an axis-aligned neighbour.
                            if (iFullBlockFaceID < 2)
                                _vAdjacentBlockPosition = vBlockLocation + new IntVector3(0, 0, -1);
                            else if (iFullBlockFaceID < 4)
                                _vAdjacentBlockPosition = vBlockLocation + new IntVector3(0, 0, 1);
                            else if (iFullBlockFaceID < 6)
                                _vAdjacentBlockPosition = vBlockLocation + new IntVector3(1, 0, 0);
                            else if (iFullBlockFaceID < 8)
                                _vAdjacentBlockPosition = vBlockLocation + new IntVector3(0, -1, 0);
                            else if (iFullBlockFaceID < 10)
                                _vAdjacentBlockPosition = vBlockLocation + new IntVector3(-1, 0, 0);
                            else
                                _vAdjacentBlockPosition = vBlockLocation + new IntVector3(0, 1, 0);
                            return true;
                        }
                    }
                }

                // The step distances are worked out from vWalkPosition, which advances with the
                // walk. vRayPosition stays at the chunk entry point and is used only to build
                // blockRay.
                float distToNextX                       = float.MaxValue;
                if (_ray.Direction.X != 0.0f)
                    distToNextX                         = (vWalkPosition.X - (int)Math.Floor(vWalkPosition.X + ((_ray.Direction.X > 0.0f) ? 1 : 0))) / _ray.Direction.X;
                if (distToNextX == 0.0f)
                    distToNextX                         = 1.0f / _ray.Direction.X;

                float distToNextY                       = float.MaxValue;
                if (_ray.Direction.Y != 0.0f)
                    distToNextY                         = (vWalkPosition.Y - (int)Math.Floor(vWalkPosition.Y + ((_ray.Direction.Y > 0.0f) ? 1 : 0))) / _ray.Direction.Y;
                if (distToNextY == 0.0f)
                    distToNextY                         = 1.0f / _ray.Direction.Y;

                float distToNextZ                       = float.MaxValue;
                if (_ray.Direction.Z != 0.0f)
                    distToNextZ                         = (vWalkPosition.Z - (int)Math.Floor(vWalkPosition.Z + ((_ray.Direction.Z > 0.0f) ? 1 : 0))) / _ray.Direction.Z;
                if (distToNextZ == 0.0f)
                    distToNextZ                         = 1.0f / _ray.Direction.Z;

                distToNextX                             = Math.Abs(distToNextX);
                distToNextY                             = Math.Abs(distToNextY);
                distToNextZ                             = Math.Abs(distToNextZ);

                // Ties go to Y over X, and Z over both. With a zero direction, all three distances
                // are float.MaxValue, so the Z branch adds no movement but lowers Z by one each
                // pass. The loop then ends once Z leaves the chunk.
                if (distToNextX < distToNextY)
                {
                    if (distToNextX < distToNextZ)
                    {
                        vWalkPosition                   += _ray.Direction * distToNextX;
                        vBlockLocation.X                += (_ray.Direction.X > 0.0f) ? 1 : -1;
                    }
                    else
                    {
                        vWalkPosition                   += _ray.Direction * distToNextZ;
                        vBlockLocation.Z                += (_ray.Direction.Z > 0.0f) ? 1 : -1;
                    }
                }
                else
                {
                    if (distToNextY < distToNextZ)
                    {
                        vWalkPosition                   += _ray.Direction * distToNextY;
                        vBlockLocation.Y                += (_ray.Direction.Y > 0.0f) ? 1 : -1;
                    }
                    else
                    {
                        vWalkPosition                   += _ray.Direction * distToNextZ;
                        vBlockLocation.Z                += (_ray.Direction.Z > 0.0f) ? 1 : -1;
                    }
                }
            }

            return false;
        }

        public IntVector3 GetProximityCubeCenterChunk(Vector3 _vPosition)
        {
            // Same mapping as the chunk lookup in RayIntersects: block units shifted by half a
            // chunk, rounded half away from zero, then floor-divided per axis. It needs TileSet to
            // be set.
            Vector3 vRealPosition = _vPosition / TileSet.TileSize / 0.0625f + MapChunk.ChunkSizeVector * .5f;
            
            // Rounding before the floor sends a position within half a block below a chunk face
            // into the next chunk. With TileSize 16, x = ChunkWidth - 0.4 rounds to ChunkWidth,
            // which gives chunk 1.
            vRealPosition.X = (int)Math.Round(vRealPosition.X, 0, MidpointRounding.AwayFromZero);
            vRealPosition.Y = (int)Math.Round(vRealPosition.Y, 0, MidpointRounding.AwayFromZero);
            vRealPosition.Z = (int)Math.Round(vRealPosition.Z, 0, MidpointRounding.AwayFromZero);
            
            Vector3 vRealRoundedPosition = new Vector3((int)Math.Floor(vRealPosition.X / MapChunk.ChunkWidth), (int)Math.Floor(vRealPosition.Y / MapChunk.ChunkHeight), (int)Math.Floor(vRealPosition.Z / MapChunk.ChunkDepth));

            return new IntVector3((int)vRealRoundedPosition.X, (int)vRealRoundedPosition.Y, (int)vRealRoundedPosition.Z);
        }

        public List<IntVector3> GetDefaultCameraCenterChunks()
        {
            List<IntVector3> lChunksByCameraLocation                = new List<IntVector3>();

            // One centre per camera, duplicates included, in Renderer.Cameras order. With no
            // cameras the list is empty, which hides every chunk.
            foreach (Camera.Camera camera in Renderer.Cameras)
            {
                lChunksByCameraLocation.Add(GetProximityCubeCenterChunk(camera.Position));
            }
            return lChunksByCameraLocation;
        }
    }
}
