// A plain stand-in for uGUI's Slider: the value is clamped to its range (and rounded for whole numbers) and a change
// fires onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float min;
        [SerializeField] private float max = 1f;
        [SerializeField] private bool whole;
        [SerializeField] private float current;
        [SerializeField] private SliderEvent valueChangedEvent = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => valueChangedEvent;
            set => valueChangedEvent = value;
        }

        public float value
        {
            get => current;
            set => Set(value);
        }

        // Moving a bound clamps the value again, which notifies when it moves the value.
        public float minValue
        {
            get => min;
            set
            {
                min = value;
                Set(current);
            }
        }

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                Set(current);
            }
        }

        public bool wholeNumbers
        {
            get => whole;
            set
            {
                whole = value;
                Set(current);
            }
        }

        private void Set(float input)
        {
            float newValue = Mathf.Clamp(input, min, max);
            if (whole)
            {
                newValue = Mathf.RoundToInt(newValue);
            }
            if (newValue == current)
            {
                return;
            }
            current = newValue;
            onValueChanged.Invoke(current);
        }
    }
}
