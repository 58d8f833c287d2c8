// A plain stand-in for the Input System's controls. The host drives them: Press/Release on a button, Set on a Vector2.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private float value;
        private int pressFrame = -1;
        private int releaseFrame = -1;

        public bool isPressed => value >= 0.5f;

        // A host press made between two steps counts for the frame that follows it, and for that frame only.
        public bool wasPressedThisFrame => pressFrame == Time.frameCount;

        public bool wasReleasedThisFrame => releaseFrame == Time.frameCount;

        public float ReadValue() => value;

        /// <summary>For the host: presses the button.</summary>
        public void Press()
        {
            if (!isPressed)
            {
                value = 1f;
                pressFrame = Time.frameCount + 1;
            }
        }

        /// <summary>For the host: releases the button.</summary>
        public void Release()
        {
            if (isPressed)
            {
                value = 0f;
                releaseFrame = Time.frameCount + 1;
            }
        }
    }

    public class AnyKeyControl : ButtonControl
    {
    }

    public class Vector2Control
    {
        private readonly bool perFrame;
        private Vector2 value;
        private int setFrame = -1;

        public Vector2Control(bool perFrame)
        {
            this.perFrame = perFrame;
        }

        // A per-frame control (a mouse delta) reads back to zero once the frame after the host's Set has passed.
        public Vector2 ReadValue() => perFrame && Time.frameCount > setFrame ? Vector2.zero : value;

        /// <summary>For the host: sets the control's value.</summary>
        public void Set(Vector2 newValue)
        {
            value = newValue;
            setFrame = Time.frameCount + 1;
        }
    }
}
