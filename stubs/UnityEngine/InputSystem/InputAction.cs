// A plain stand-in for the Input System's InputAction. The device side is the host's: Press, Release and SetValue
// actuate the action as a bound control would, and fire started, performed and canceled as the Input System does.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    // Bindings are kept as data; nothing routes device input through them.
    public struct InputBinding
    {
        public string name;
        public string path;
        public string action;
        public bool isComposite;
        public bool isPartOfComposite;
    }

    public sealed class InputAction
    {
        public struct CallbackContext
        {
            private readonly object value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action;
                this.phase = phase;
                this.value = value;
            }

            public InputAction action { get; }

            public InputActionPhase phase { get; }

            public bool started => phase == InputActionPhase.Started;

            public bool performed => phase == InputActionPhase.Performed;

            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value);
        }

        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        private object value;
        private int pressFrame = -1;
        private int releaseFrame = -1;
        private int performFrame = -1;

        public InputAction(string name = null, InputActionType type = InputActionType.Value)
        {
            this.name = name;
            this.type = type;
            id = Guid.NewGuid();
        }

        public event Action<CallbackContext> started;

        public event Action<CallbackContext> performed;

        public event Action<CallbackContext> canceled;

        public string name { get; }

        public InputActionType type { get; }

        public Guid id { get; internal set; }

        public InputActionMap actionMap { get; internal set; }

        public IReadOnlyList<InputBinding> bindings => bindingList;

        public bool enabled => phase != InputActionPhase.Disabled;

        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        // The frame checks count a host press made between two steps for the frame that follows it.
        public bool triggered => performFrame == Time.frameCount;

        public bool IsPressed() => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;

        public bool WasPressedThisFrame() => pressFrame == Time.frameCount;

        public bool WasReleasedThisFrame() => releaseFrame == Time.frameCount;

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value);

        public void Enable()
        {
            if (!enabled)
            {
                phase = InputActionPhase.Waiting;
            }
        }

        // Disabling an action in progress cancels it.
        public void Disable()
        {
            if (IsPressed())
            {
                Actuate(null);
            }
            phase = InputActionPhase.Disabled;
        }

        /// <summary>For the host: presses the bound button (value 1).</summary>
        public void Press() => SetValue(1f);

        /// <summary>For the host: releases the bound button (value 0).</summary>
        public void Release() => SetValue(0f);

        /// <summary>For the host: sets the bound control's value (float, bool or Vector2); ignored while disabled.</summary>
        public void SetValue(object newValue)
        {
            if (enabled)
            {
                Actuate(newValue);
            }
        }

        // Leaving rest fires started then performed; a Value action's change while actuated fires performed; going
        // back to rest fires canceled. A Button counts as actuated from the press point 0.5.
        private void Actuate(object newValue)
        {
            bool wasActuated = IsPressed();
            bool actuated = IsActuated(newValue);
            bool changed = !Equals(value, newValue);
            value = newValue;
            int frame = Time.frameCount + 1;
            if (actuated && !wasActuated)
            {
                pressFrame = frame;
                performFrame = frame;
                Fire(InputActionPhase.Started, started);
                Fire(InputActionPhase.Performed, performed);
            }
            else if (actuated && changed && type == InputActionType.Value)
            {
                performFrame = frame;
                Fire(InputActionPhase.Performed, performed);
            }
            else if (!actuated && wasActuated)
            {
                releaseFrame = frame;
                Fire(InputActionPhase.Canceled, canceled);
                phase = InputActionPhase.Waiting;
            }
        }

        private void Fire(InputActionPhase newPhase, Action<CallbackContext> handlers)
        {
            phase = newPhase;
            handlers?.Invoke(new CallbackContext(this, newPhase, value));
        }

        private bool IsActuated(object v)
        {
            switch (v)
            {
                case bool b:
                    return b;
                case Vector2 v2:
                    return v2.x != 0f || v2.y != 0f;
                case IConvertible c:
                    float f = System.Convert.ToSingle(c);
                    return type == InputActionType.Button ? f >= 0.5f : f != 0f;
                default:
                    return false;
            }
        }

        private static TValue Convert<TValue>(object v) where TValue : struct
        {
            if (v == null)
            {
                return default;
            }
            if (v is TValue t)
            {
                return t;
            }
            if (typeof(TValue) == typeof(float))
            {
                return (TValue)(object)System.Convert.ToSingle(v);
            }
            if (typeof(TValue) == typeof(bool))
            {
                return (TValue)(object)(System.Convert.ToSingle(v) >= 0.5f);
            }
            throw new InvalidOperationException("Cannot read a " + v.GetType().Name + " value as " + typeof(TValue).Name);
        }
    }
}
