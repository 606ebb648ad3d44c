/*
 * Draws a text string with a bitmap font as a game object component, and exposes itself to Lua as
 * the object's "textRenderer" field. The constructor resolves the font asset by id, takes its
 * texture from the world's texture cache keyed by font id, and builds a TextRenderer from the
 * component's text, alignment and the font metrics. SetFont and OnRelease hand the texture for the
 * previous font id back to the cache, matching the texture obtained in the constructor or in
 * SetFont. Draw renders in the space given by the game object's primary component world matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CraftStudio.Render;

using NLua;

sealed class TextComponent : ScriptComponent, IRenderable
{
    private CraftStudioCommon.ProjectData.Font font;
    private CraftStudio.Render.Font.TextRenderer renderer;

    public TextComponent(GameObject node, CraftStudioCommon.ProjectData.Components.TextRenderer component)
        : base(node)
    {
        // Exposes this component to Lua as the game object's "textRenderer" field.
        this.GetGameObject().GetLuaObject()["textRenderer"] = this.GetLuaTable();

        // Try to get the font, else add a null renderer
        if (!this.GetGameObject().GetWorld().GetHost().GamePackage.TryGetAsset<CraftStudioCommon.ProjectData.Font>(component.FontId, out this.font))
        {
            // Without a font, the renderer gets no text, texture or metrics, and the component's
            // text and alignment are not applied; only opacity is set below.
            this.SetTextRenderer(new CraftStudio.Render.Font.TextRenderer(this.GetGameObject().GetWorld().GetRenderer(), null, null, 0, 0, null));
        }
        else
        {
            // Add a font renderer if we have a font
            Texture2D texture = this.GetGameObject().GetWorld().Textures.GetTexture(this.font.Id, this.font.Texture.RawData);
            this.SetTextRenderer(new CraftStudio.Render.Font.TextRenderer(
                this.GetGameObject().GetWorld().GetRenderer(),
                component.Text,
                texture,
                this.font.BaseCharacterWidth,
                this.font.BaseCharacterHeight,
                this.font.CharacterRanges));
            this.GetTextRenderer().Alignment = component.Alignment;
        }

        this.GetTextRenderer().Opacity = component.Opacity;
    }

    public CraftStudio.Render.Font.TextRenderer GetTextRenderer()
    {
        return this.renderer;
    }

    private void SetTextRenderer(CraftStudio.Render.Font.TextRenderer value)
    {
        this.renderer = value;
    }

    public CraftStudioCommon.ProjectData.Font GetFont()
    {
        return this.font;
    }

    /// <summary>
    /// Keeps the renderer's text, alignment and opacity and swaps only the metrics and texture.
    /// Passing null clears the texture, after which IsInView reports false.
    /// </summary>
    public void SetFont(CraftStudioCommon.ProjectData.Font value)
    {
        // Dispose old font
        if (this.font != null)
        {
            this.GetGameObject().GetWorld().Textures.ReleaseTexture(this.font.Id);
        }

        // Set new font
        this.font = value;
        if (this.font != null)
        {
            this.GetTextRenderer().BaseCharacterWidth = this.font.BaseCharacterWidth;
            this.GetTextRenderer().BaseCharacterHeight = this.font.BaseCharacterHeight;
            this.GetTextRenderer().CharacterRanges = this.font.CharacterRanges;
            this.GetTextRenderer().Texture = this.GetGameObject().GetWorld().Textures.GetTexture(this.GetFont().Id, this.GetFont().Texture.RawData);
        }
        else
        {
            this.GetTextRenderer().Texture = null;
        }
    }

    /// <summary>
    /// Returns true if this entity is visible
    /// </summary>
    public override bool IsInView(Matrix viewProjection)
    {
        // Visibility here depends only on having a font; viewProjection is not consulted.
        if (this.font == null)
        {
            return false;
        }
        return true;
    }

    public override void Update(float deltaT)
    {
    }

    public float Opacity { get { return this.GetTextRenderer().Opacity; } }

    public void Draw()
    {
        // Pushes and pops must stay balanced so the renderer's world matrix stack is unchanged
        // after this object draws.
        this.GetGameObject().GetWorld().GetRenderer().PushWorldMatrix(this.GetGameObject().GetPrimaryComponent().GetWorldMatrix());
        this.GetTextRenderer().Draw();
        this.GetGameObject().GetWorld().GetRenderer().PopWorldMatrix();
    }

    /// <summary>
    /// Releases the texture reference held for the current font, then drops the font and renderer
    /// before the base release.
    /// </summary>
    public override void OnRelease()
    {
        if (this.font != null)
        {
            this.GetGameObject().GetWorld().Textures.ReleaseTexture(this.font.Id);
        }
        this.font = null;
        this.SetTextRenderer(null);
        base.OnRelease();
    }
}
