using System;
using System.Collections.Generic;
using CraftStudioCommon.ProjectData;

namespace CraftStudioCommon
{
    /// <summary>
    /// Hands out map chunk coordinates one at a time and remembers every coordinate it has handed
    /// out, so later queue setups skip them.
    /// </summary>
    public class MapStream
    {
        private Queue<IntVector3> mChunkCoordinatesQueue;
        protected HashSet<IntVector3> mSentChunks;
        private MapChunks mMapChunks;


        public MapStream(MapChunks _mapChunks)
        {
            MapChunks = _mapChunks;
            mSentChunks = new HashSet<IntVector3>();
            mChunkCoordinatesQueue = new Queue<IntVector3>();
        }

        public uint ChunkQueueSize { get { return (uint)mChunkCoordinatesQueue.Count; } }
        public bool IsChunkQueueEmpty { get { return (mChunkCoordinatesQueue.Count == 0); } }
        protected MapChunks MapChunks { get { return mMapChunks; } private set { mMapChunks = value; } }

        /// <summary>
        /// Replaces the queue with every map chunk not yet sent, in the map's key order; returns
        /// whether anything is left to send.
        /// </summary>
        public bool AddAllChunksToQueue()
        {
            mChunkCoordinatesQueue.Clear();

            // Loop through all the chunks in the map
            foreach (IntVector3 coordinates in MapChunks.Keys)
            {
                // If chunk has not been sent
                if (!mSentChunks.Contains(coordinates))
                {
                    // Add to queue
                    mChunkCoordinatesQueue.Enqueue(coordinates);
                }
            }

            return (mChunkCoordinatesQueue.Count > 0);
        }

        /**
         * Add chunks in a cube area to the queue
         */
        public bool SetupChunkQueue(IntVector3 _cubeCenterChunk, IntVector3 _cubeChunkDistance)
        {
            mChunkCoordinatesQueue.Clear();
                
            // Setup vectors
            List<IntVector3> chunkCoordinates = new List<IntVector3>();
            IntVector3 cubeStart = _cubeCenterChunk - _cubeChunkDistance;
            int width = 1 + (_cubeChunkDistance.X * 2);
            int height = 1 + (_cubeChunkDistance.Y * 2);
            int depth = 1 + (_cubeChunkDistance.Z * 2);

            // Loop through cube chunks
            for (int cubeZ = 0; cubeZ < depth; ++cubeZ)
            {
                for (int cubeY = 0; cubeY < height; ++cubeY)
                {
                    for (int cubeX = 0; cubeX < width; ++cubeX)
                    {
                        // Build current chunk position
                        IntVector3 chunkPosition = cubeStart + new IntVector3(cubeX, cubeY, cubeZ);

                        // Check if chunk has not been sent
                        if (!mSentChunks.Contains(chunkPosition))
                        {
                            // Add the chunk to vector list
                            chunkCoordinates.Add(chunkPosition);
                        }
                    }   
                }  
            }

            // sort the chunks depending on their distance from player's chunk.
            chunkCoordinates.Sort(delegate (IntVector3 a, IntVector3 b)
                {
                    // Euclidean distance from the center, so with center (0,0,0) the order starts
                    // (0,0,0), then face neighbours at 1, then edge neighbours at about 1.41; ties
                    // keep no guaranteed order since List.Sort is unstable.
                    return (a - _cubeCenterChunk).ToVector3().Length().CompareTo((b - _cubeCenterChunk).ToVector3().Length());
                });

            // Copy if not empty
            if (chunkCoordinates.Count > 0)
            {
                // When nothing is left, the queue stays as cleared above.
                mChunkCoordinatesQueue = new Queue<IntVector3>(chunkCoordinates);
            }

            return (mChunkCoordinatesQueue.Count > 0);
        }

        /// <summary>
        /// The queue must not be empty, or Dequeue throws InvalidOperationException. The coordinate
        /// is marked sent even when the map has no chunk there, in which case _chunk is left null.
        /// </summary>
        public IntVector3 GetChunkFromQueue(out MapChunk _chunk)
        {
            IntVector3 chunkCoordinates = mChunkCoordinatesQueue.Dequeue();

            // Mark the chunk as sent
            mSentChunks.Add(chunkCoordinates);

            // Return corresponding MapChunk
            MapChunks.TryGetValue(chunkCoordinates, out _chunk);
            return chunkCoordinates;
        }
    }
}
