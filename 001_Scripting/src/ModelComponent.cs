using Microsoft.Xna.Framework.Graphics;

using NLua;

using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;

using CraftStudio.Render.Model;

/// <summary>
/// Draws a model. A missing model is not an error; it gives a renderer with no node tree and no
/// texture.
/// </summary>
sealed class ModelComponent : ScriptComponent, CraftStudio.Render.IRenderable
{
    #region Fields

    CraftStudioCommon.ProjectData.Model Model;

    public CraftStudio.Render.Model.ModelRenderer Renderer;
    public ModelAnimationPlayback AnimationPlayback;

    bool IsPlaying = true;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="ModelComponent"/> class.
    /// </summary>
    public ModelComponent(GameObject gameObject, CraftStudioCommon.ProjectData.Components.ModelRenderer ModelRendererComponent)
        : base(gameObject)
    {
        // Initialize
        this.gameObject.GetLuaObject()["modelRenderer"] = this.luaTable;
        // Load  
        if (!this.gameObject.GetWorld().GetHost().GamePackage.TryGetAsset<CraftStudioCommon.ProjectData.Model>(ModelRendererComponent.ModelId, out Model))
        {
            // Both the node tree and the texture are null here, and Opacity below is still
            // applied.
            Renderer = new CraftStudio.Render.Model.ModelRenderer(this.gameObject.GetWorld().GetRenderer(), null, null);
        }
        else
        {
            Texture2D texture = this.gameObject.GetWorld().Textures.GetTexture(Model.Id, this.Model.Texture.RawData);
            // The renderer receives a clone of the node tree, not the asset's own instance.
            Renderer = new CraftStudio.Render.Model.ModelRenderer(this.gameObject.GetWorld().GetRenderer(), Model.NodeTree.Clone(), texture);
        }
        Renderer.Opacity = ModelRendererComponent.Opacity;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Draws this component.
    /// </summary>
    public void Draw()
    {
        // No null check is needed because the constructor always sets Renderer. Push and Pop must
        // stay paired.
        this.gameObject.GetWorld().GetRenderer().PushWorldMatrix(this.gameObject.GetPrimaryComponent().GetWorldMatrix());     
        Renderer.Draw();
        this.gameObject.GetWorld().GetRenderer().PopWorldMatrix();
    }

    public override void Update(float deltaTime)
    {
    }
    #endregion
}
