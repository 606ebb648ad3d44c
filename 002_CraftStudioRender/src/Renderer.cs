using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render
{
    /// <summary>
    /// Draws the world once per camera, each into its own viewport, with one built-in effect.
    /// Renderables place themselves through a stack of world matrices and set the texture and
    /// colour before applying the effect.
    /// </summary>
    public class Renderer
    {
        #region Constructor
        /// <summary>
        /// The content manager is not needed: the effect is one of MonoGame's built-in effects.
        /// </summary>
        public Renderer(Game _game, ContentManager _content)
        {
            this.Game = _game;
            this.Cameras = new List<Camera.Camera>();
            // One world unit is 16 texels.
            this.BlockScale = 0.0625f;

            m_worldMatrices = new Stack<Matrix>();
            m_worldMatrices.Push(Matrix.Identity);

            // Texels with zero alpha are discarded, so cut-out parts of a texture write no depth.
            m_effect = new AlphaTestEffect(_game.GraphicsDevice);
            m_effect.AlphaFunction = CompareFunction.Greater;
            m_effect.ReferenceAlpha = 0;
        }
        #endregion

        #region Get / Set
        public Game Game { get; private set; }

        /// <summary>
        /// The root renderable: it is updated every frame and gives the renderables to draw for
        /// each camera.
        /// </summary>
        public Renderable Renderable { get; set; }

        /// <summary>
        /// Cameras drawn in list order, each into its own viewport.
        /// </summary>
        public List<Camera.Camera> Cameras { get; private set; }

        /// <summary>
        /// World size of one texel.
        /// </summary>
        public float BlockScale { get; private set; }
        #endregion

        #region Methods
        public void Update(float _fDeltaTime)
        {
            this.Renderable.Update(_fDeltaTime);
        }

        public void Draw()
        {
            GraphicsDevice graphicsDevice = this.Game.GraphicsDevice;

            foreach (Camera.Camera camera in this.Cameras)
            {
                graphicsDevice.Viewport = camera.Viewport;
                // Every camera draws over what earlier cameras drew, so only depth is cleared.
                graphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

                // Textures are premultiplied when loaded. The text mesh has both windings, so
                // nothing is culled. Point sampling keeps the texels sharp.
                graphicsDevice.BlendState = BlendState.AlphaBlend;
                graphicsDevice.DepthStencilState = DepthStencilState.Default;
                graphicsDevice.RasterizerState = RasterizerState.CullNone;
                graphicsDevice.SamplerStates[0] = SamplerState.PointClamp;

                m_effect.View = camera.ViewMatrix;
                m_effect.Projection = camera.ProjectionMatrix;
                // Fog fades linearly between the two distances; with both at the far plane (the
                // default) there is none.
                m_effect.FogEnabled = camera.FogMinDistance < camera.FogMaxDistance;
                m_effect.FogStart = camera.FogMinDistance;
                m_effect.FogEnd = camera.FogMaxDistance;

                // Depth is written as each renderable is drawn, so what is see-through comes last
                // (the sort keeps the order within each group): what lies behind it is then there.
                foreach (IRenderable renderable in this.Renderable.GetRenderablesInFrustum(camera.ViewMatrix * camera.ProjectionMatrix).OrderBy(renderable => renderable.Opacity < 1.0f))
                {
                    renderable.Draw();
                }
            }
        }

        /// <summary>
        /// The matrix is given in the space of the current top, so it is combined with it.
        /// </summary>
        public void PushWorldMatrix(Matrix _matrix)
        {
            m_worldMatrices.Push(_matrix * m_worldMatrices.Peek());
        }

        public void PopWorldMatrix()
        {
            m_worldMatrices.Pop();
        }

        public void SetTexture(Texture2D _texture)
        {
            m_effect.Texture = _texture;
        }

        /// <summary>
        /// The colour multiplies the texture and the opacity is its alpha.
        /// </summary>
        public void SetColor(Color _color, float _fOpacity)
        {
            m_effect.DiffuseColor = _color.ToVector3();
            m_effect.Alpha = _fOpacity;
        }

        /// <summary>
        /// Applies the top world matrix, the texture and the colour; call it before each draw call
        /// made after a push or pop.
        /// </summary>
        public void ApplyEffect()
        {
            m_effect.World = m_worldMatrices.Peek();
            m_effect.CurrentTechnique.Passes[0].Apply();
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// The bottom entry is the identity and is never popped.
        /// </summary>
        private Stack<Matrix> m_worldMatrices;

        private AlphaTestEffect m_effect;
        #endregion
    }
}
