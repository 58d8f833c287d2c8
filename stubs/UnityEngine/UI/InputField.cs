// A plain stand-in for uGUI's InputField: the host types by setting text, which fires onValueChanged when it changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string textValue = "";
        [SerializeField] private OnChangeEvent valueChangedEvent = new OnChangeEvent();

        public OnChangeEvent onValueChanged
        {
            get => valueChangedEvent;
            set => valueChangedEvent = value;
        }

        public string text
        {
            get => textValue;
            set
            {
                value = value ?? "";
                if (value == textValue)
                {
                    return;
                }
                textValue = value;
                onValueChanged.Invoke(textValue);
            }
        }
    }
}
