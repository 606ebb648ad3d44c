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
    /// (640x480).
    /// </summary>
    void Resize_Event()
    {
        Rectangle clientBounds = Window.ClientBounds;

        Graphics.PreferredBackBufferWidth = Math.Max(clientBounds.Width, Form.MinimumSize.Width);
        Graphics.PreferredBackBufferHeight = Math.Max(clientBounds.Height, Form.MinimumSize.Height);
        Graphics.ApplyChanges();
    }
    #endregion
}
