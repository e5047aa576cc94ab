// Stand-in for the Input System (UnityEngine.InputSystem): the keyboard and mouse controls that the
// game reads. The host presses and releases them; a frame's presses and mouse delta end with it.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        private static readonly List<InputControl> controls = new List<InputControl>();

        protected InputControl() { controls.Add(this); }

        protected virtual void ClearFrame(bool release) { }

        internal static void EndFrame(bool release = false)
        {
            foreach (InputControl control in controls) control.ClearFrame(release);
        }
    }

    public class ButtonControl : InputControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        public void Press()
        {
            wasPressedThisFrame |= !isPressed;
            isPressed = true;
        }

        public void Release() => isPressed = false;

        protected override void ClearFrame(bool release)
        {
            wasPressedThisFrame = false;
            isPressed &= !release;
        }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl
    {
        private Vector2 value;

        public Vector2 ReadValue() => value;
        public void Set(Vector2 newValue) => value = newValue;

        protected override void ClearFrame(bool release) => value = Vector2.zero;
    }

    public class Keyboard
    {
        /// <summary>
        /// Never null in this stub, unlike the Input System, where Keyboard.current is null when no
        /// keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl escapeKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl rKey { get; } = new KeyControl();
        public KeyControl digit2Key { get; } = new KeyControl();
    }

    public class Mouse
    {
        /// <summary>
        /// Likewise never null here, while the Input System gives null for Mouse.current when no
        /// mouse is present.
        /// </summary>
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
    }
}
