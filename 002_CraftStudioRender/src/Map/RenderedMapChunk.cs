using CraftStudio.Render.Map.Blocks;
using CraftStudio.Render.Primitives;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace CraftStudio.Render.Map
{
	/// <summary>
	/// Holds the GPU buffers for one chunk as pairs: vertex buffer i is always drawn with index
	/// buffer i, so both lists must keep the same length and order.
	/// </summary>
	public class RenderedMapChunk : IDisposable
	{
	#region Constructors / Destructor
		public RenderedMapChunk()
		{
			mlVertexBuffers = new List<VertexBuffer>();
			mlIndexBuffers = new List<IndexBuffer>();
			mbDisposed = false;
			MeshWorldMatrix = Matrix.Identity;
		}

		/// <summary>
		/// A chunk that will build its GPU buffers through SetContent on this device.
		/// </summary>
		public RenderedMapChunk( GraphicsDevice _graphicsDevice )
			: this()
		{
			mGraphicsDevice = _graphicsDevice;
		}
	#endregion Constructors / Destructor

		/// <summary>
		/// Places the chunk's mesh in the map; it is applied when drawing, not baked into the
		/// vertices.
		/// </summary>
		public Matrix MeshWorldMatrix { get; set; }

	#region IDisposable Members
		/// <summary>
		/// Cleanup
		/// </summary>
		public void Dispose()
		{
			if ( mbDisposed )
				return;

			// Locks the instance so buffers are not freed while Draw or the swap in CreateGeometry
			// is using them.
			lock ( this )
			{
				foreach ( VertexBuffer vOn in mlVertexBuffers )
				{
					vOn.Dispose();
				}
				foreach ( IndexBuffer iOn in mlIndexBuffers )
				{
					iOn.Dispose();
				}
				mlVertexBuffers.Clear();
				mlIndexBuffers.Clear();
				mbDisposed = true;
			}
		}
	#endregion IDisposable Members

	#region Functions
		/// <summary>
		/// Builds the chunk's buffers for a tile set. The mesh is shifted by half a chunk so that
		/// the map is centred, as the physics mesh is; _fBlockScale is the world size of one texel.
		/// </summary>
		public void SetContent( Vector2 _vTileSetSize, TileSet _tileSet, float _fBlockScale, MapChunk _chunk )
		{
			Matrix halfChunkOffset = Matrix.CreateTranslation( -MapChunk.ChunkSizeVector * 0.5f * _tileSet.TileSize * _fBlockScale );
			CreateGeometry( mGraphicsDevice, halfChunkOffset, _chunk, _tileSet.BlockTypes, _tileSet.TileSize, _vTileSetSize );
		}

		/// <summary>
		/// Draw blocks of this chunk
		/// </summary>
		public void Draw()
		{
			// Holds the instance lock so CreateGeometry cannot dispose and replace the lists in
			// the middle of a draw.
			lock ( this )
			{
				// For every the vertices-indices set
				for ( int i = 0; i < mlVertexBuffers.Count; i++ )
				{
					VertexBuffer vertexBuffer = mlVertexBuffers[ i ];
					IndexBuffer indexBuffer = mlIndexBuffers[ i ];

					// Set vertices and indices
					vertexBuffer.GraphicsDevice.SetVertexBuffer( vertexBuffer );
					vertexBuffer.GraphicsDevice.Indices = indexBuffer;

					// Draw
					vertexBuffer.GraphicsDevice.DrawIndexedPrimitives( PrimitiveType.TriangleList, 0, 0, mlVertexBuffers[ i ].VertexCount, 0, mlIndexBuffers[ i ].IndexCount / 3 );
				}
			}
		}

		/// <summary>
		/// Builds new buffers apart from the live ones and swaps them in at the end, so Draw keeps
		/// showing the old geometry until the rebuild is done.
		/// </summary>
		public void CreateGeometry( GraphicsDevice _graphicsDevice,
									Matrix _matrix,
									MapChunk _chunk,
									BlockType[] _aBlockTypes,
									ushort _uiTileSize, Vector2 _vTileSetSize )
		{
			// The type-wide lock lets only one chunk build at a time across all instances.
			lock ( typeof( RenderedMapChunk ) )
			{
				if ( mbDisposed )
					return;

				List<VertexPositionNormalTexture> vpntList = new List<VertexPositionNormalTexture>();
				List<ushort> indices = new List<ushort>();

				// Declare all datas that will be generated
				List<VertexBuffer> lVertices = new List<VertexBuffer>();
				List<IndexBuffer> lIndices = new List<IndexBuffer>();

				// Build vertices
				ushort usVertices = 0;
				// Loops run with X innermost so the flat index walks the block arrays in storage
				// order.
				for ( ushort usZOn = 0; usZOn < MapChunk.ChunkDepth; ++usZOn )
				{
					for ( ushort usYOn = 0; usYOn < MapChunk.ChunkHeight; ++usYOn )
					{
						for ( ushort usXOn = 0; usXOn < MapChunk.ChunkWidth; ++usXOn )
						{
							// Retrieve block descriptors
							var i32Index = usZOn * MapChunk.ChunkWidth * MapChunk.ChunkHeight + usYOn * MapChunk.ChunkWidth + usXOn;
							var	u8BlockID = _chunk.BlockIDs[ i32Index ];
							BlockOrientation blockOrientation = (BlockOrientation) _chunk.BlockOrientations[ i32Index ];

							// Block present
							if ( u8BlockID != 0xFF )
							{
								var aShapes = new BlockShape[ 6 ];
								// Create the cube
								Primitive cube = BlockGeometryGenerator.CreateBlock( _aBlockTypes[ u8BlockID ], _uiTileSize, _vTileSetSize, blockOrientation, aShapes );
								if ( cube != null )
								{
									// No more vertices available in vertex buffer
									if (usVertices + cube.Vertices.Length >= ushort.MaxValue)
									{
										// Rechecks disposal before creating GPU resources, since
										// Dispose does not take the type-wide lock; the parts built
										// so far are freed, as nothing else holds them.
										if (mbDisposed)
										{
											lVertices.ForEach( vOn => vOn.Dispose() );
											lIndices.ForEach( iOn => iOn.Dispose() );
											return;
										}

										// Build chunk part buffers from vertices and indices
										var vBuffer = new VertexBuffer( _graphicsDevice, VertexPositionNormalTexture.VertexDeclaration, vpntList.Count, BufferUsage.WriteOnly );
										vBuffer.SetData( vpntList.ToArray() );
										IndexBuffer iBuffer = new IndexBuffer( _graphicsDevice, IndexElementSize.SixteenBits, indices.Count, BufferUsage.WriteOnly );
										iBuffer.SetData( indices.ToArray() );

										// Add datas to the list
										lVertices.Add( vBuffer );
										lIndices.Add( iBuffer );

										// Clear geometry data
										vpntList.Clear();
										indices.Clear();
										usVertices = 0;
									}

									// Vertices offset
									Vector3 offset = new Vector3(usXOn, usYOn, usZOn) * _uiTileSize * 0.0625f;

									// Convert the current cube vertices
									foreach (VertexPositionNormalTexture vOn in cube.Vertices)
									{
										VertexPositionNormalTexture vpnt = vOn;
										vpnt.Position = Vector3.Transform(vpnt.Position + offset, _matrix);
										vpntList.Add(vpnt);
									}
									// Convert the current cube indices
									foreach (short iOn in cube.Indices)
									{
										// Block indices are local to the block, so they are
										// shifted by the vertex count already in the current
										// buffer.
										indices.Add((ushort)(usVertices + (ushort)iOn));
									}
									usVertices += (ushort)cube.Vertices.Length;
								}
							}
						}
					}
				}
				// Disposal may happen during the loop; returning here skips creating the final
				// buffers and frees the parts already built.
				if (mbDisposed)
				{
					lVertices.ForEach( vOn => vOn.Dispose() );
					lIndices.ForEach( iOn => iOn.Dispose() );
					return;
				}

				// Build chunk part buffers from vertices and indices
				if (vpntList.Count > 0)
				{
					VertexBuffer vBuffer = new VertexBuffer(_graphicsDevice, VertexPositionNormalTexture.VertexDeclaration, vpntList.Count, BufferUsage.WriteOnly);
					vBuffer.SetData(vpntList.ToArray());

					IndexBuffer iBuffer = new IndexBuffer(_graphicsDevice, IndexElementSize.SixteenBits, indices.Count, BufferUsage.WriteOnly);
					iBuffer.SetData(indices.ToArray());

					// Add datas to the list
					lVertices.Add(vBuffer);
					lIndices.Add(iBuffer);

					// Clear geometry data
					vpntList.Clear();
					indices.Clear();
				}

				// Dispose previous items of the list
				lock ( this )
				{
					// Disposed while building: the new buffers are freed instead of kept.
					if ( mbDisposed )
					{
						lVertices.ForEach( vOn => vOn.Dispose() );
						lIndices.ForEach( iOn => iOn.Dispose() );
						return;
					}
					foreach ( VertexBuffer vOn in mlVertexBuffers )
					{
						vOn.Dispose();
					}
					foreach ( IndexBuffer iOn in mlIndexBuffers )
					{
						iOn.Dispose();
					}
					mlVertexBuffers = lVertices;
					mlIndexBuffers = lIndices;
				}
			}
		}

        /// <summary>
        /// Produces positions and indices only, without textures, for use on the CPU. It uses
        /// 32-bit indices in one list, so it never splits the output.
        /// </summary>
        public void CreateGeometry( Matrix _matrix,
									MapChunk _chunk,
									BlockType[] _aBlockTypes,
									ushort _uiTileSize,
                                    out List<Vector3> lChunkVertices,
                                    out List<int> lChunkIndices )
		{
            lChunkVertices = new List<Vector3>();
            lChunkIndices = new List<int>();

            // Build vertices
			int iVertices = 0;
            for ( ushort usZOn = 0; usZOn < MapChunk.ChunkDepth; ++usZOn )
			{
				for ( ushort usYOn = 0; usYOn < MapChunk.ChunkHeight; ++usYOn )
				{
					for ( ushort usXOn = 0; usXOn < MapChunk.ChunkWidth; ++usXOn )
					{
						// Retrieve block descriptors
						var i32Index = usZOn * MapChunk.ChunkWidth * MapChunk.ChunkHeight + usYOn * MapChunk.ChunkWidth + usXOn;
						var	u8BlockID = _chunk.BlockIDs[ i32Index ];
						BlockOrientation blockOrientation = (BlockOrientation)_chunk.BlockOrientations[i32Index];

						// Block present
						if ( u8BlockID != 0xFF )
						{
							var aShapes = new BlockShape[6];
							// Create the cube
							Primitive cube = BlockGeometryGenerator.CreateBlock( _aBlockTypes[ u8BlockID ], _uiTileSize, Vector2.Zero, blockOrientation, aShapes );
							if ( cube != null )
							{
                                // Vertices offset
                                Vector3 offset = new Vector3(usXOn, usYOn, usZOn) * _uiTileSize * 0.0625f;

                                // Convert the current cube vertices
                                foreach (VertexPositionNormalTexture vOn in cube.Vertices)
                                {
                                    lChunkVertices.Add(Vector3.Transform(vOn.Position + offset, _matrix));
                                }
                                // Convert the current cube indices
                                foreach (short iOn in cube.Indices)
                                {
                                    lChunkIndices.Add(iVertices + (ushort)iOn);
                                }
                                iVertices += cube.Vertices.Length;
							}
						}
					}
				}
			}
		}
	#endregion Functions

	#region Variables
		private GraphicsDevice mGraphicsDevice;
		private List<VertexBuffer> mlVertexBuffers;
		private List<IndexBuffer> mlIndexBuffers;
		private bool mbDisposed;
	#endregion Variables
	}
}
