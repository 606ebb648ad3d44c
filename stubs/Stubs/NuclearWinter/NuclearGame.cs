// Stand-in for NuclearWinter's NuclearGame (the maker's game framework, not to be had here):
// an XNA Game with its graphics device manager, a window form, an input manager updated each
// frame and a window title setter.
using System;
using Microsoft.Xna.Framework;

namespace NuclearWinter
{
    public class NuclearGame : Game
    {
        public GraphicsDeviceManager Graphics { get; private set; }
        public Form Form { get; private set; }
        public InputManager InputMgr { get; private set; }

        /// <summary>
        /// The callers pass false; what the flag selected is not known, so it is ignored.
        /// </summary>
        public NuclearGame(bool _bFlag)
        {
            Graphics = new GraphicsDeviceManager(this);
            Form = new Form();
            InputMgr = new InputManager(this);

            Window.ClientSizeChanged += (sender, e) => Form.OnResize();
        }

        public void SetWindowTitle(string _strTitle)
        {
            Window.Title = _strTitle;
        }

        protected override void Update(GameTime _time)
        {
            InputMgr.Update();

            base.Update(_time);
        }
    }
}
