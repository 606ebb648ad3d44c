// Stand-in for the window form NuclearWinter's NuclearGame exposes (there is no WinForms here):
// a minimum size and a Resize event raised when the game window's client size changes.
using System;
using System.Drawing;

namespace NuclearWinter
{
    public class Form
    {
        public Size MinimumSize;

        public event EventHandler Resize;

        internal void OnResize()
        {
            if (Resize != null) Resize(this, EventArgs.Empty);
        }
    }
}
