/*
 * Turns the game package's named controls into per-frame axis and button state that other code can
 * read by control name. The constructor creates one state object for each Axis or Button control.
 * UpdateControls then walks the same control dictionary, reads the keyboard, mouse or gamepad
 * through the host's input manager, and writes the results into those objects. An axis either
 * copies a gamepad stick or trigger, or is ramped by a pair of positive and negative inputs using
 * sensitivity and gravity. Buttons derive pressed and released edges by comparing against the
 * previous call, and every input read is gated on the host being active.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Input;
using NuclearWinter;
using CraftStudioCommon;

/// <summary>
/// Value of one axis control, kept between calls because key-driven axes ramp from their previous
/// value; that path clamps it to [-1, 1], while gamepad triggers give 0 to 1.
/// </summary>
sealed class AxisState
{
    public float AxisValue;
}
/// <summary>
/// IsPressed and IsReleased are true only for the single UpdateControls call in which IsDown
/// changed.
/// </summary>
sealed class ButtonState
{
    public bool IsDown;
    public bool IsPressed;
    public bool IsReleased;
}
sealed class ControlManager
{
    GameWorld world;

    Dictionary<string, AxisState> axes;
    Dictionary<string, ButtonState> buttons;

    public ControlManager(GameWorld world)
    {
        this.SetWorld(world);
        this.SetAxisStates(new Dictionary<string, AxisState>());
        this.SetButtonStates(new Dictionary<string, ButtonState>());
        // Controls of any other type get no state object.
        foreach (KeyValuePair<string, GameControl> entry in this.GetWorld().GetHost().GamePackage.Controls)
        {
            string name = entry.Key;
            GameControl control = entry.Value;
            // UpdateControls looks states up by name, so every Axis or Button control it sees
            // must have been present here, or the lookup throws KeyNotFoundException.
            switch (control.Type)
            {
                case GameControl.ControlType.Axis:
                    this.GetAxisStates()[name] = new AxisState();
                    break;
                case GameControl.ControlType.Button:
                    this.GetButtonStates()[name] = new ButtonState();
                    break;
            }
        }
    }

    public GameWorld GetWorld()
    {
        return this.world;
    }

    private void SetWorld(GameWorld value)
    {
        this.world = value;
    }

    public Dictionary<string, AxisState> GetAxisStates()
    {
        return this.axes;
    }

    private void SetAxisStates(Dictionary<string, AxisState> value)
    {
        this.axes = value;
    }

    public Dictionary<string, ButtonState> GetButtonStates()
    {
        return this.buttons;
    }

    private void SetButtonStates(Dictionary<string, ButtonState> value)
    {
        this.buttons = value;
    }

    /// <summary>
    /// Meant to run once per frame, with deltaT as the elapsed time that scales key-driven ramping
    /// and decay.
    /// </summary>
    public void UpdateControls(float deltaT)
    {
        foreach (KeyValuePair<string, GameControl> entry in this.GetWorld().GetHost().GamePackage.Controls)
        {
            string name = entry.Key;
            GameControl control = entry.Value;
            switch (control.Type)
            {
                case GameControl.ControlType.Axis:
                    AxisState a = this.GetAxisStates()[name];
                    if (control.Source == GameControl.ControlSource.JoystickAxis)
                    {
                        GamePadState state = this.GetWorld().GetHost().InputMgr.GamePadStates[control.JoystickIndex];
                        // Indices 0 and 1 are the left stick X and Y, 2 and 3 the right stick, and
                        // 4 and 5 the left and right triggers; any other index leaves the value as
                        // it was.
                        switch (control.JoystickAxisIndex)
                        {
                            case 0:
                                a.AxisValue = this.GetWorld().GetHost().IsActive ? state.ThumbSticks.Left.X : 0;
                                break;
                            case 1:
                                a.AxisValue = this.GetWorld().GetHost().IsActive ? state.ThumbSticks.Left.Y : 0;
                                break;
                            case 2:
                                a.AxisValue = this.GetWorld().GetHost().IsActive ? state.ThumbSticks.Right.X : 0;
                                break;
                            case 3:
                                a.AxisValue = this.GetWorld().GetHost().IsActive ? state.ThumbSticks.Right.Y : 0;
                                break;
                            case 4:
                                a.AxisValue = this.GetWorld().GetHost().IsActive ? state.Triggers.Left : 0;
                                break;
                            case 5:
                                a.AxisValue = this.GetWorld().GetHost().IsActive ? state.Triggers.Right : 0;
                                break;
                        }
                    }
                    else
                    {
                        bool positiveDown = false;
                        bool negativeDown = false;
                        switch (control.Source)
                        {
                            case GameControl.ControlSource.Keyboard:
                                positiveDown = this.GetWorld().GetHost().IsActive && this.GetWorld().GetHost().InputMgr.KeyboardState.IsKeyDown(control.PositiveKey);
                                negativeDown = this.GetWorld().GetHost().IsActive && this.GetWorld().GetHost().InputMgr.KeyboardState.IsKeyDown(control.NegativeKey);
                                break;
                            case GameControl.ControlSource.MouseButton:
                                positiveDown = this.GetWorld().GetHost().IsActive && this.GetWorld().GetHost().InputMgr.IsMouseButtonDown(control.PositiveButtonIndex);
                                negativeDown = this.GetWorld().GetHost().IsActive && this.GetWorld().GetHost().InputMgr.IsMouseButtonDown(control.NegativeButtonIndex);
                                break;
                            case GameControl.ControlSource.JoystickButton:
                                // The button index is a bit position in the Buttons flag enum, so
                                // index 3 becomes the flag 1 << 3 = 8.
                                positiveDown = this.GetWorld().GetHost().IsActive && this.GetWorld().GetHost().InputMgr.GamePadStates[control.JoystickIndex].IsButtonDown((Buttons)(1 << control.PositiveButtonIndex));
                                negativeDown = this.GetWorld().GetHost().IsActive && this.GetWorld().GetHost().InputMgr.GamePadStates[control.JoystickIndex].IsButtonDown((Buttons)(1 << control.NegativeButtonIndex));
                                break;
                        }
                        // With snap, pressing a direction first drops any value on the opposite
                        // side to zero, so -0.6 with positive held becomes 0 before ramping up
                        // instead of climbing back through the negatives.
                        if (control.AxisSnap)
                        {
                            if (positiveDown) a.AxisValue = Math.Max(0, a.AxisValue);
                            if (negativeDown) a.AxisValue = Math.Min(0, a.AxisValue);
                        }
                        // Example: sensitivity 3, deltaT 0.1 and value 0.5 give min(1, 0.8) = 0.8.
                        // With both directions held the two steps cancel, and with snap the value
                        // is forced to 0 first.
                        if (positiveDown) a.AxisValue = Math.Min(1, a.AxisValue + deltaT * control.AxisSensitivity);
                        if (negativeDown) a.AxisValue = Math.Max(-1, a.AxisValue - deltaT * control.AxisSensitivity);
                        // Gravity shrinks the magnitude toward zero and keeps the sign: 0.25 with
                        // gravity 2 and deltaT 0.1 gives 0.05, and the next frame clamps it at 0.
                        if (!positiveDown && !negativeDown) a.AxisValue = (a.AxisValue > 0 ? 1 : -1) * Math.Max(0, Math.Abs(a.AxisValue) - deltaT * control.AxisGravity);
                    }
                    break;
                case GameControl.ControlType.Button:
                    ButtonState b = this.GetButtonStates()[name];
                    // The previous state must be captured before IsDown is overwritten, or the
                    // edge flags below could never be set.
                    bool wasDown = b.IsDown;
                    switch (control.Source)
                    {
                        case GameControl.ControlSource.Keyboard:
                            b.IsDown = this.GetWorld().GetHost().IsActive && this.GetWorld().GetHost().InputMgr.KeyboardState.IsKeyDown(control.PositiveKey);
                            break;
                        case GameControl.ControlSource.MouseButton:
                            b.IsDown = this.GetWorld().GetHost().IsActive && this.GetWorld().GetHost().InputMgr.IsMouseButtonDown(control.PositiveButtonIndex);
                            break;
                        case GameControl.ControlSource.JoystickButton:
                            b.IsDown = this.GetWorld().GetHost().IsActive && this.GetWorld().GetHost().InputMgr.GamePadStates[control.JoystickIndex].IsButtonDown((Buttons)(1 << control.PositiveButtonIndex));
                            break;
                        case GameControl.ControlSource.JoystickAxis:
                            // A Button control bound to a joystick axis makes every UpdateControls
                            // call throw here.
                            throw new NotSupportedException();
                    }
                    b.IsPressed = !wasDown && b.IsDown;
                    b.IsReleased = wasDown && !b.IsDown;
                    break;
            }
        }
    }
}
