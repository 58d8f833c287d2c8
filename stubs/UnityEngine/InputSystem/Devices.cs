// A plain stand-in for the Input System's devices. None is current until the host adds one with InputSystem.AddDevice.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        /// <summary>For the host: adds a device and makes it the current one of its kind.</summary>
        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice
        {
            var device = (TDevice)Activator.CreateInstance(typeof(TDevice));
            device.MakeCurrent();
            return device;
        }

        public static void RemoveDevice(InputDevice device) => device.Removed();
    }

    public abstract class InputDevice
    {
        public abstract void MakeCurrent();

        internal abstract void Removed();
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; private set; }

        /// <summary>
        /// This stub's Keyboard has only anyKey; the Input System's Keyboard also has a control for
        /// each key.
        /// </summary>
        public AnyKeyControl anyKey { get; } = new AnyKeyControl();

        public override void MakeCurrent() => current = this;

        internal override void Removed()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }

        public ButtonControl aButton { get; } = new ButtonControl();

        public override void MakeCurrent() => current = this;

        internal override void Removed()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; private set; }

        /// <summary>
        /// Mouse here has only delta; the Input System's Mouse also has position, scroll and the
        /// buttons.
        /// </summary>
        public Vector2Control delta { get; } = new Vector2Control(true);

        public override void MakeCurrent() => current = this;

        internal override void Removed()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }
}
