// Stand-in for NuclearWinter's input manager: keyboard, mouse and four gamepad states sampled
// once per frame with the previous frame's, mouse capture and the text typed since the last frame.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace NuclearWinter
{
    public class InputManager
    {
        readonly Game m_game;

        public KeyboardState KeyboardState;
        public MouseState MouseState;
        public MouseState PreviousMouseState;
        public GamePadState[] GamePadStates = new GamePadState[4];
        public GamePadState[] PreviousGamePadStates = new GamePadState[4];

        public List<char> EnteredText = new List<char>();
        readonly List<char> m_pendingText = new List<char>();

        public bool IsMouseCaptured { get; private set; }

        // While the mouse is captured it is put back in the window centre after each sample;
        // the next frame's previous state is that centre, so that the two states differ by the motion
        MouseState m_nextPreviousMouseState;
        // Until the first sample (or a capture) there is no previous state: the first one is its own
        bool m_bHasPreviousMouseState;

        public InputManager(Game _game)
        {
            m_game = _game;
            m_game.Window.TextInput += (sender, e) => { lock (m_pendingText) m_pendingText.Add(e.Character); };
        }

        internal void Update()
        {
            KeyboardState = Keyboard.GetState();

            MouseState = Mouse.GetState();
            PreviousMouseState = m_bHasPreviousMouseState ? m_nextPreviousMouseState : MouseState;
            m_nextPreviousMouseState = MouseState;
            m_bHasPreviousMouseState = true;

            if (IsMouseCaptured && m_game.IsActive)
            {
                Point center = CenterOfWindow();
                Mouse.SetPosition(center.X, center.Y);
                m_nextPreviousMouseState = new MouseState(center.X, center.Y, MouseState.ScrollWheelValue, MouseState.LeftButton, MouseState.MiddleButton, MouseState.RightButton, MouseState.XButton1, MouseState.XButton2);
            }

            for (int i = 0; i < GamePadStates.Length; i++)
            {
                PreviousGamePadStates[i] = GamePadStates[i];
                GamePadStates[i] = GamePad.GetState(i);
            }

            EnteredText.Clear();
            lock (m_pendingText)
            {
                EnteredText.AddRange(m_pendingText);
                m_pendingText.Clear();
            }
        }

        Point CenterOfWindow()
        {
            Rectangle bounds = m_game.Window.ClientBounds;
            return new Point(bounds.Width / 2, bounds.Height / 2);
        }

        /// <summary>
        /// 0 is the left button, 1 the middle one, 2 the right one.
        /// </summary>
        public bool IsMouseButtonDown(int _iButton)
        {
            switch (_iButton)
            {
                case 0: return MouseState.LeftButton == ButtonState.Pressed;
                case 1: return MouseState.MiddleButton == ButtonState.Pressed;
                case 2: return MouseState.RightButton == ButtonState.Pressed;
                default: return false;
            }
        }

        public void CaptureMouse()
        {
            IsMouseCaptured = true;
            m_game.IsMouseVisible = false;

            Point center = CenterOfWindow();
            Mouse.SetPosition(center.X, center.Y);
            m_nextPreviousMouseState = new MouseState(center.X, center.Y, MouseState.ScrollWheelValue, MouseState.LeftButton, MouseState.MiddleButton, MouseState.RightButton, MouseState.XButton1, MouseState.XButton2);
            m_bHasPreviousMouseState = true;
        }

        public void ReleaseMouse()
        {
            IsMouseCaptured = false;
            m_game.IsMouseVisible = true;
        }
    }
}
