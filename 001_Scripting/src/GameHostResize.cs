using System;

using Microsoft.Xna.Framework;

/// <summary>
/// Keeps the back buffer the size of the window's client area.
/// </summary>
sealed partial class GameHost
{
    #region Methods
    /// <summary>
    /// Called when the user resizes the window.
    /// </summary>
    void Form_Resize(object sender, EventArgs e)
    {
        Resize_Event();
    }

    /// <summary>
    /// Applies the window's client size to the back buffer, never below the form's minimum size
    /// (640x480). The window has already resized the back buffer it draws to, so the changes are
    /// applied only when the minimum makes them differ: applying them otherwise resizes the window
    /// again, and while fullscreen toggles it raises Resize again from inside ApplyChanges.
    /// </summary>
    void Resize_Event()
    {
        Rectangle clientBounds = Window.ClientBounds;

        Graphics.PreferredBackBufferWidth = Math.Max(clientBounds.Width, Form.MinimumSize.Width);
        Graphics.PreferredBackBufferHeight = Math.Max(clientBounds.Height, Form.MinimumSize.Height);
        if (Graphics.PreferredBackBufferWidth != GraphicsDevice.PresentationParameters.BackBufferWidth || Graphics.PreferredBackBufferHeight != GraphicsDevice.PresentationParameters.BackBufferHeight)
            Graphics.ApplyChanges();
    }
    #endregion
}
