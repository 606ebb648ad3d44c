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
    public ModelComponent(GameObject gameObject, CraftStudioCommon.ProjectData.Components.ModelRenderer modelRendererComponent)
        : base(gameObject)
    {
        // Initialize
        this.gameObject.GetLuaObject()["modelRenderer"] = this.luaTable;
        // Load  
        if (!this.gameObject.GetWorld().GetHost().GamePackage.TryGetAsset<CraftStudioCommon.ProjectData.Model>(modelRendererComponent.ModelId, out Model))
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
        Renderer.Opacity = modelRendererComponent.Opacity;
        // No animation yet; one set later plays, looping, unless playback is stopped.
        AnimationPlayback = new ModelAnimationPlayback(null);
        AnimationPlayback.IsPlaying = IsPlaying;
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

    public float Opacity { get { return Renderer.Opacity; } }

    public CraftStudioCommon.ProjectData.Model GetModel()
    {
        return this.Model;
    }

    /// <summary>
    /// Shows another model, or none. The old model's texture is released before the new one is
    /// taken, so the cache counts stay balanced.
    /// </summary>
    public void SetModel(CraftStudioCommon.ProjectData.Model model)
    {
        if (this.Model != null)
        {
            this.gameObject.GetWorld().Textures.ReleaseTexture(this.Model.Id);
        }

        this.Model = model;
        if (this.Model != null)
        {
            Renderer.ModelNodeTree = this.Model.NodeTree.Clone();
            Renderer.Texture = this.gameObject.GetWorld().Textures.GetTexture(this.Model.Id, this.Model.Texture.RawData);
        }
        else
        {
            Renderer.ModelNodeTree = null;
            Renderer.Texture = null;
        }
    }

    public ModelAnimation GetAnimation()
    {
        return AnimationPlayback.Animation;
    }

    /// <summary>
    /// Sets the animation, from its start; null shows the model's own pose.
    /// </summary>
    public void SetAnimation(ModelAnimation animation)
    {
        AnimationPlayback.Animation = animation;
        AnimationPlayback.Time = 0;
        Renderer.AnimationPlayback = (animation != null) ? AnimationPlayback : null;
    }

    public void StartAnimationPlayback(bool loop)
    {
        AnimationPlayback.Loop = loop;
        AnimationPlayback.IsPlaying = true;
    }

    public void StopAnimationPlayback()
    {
        AnimationPlayback.IsPlaying = false;
    }

    /// <summary>
    /// Time in seconds from the start of the animation.
    /// </summary>
    public float GetAnimationTime()
    {
        return AnimationPlayback.Time;
    }

    public void SetAnimationTime(float time)
    {
        AnimationPlayback.Time = time;
    }

    /// <summary>
    /// Length of the animation in seconds.
    /// </summary>
    public float GetAnimationDuration()
    {
        return AnimationPlayback.Duration;
    }

    public bool IsAnimationPlaying()
    {
        return AnimationPlayback.Animation != null && AnimationPlayback.IsPlaying;
    }

    public override void Update(float deltaTime)
    {
        if (AnimationPlayback.Animation != null)
        {
            AnimationPlayback.Update(deltaTime);
        }
    }

    public override void OnRelease()
    {
        if (this.Model != null)
        {
            this.gameObject.GetWorld().Textures.ReleaseTexture(this.Model.Id);
        }
        this.Model = null;
        base.OnRelease();
    }
    #endregion
}
