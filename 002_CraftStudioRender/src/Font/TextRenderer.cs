using System;
using System.Collections.Generic;
using CraftStudio.Render.Primitives;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Font
{
    /// <summary>
    /// Builds one textured quad per character from a font texture laid out as a grid of equal
    /// cells. 16 texture pixels make one world unit.
    /// </summary>
    public class TextRenderer : Renderable
    {
        #region Constructor
        /// <summary>
        /// Create an initialize a new instance of the TextRenderer class.
        /// </summary>
        /// <param name="_renderer">Renderer</param>
        /// <param name="_strText">String text</param>
        /// <param name="_texture">Font texture</param>
        /// <param name="_iBaseCharacterWidth">Base character width (pixel)</param>
        /// <param name="_iBaseCharacterHeight">Base character height (pixel)</param>
        /// <param name="_lRanges">Character ranges and information</param>
        public TextRenderer(Renderer _renderer, string _strText, Texture2D _texture, int _iBaseCharacterWidth, int _iBaseCharacterHeight, List<CharacterRange> _lRanges)
            : base(_renderer)
        {
            this.Text = _strText;
            this.BaseCharacterWidth = _iBaseCharacterWidth;
            this.BaseCharacterHeight = _iBaseCharacterHeight;
            this.CharacterRanges = _lRanges;

            this.Texture = _texture;
        }
        #endregion
        #region Get / Set
        /// <summary>
        /// Get or set the texture used
        /// </summary>
        public Texture2D Texture
        {
            get { return m_textTexture; }
            set
            {
                m_textTexture = value;
                m_textNeedUpdate = true;
            }
        }

        /// <summary>
        /// Get or set the base width of characters
        /// </summary>
        public int BaseCharacterWidth
        {
            get { return m_iCharWidth; }
            set
            {
                this.m_iCharWidth = value;
                this.m_textNeedUpdate = true;
            }
        }

        /// <summary>
        /// Get or set the height of characters
        /// </summary>
        public int BaseCharacterHeight
        {
            get { return m_iCharHeight; }
            set
            {
                this.m_iCharHeight = value;
                this.m_textNeedUpdate = true;
            }
        }

        /// <summary>
        /// Get or set the list of character ranges and character information
        /// </summary>
        public List<CharacterRange> CharacterRanges
        {
            get { return m_lRanges; }
            set
            {
                this.m_lRanges = value;
                this.m_textNeedUpdate = true;
            }
        }

        /// <summary>
        /// Get or set the text rendered
        /// </summary>
        public string Text
        {
            get { return m_strText; }
            set
            {
                this.m_strText = value;
                this.m_textNeedUpdate = true;
            }
        }

        /// <summary>
        /// Get or set the alignment of the text
        /// </summary>
        public TextAlignment Alignment
        {
            get { return m_eTextAlignment; }
            // Setting the alignment does not require a mesh rebuild. It is applied as a
            // translation when drawing and when hit testing.
            set { this.m_eTextAlignment = value; }
        }

        /// <summary>
        /// Return the width of the rendered text (updating it if needed),
        /// or the width of the given text.
        /// </summary>
        public int GetTextWidth(string _strText = null)
        {
            // With a null argument, this measures the renderer's own text and rebuilds the mesh if
            // it is stale. Any other string is measured without touching the mesh.
            if (_strText == null)
            {
                if (m_textNeedUpdate)
                {
                    UpdateMesh();
                }
                return m_iTextWidth;
            }
            else
            {
                return ComputeTextWidth(_strText);
            }
        }

        private int ComputeTextWidth(string _strText)
        {
            int iTextWidth = 0;
            // Without a font texture there is no text to measure, as in UpdateMesh.
            if (Texture == null)
                return 0;
            int iCharTexCoordRow = Texture.Width / this.BaseCharacterWidth;
            for (int i = 0; i < _strText.Length; ++i)
            {
                int iChar = _strText[i];
                CharacterInfo pInfo;
                uint iTexCoordIndex = GetCharInfo(iChar, out pInfo);
                if (iTexCoordIndex == uint.MaxValue)
                {
                    // Fall back to the placeholder character.
                    iChar = 127;
                    iTexCoordIndex = GetCharInfo(iChar, out pInfo);
                }
                // A font without the placeholder draws nothing for the character.
                if (pInfo == null)
                    continue;
                // An EndOffset of 0 means the glyph runs to the right edge of its cell. Example:
                // with a 16 px cell and StartOffset 2, EndOffset 0 gives 14 px and EndOffset 10
                // gives 8 px.
                int iCharWidth = (pInfo.EndOffset != 0 ? pInfo.EndOffset : this.BaseCharacterWidth) - pInfo.StartOffset;
                iTextWidth += iCharWidth;
            }
            return iTextWidth;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Update the text mesh
        /// </summary>
        private void UpdateMesh()
        {
            // The flag is cleared first, so the early return below also counts as up to date.
            this.m_textNeedUpdate = false; 
            // Returning null vertices tells Draw there is nothing to render, and a null quad tells
            // RayHitTest there is nothing to hit.
            if (Texture == null || String.IsNullOrEmpty(this.Text))
            {
                this.m_iTextWidth = 0;
                this.m_textVertices = null;
                this.m_quad = null;
                return;
            }

            // Create the character array
            m_textVertices = new VertexPositionNormalTexture[4 * Text.Length];

            // Create the indice array
            m_textIndices = new short[6 * Text.Length];

            m_iTextWidth = 0;
            int iCharTexCoordRow = Texture.Width / this.BaseCharacterWidth;
            // This is half the cell height in world units, centring the text vertically. Example:
            // a 16 px cell spans +0.5 to −0.5.
            float fCharHeight = this.BaseCharacterHeight * (1.0f / 16) * 0.5f;
            for (int i = 0; i < Text.Length; ++i)
            {
                int iChar = Text[i];
                CharacterInfo pInfo;
                uint iTexCoordIndex = GetCharInfo(iChar, out pInfo);
                if (iTexCoordIndex == uint.MaxValue)
                {
                    // Fall back to the placeholder character.
                    iChar = 127;
                    iTexCoordIndex = GetCharInfo(iChar, out pInfo);
                }
                // A font without the placeholder draws nothing for the character.
                if (pInfo == null)
                    continue;
                int iCharWidth = (pInfo.EndOffset != 0 ? pInfo.EndOffset : this.BaseCharacterWidth) - pInfo.StartOffset;

                // This is the pen x before this glyph. The quad starts StartOffset pixels to its
                // left, so the visible part of the glyph begins at the pen, and the quad is always
                // one full cell wide. The texture cell is column index % cells-per-row and row
                // index / cells-per-row. Example: a 256 px texture with 16 px cells has 16 per
                // row, so index 35 is column 3, row 2, and u starts at 48/256.
                int iActualTextWidth = m_iTextWidth;

                // Create the vertices

                m_textVertices[i * 4] = new VertexPositionNormalTexture(new Vector3((iActualTextWidth - pInfo.StartOffset) * (1.0f / 16), +fCharHeight, 0.0f), Vector3.Backward,
                    new Vector2((iTexCoordIndex % iCharTexCoordRow * this.BaseCharacterWidth) / (float)Texture.Width, (iTexCoordIndex / iCharTexCoordRow * this.BaseCharacterHeight) / (float)Texture.Height));
                m_textVertices[i * 4 + 1] = new VertexPositionNormalTexture(new Vector3((iActualTextWidth - pInfo.StartOffset + this.BaseCharacterWidth) * (1.0f / 16), +fCharHeight, 0.0f), Vector3.Backward,
                    new Vector2((iTexCoordIndex % iCharTexCoordRow * this.BaseCharacterWidth + this.BaseCharacterWidth) / (float)Texture.Width, (iTexCoordIndex / iCharTexCoordRow * this.BaseCharacterHeight) / (float)Texture.Height));

                m_textVertices[i * 4 + 2] = new VertexPositionNormalTexture(new Vector3((iActualTextWidth - pInfo.StartOffset) * (1.0f / 16), -fCharHeight, 0.0f), Vector3.Backward,
                    new Vector2((iTexCoordIndex % iCharTexCoordRow * this.BaseCharacterWidth) / (float)Texture.Width, ((iTexCoordIndex / iCharTexCoordRow + 1) * this.BaseCharacterHeight) / (float)Texture.Height));
                m_textVertices[i * 4 + 3] = new VertexPositionNormalTexture(new Vector3((iActualTextWidth - pInfo.StartOffset + this.BaseCharacterWidth) * (1.0f / 16), -fCharHeight, 0.0f), Vector3.Backward,
                    new Vector2((iTexCoordIndex % iCharTexCoordRow * this.BaseCharacterWidth + this.BaseCharacterWidth) / (float)Texture.Width, ((iTexCoordIndex / iCharTexCoordRow + 1) * this.BaseCharacterHeight) / (float)Texture.Height));

                // Create the indices

                m_textIndices[i * 6] = (short)(i * 4);
                // Together with the index above, this gives two triangles per glyph: top-left,
                // top-right, bottom-left, then top-right, bottom-left, bottom-right.
                m_textIndices[i * 6 + 1] = (short)(i * 4 + 1);
                m_textIndices[i * 6 + 2] = (short)(i * 4 + 2);
                m_textIndices[i * 6 + 3] = (short)(i * 4 + 1);
                m_textIndices[i * 6 + 4] = (short)(i * 4 + 2);
                m_textIndices[i * 6 + 5] = (short)(i * 4 + 3);

                // Update X position

                m_iTextWidth += iCharWidth;
            }

            // The hit quad covers the whole advance width and the cell height, in world units.
            m_quad = new Quad(new Vector2(m_iTextWidth, this.BaseCharacterHeight) * (1.0f / 16));
        }

        /// <summary>
        /// Get the character info
        /// </summary>
        /// <param name="_iChar">INT char</param>
        /// <param name="_pInfo">out Character info</param>
        /// <returns>Texture index of the character, or uint.MaxValue if no character info was found</returns>
        private uint GetCharInfo(int _iChar, out CharacterInfo _pInfo)
        {
            // The texture index counts every glyph of earlier ranges in list order, so cells in
            // the texture must follow the same order. Example: if the first range holds 95 infos,
            // the second range's first character is cell 95. When ranges overlap, the first match
            // wins.
            uint iInfoIndex = 0;
            foreach (CharacterRange pRange in this.CharacterRanges)
            {
                if (pRange.StartCharacter <= _iChar && pRange.EndCharacter >= _iChar)
                {
                    _pInfo = pRange.CharacterInfos[_iChar - pRange.StartCharacter];
                    return iInfoIndex + (uint)(_iChar - pRange.StartCharacter);
                }
                else
                {
                    iInfoIndex += (uint)pRange.CharacterInfos.Length;
                }
            }
            _pInfo = null;
            return uint.MaxValue;
        }

        /// <summary>
        /// Render the text text
        /// </summary>
        public override void Draw()
        {
            if (m_textNeedUpdate)
                UpdateMesh();

            // The method returns before the push, so the world-matrix stack stays balanced.
            if (Opacity <= 0 || m_textVertices == null)
                return;

            // The mesh runs from x = 0 rightward. Shifting it by half its width centres it, and
            // the alignment offset then moves it. Example: for 64 px, which is 4 units, Center
            // spans −2..2, Left spans 0..4 and Right spans −4..0.
            this.Renderer.PushWorldMatrix(Matrix.CreateTranslation(-(m_iTextWidth / 2.0f) * (1.0f / 16) + ComputeNormalisedLocationValue(), 0.0f, 0.0f));
            this.Renderer.SetTexture(this.Texture);
            this.Renderer.SetColor(this.ColorModulation, this.Opacity);
            this.Renderer.ApplyEffect();

            this.Renderer.Game.GraphicsDevice.DrawUserIndexedPrimitives(
                PrimitiveType.TriangleList,
                m_textVertices, 0, m_textVertices.Length,
                m_textIndices, 0, m_textIndices.Length / 3);

            // This must pair with the PushWorldMatrix above.
            this.Renderer.PopWorldMatrix();
        }

        private float ComputeNormalisedLocationValue()
        {
            switch (this.m_eTextAlignment)
            {
                case TextAlignment.Left:
                    return m_iTextWidth / 2.0f * (1.0f / 16);
                case TextAlignment.Center:
                    return 0;
                case TextAlignment.Right:
                    return -m_iTextWidth / 2.0f * (1.0f / 16);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Realize a ray-quad test
        /// </summary>
        /// <param name="_ray">Ray</param>
        /// <param name="_fDistance">out Distance between ray origin and hit point</param>
        /// <param name="_vNormal">out Normal</param>
        /// <returns>bool</returns>
        public override bool RayHitTest(Ray _ray, out float _fDistance, out Vector3 _vNormal)
        {
            // A stale mesh is rebuilt first, as GetTextWidth does, so the quad is that of the text
            // now set; it is null while there is no text or no font texture.
            if (m_textNeedUpdate)
                UpdateMesh();
            if (m_quad == null)
            {
                _fDistance = 0;
                _vNormal = Vector3.Zero;
                return false;
            }

            // Undo the alignment offset so the ray is in the quad's frame. TransformNormal ignores
            // the translation, so the direction is unchanged.
            Matrix translation = Matrix.CreateTranslation(-(ComputeNormalisedLocationValue()), 0.0f, 0.0f);
            Ray ray = new Ray(Vector3.Transform(_ray.Position, translation), Vector3.TransformNormal(_ray.Direction, translation));
            int iFaceId;
            return RayIntersectsPrimitive(ref ray, this.m_quad, out _fDistance, out iFaceId, out _vNormal);
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// Texture used
        /// </summary>
        private Texture2D m_textTexture;

        /// <summary>
        /// Indicate if the text needs to be updated
        /// </summary>
        private bool m_textNeedUpdate = true;

        /// <summary>
        /// Character width
        /// </summary>
        private int m_iCharWidth;

        /// <summary>
        /// Character height
        /// </summary>
        private int m_iCharHeight;

        /// <summary>
        /// Character range definition
        /// </summary>
        private List<CharacterRange> m_lRanges;

        /// <summary>
        /// Text content
        /// </summary>
        private string m_strText = String.Empty;

        /// <summary>
        /// List of VertexPositionNormalTexture that represent the vertices of the text mesh
        /// </summary>
        private VertexPositionNormalTexture[] m_textVertices;

        /// <summary>
        /// List of indices of the text mesh
        /// </summary>
        private short[] m_textIndices;

        /// <summary>
        /// Text width
        /// </summary>
        private int m_iTextWidth;

        /// <summary>
        /// 3D quad used for the hit test detection
        /// </summary>
        private Quad m_quad;

        /// <summary>
        /// Text alignment
        /// </summary>
        private TextAlignment m_eTextAlignment = TextAlignment.Center;
        #endregion
    }
}
