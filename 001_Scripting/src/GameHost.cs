using System;
using System.IO;

using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;

using CraftStudio;
using CraftStudioCommon;
using CraftStudioCommon.Runtime;
using CraftStudio.Render;

#region Class
/// <summary>
/// Provides support to load and run a Craft Studio game package.
/// </summary>
sealed partial class GameHost : CraftStudioRuntimeBase
{
    #region Fields
    internal GameWorld World;

    internal GamePackage GamePackage;

    internal string RuntimeDirectory;

    bool StartFullscreen;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the Craft Studio runtime.
    /// </summary>
    public GameHost(string workingDirectory, bool fullscreen)
    {
        // CodeBase is a file URI; unescaping its path turns sequences such as %20 back into
        // characters before the directory is taken.
        RuntimeDirectory = Path.GetDirectoryName(Uri.UnescapeDataString(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).AbsolutePath));
        
        StartFullscreen = fullscreen;

        // This changes the process-wide current directory, so the relative "Game/Game.ck" path in
        // LoadContent resolves against workingDirectory, not the runtime's folder.
        Directory.SetCurrentDirectory(workingDirectory);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Initializes this instance of the runtime.
    /// </summary>
    protected override void Initialize()
    {
        Window.AllowUserResizing = true;

        Form.MinimumSize = new Size(640, 480);

        Graphics.IsFullScreen = StartFullscreen;

        Graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
        
        // The fullscreen flag and the 24-bit depth with 8-bit stencil format take effect only once
        // applied.
        Graphics.ApplyChanges();

        IsMouseVisible = true;

        base.Initialize();

        // In XNA, base.Initialize runs LoadContent, so this handler is attached only after World
        // and GamePackage are set.
        Form.Resize += Form_Resize;
    }

    /// <summary>
    /// Loads the game package and its startup scene.
    /// </summary>
    protected override void LoadContent()
    {
        base.LoadContent();

        GamePackage = GamePackage.LoadFromFile("Game/Game.ck");  
        SetWindowTitle(GamePackage.Title);

        World = new GameWorld(this);
        World.LoadScene(GamePackage.StartupSceneId);
        
        // Loading the scene can take a while; resetting keeps the first Update from receiving that
        // load time as its delta.
        ResetElapsedTime();

        Resize_Event();
    }

    /// <summary>
    /// Exits the runtime.
    /// </summary>
    protected override void OnExiting(object sender, ExitingEventArgs args)
    {
        World.ShutdownNetwork();
        base.OnExiting(sender, args);
    }

    /// <summary>
    /// Updates the runtime.
    /// </summary>
    protected override void Update(GameTime gameTime)
    {
        float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
        
        World.Update(deltaTime);

        base.Update(gameTime);
    }

    /// <summary>
    /// Draws the game
    /// </summary>
    protected override void Draw(GameTime gameTime)
    {
        GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);

        World.Draw();

        base.Draw(gameTime);
    }
    #endregion
}
#endregion
