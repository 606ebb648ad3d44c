using System.Collections.Generic;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Model
{
    /// <summary>
    /// Draws a model as one textured box per node. A node's box is centred on the node's block
    /// centre; children are placed from their parent's block centre, and a node's scale sizes only
    /// its own box. With an animation playback, each node takes its animated pose.
    /// </summary>
    public class ModelRenderer : Renderable
    {
        #region Constructor
        /// <summary>
        /// The tree and the texture may be null; nothing is drawn until there are both.
        /// </summary>
        public ModelRenderer(Renderer _renderer, NodeTree<ModelNode> _modelNodeTree, Texture2D _texture)
            : base(_renderer)
        {
            m_blocks = new Dictionary<ModelNode, ModelBlock>();
            m_blockSizes = new Dictionary<ModelNode, IntVector3>();
            m_modelNodeTree = _modelNodeTree;
            m_texture = _texture;
        }
        #endregion

        #region Get / Set
        public NodeTree<ModelNode> ModelNodeTree
        {
            get { return m_modelNodeTree; }
            set
            {
                m_modelNodeTree = value;
                m_blocks.Clear();
                m_blockSizes.Clear();
            }
        }

        /// <summary>
        /// The texture size sets the boxes' texture coordinates, so they are built again.
        /// </summary>
        public Texture2D Texture
        {
            get { return m_texture; }
            set
            {
                m_texture = value;
                m_blocks.Clear();
                m_blockSizes.Clear();
            }
        }

        /// <summary>
        /// The animation to pose the nodes with; null draws the model's own pose.
        /// </summary>
        public ModelAnimationPlayback AnimationPlayback { get; set; }
        #endregion

        #region Methods
        public override void Draw()
        {
            if (m_modelNodeTree == null || m_texture == null || Opacity <= 0)
                return;

            GraphicsDevice graphicsDevice = this.Renderer.Game.GraphicsDevice;
            this.Renderer.SetTexture(m_texture);
            this.Renderer.SetColor(this.ColorModulation, this.Opacity);

            foreach (KeyValuePair<ModelBlock, Matrix> blockAndMatrix in ComputeBlocks())
            {
                ModelBlock block = blockAndMatrix.Key;
                this.Renderer.PushWorldMatrix(blockAndMatrix.Value);
                this.Renderer.ApplyEffect();
                graphicsDevice.DrawUserIndexedPrimitives(
                    PrimitiveType.TriangleList,
                    block.Vertices, 0, block.Vertices.Length,
                    block.Indices, 0, block.Indices.Length / 3);
                this.Renderer.PopWorldMatrix();
            }
        }

        /// <summary>
        /// Tests the ray (in the model's space) against every box and returns the nearest hit, with
        /// the normal in the model's space.
        /// </summary>
        public override bool RayHitTest(Ray _ray, out float _fDistance, out Vector3 _vNormal)
        {
            _fDistance = float.MaxValue;
            _vNormal = Vector3.Zero;
            if (m_modelNodeTree == null)
                return false;

            bool bHit = false;
            foreach (KeyValuePair<ModelBlock, Matrix> blockAndMatrix in ComputeBlocks())
            {
                // The ray is moved into the box's space; the distance along the moved direction
                // is the same as along the original one.
                Matrix inverse = Matrix.Invert(blockAndMatrix.Value);
                Ray blockRay = new Ray(Vector3.Transform(_ray.Position, inverse), Vector3.TransformNormal(_ray.Direction, inverse));

                float fDistance;
                int iFaceId;
                Vector3 vNormal;
                if (RayIntersectsPrimitive(ref blockRay, blockAndMatrix.Key, out fDistance, out iFaceId, out vNormal) && fDistance < _fDistance)
                {
                    bHit = true;
                    _fDistance = fDistance;
                    // Normals go back through the inverse transpose, which keeps them
                    // perpendicular under a non-uniform scale.
                    _vNormal = Vector3.Normalize(Vector3.TransformNormal(vNormal, Matrix.Transpose(inverse)));
                }
            }
            return bHit;
        }

        /// <summary>
        /// Gives every node's box with its matrix in the model's space.
        /// </summary>
        private List<KeyValuePair<ModelBlock, Matrix>> ComputeBlocks()
        {
            List<KeyValuePair<ModelBlock, Matrix>> lBlocks = new List<KeyValuePair<ModelBlock, Matrix>>();
            ComputeBlocks(m_modelNodeTree.RootNodes, Matrix.Identity, lBlocks);
            return lBlocks;
        }

        private void ComputeBlocks(List<ModelNode> _lNodes, Matrix _parentBlockCenterMatrix, List<KeyValuePair<ModelBlock, Matrix>> _lBlocks)
        {
            foreach (ModelNode node in _lNodes)
            {
                Vector3 vPosition = node.Position;
                Quaternion qOrientation = node.Orientation;
                IntVector3 vSize = node.Size;
                Vector3 vPivotOffset = node.PivotOffset;
                Vector3 vScale = node.Scale;
                if (this.AnimationPlayback != null && this.AnimationPlayback.Animation != null)
                    this.AnimationPlayback.GetNodePose(node, out vPosition, out qOrientation, out vSize, out vPivotOffset, out vScale);

                // Same order as ModelNode.ComputeLocalMatrix, with the animated values.
                Matrix blockCenterMatrix = Matrix.CreateTranslation(vPivotOffset) * Matrix.CreateFromQuaternion(qOrientation) * Matrix.CreateTranslation(vPosition) * _parentBlockCenterMatrix;
                _lBlocks.Add(new KeyValuePair<ModelBlock, Matrix>(GetBlock(node, vSize), Matrix.CreateScale(vScale) * blockCenterMatrix));

                ComputeBlocks(node.Children, blockCenterMatrix, _lBlocks);
            }
        }

        /// <summary>
        /// Returns the node's box, built again when the size it is drawn at changes.
        /// </summary>
        private ModelBlock GetBlock(ModelNode _node, IntVector3 _vSize)
        {
            ModelBlock block;
            IntVector3 vBuiltSize;
            if (m_blocks.TryGetValue(_node, out block) && m_blockSizes.TryGetValue(_node, out vBuiltSize) && vBuiltSize == _vSize)
                return block;

            if (block == null)
            {
                block = new ModelBlock();
                m_blocks[_node] = block;
            }
            // Without a texture the box is only used for hit tests, so its texture coordinates do
            // not matter.
            Vector2 vTextureSize = m_texture != null ? new Vector2(m_texture.Width, m_texture.Height) : Vector2.One;
            block.Setup(_vSize, vTextureSize, _node.UVQuadOffsets, _node.UVQuadTransforms, _node.UVUnwrapMode);
            m_blockSizes[_node] = _vSize;
            return block;
        }
        #endregion

        #region Member Variables
        private NodeTree<ModelNode> m_modelNodeTree;
        private Texture2D m_texture;

        /// <summary>
        /// Boxes by node, and the size each was built at.
        /// </summary>
        private Dictionary<ModelNode, ModelBlock> m_blocks;
        private Dictionary<ModelNode, IntVector3> m_blockSizes;
        #endregion
    }
}
