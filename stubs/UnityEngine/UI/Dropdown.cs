// A plain stand-in for uGUI's Dropdown: options and the chosen index; setting a new index fires onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// No option list ever opens and nothing is clicked here, so the chosen index changes only when
    /// the host sets value, whereas in uGUI a click on an option does it.
    /// </summary>
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string optionText;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                optionText = text;
            }

            public string text
            {
                get => optionText;
                set => optionText = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private Text caption;
        [SerializeField] private List<OptionData> optionList = new List<OptionData>();
        [SerializeField] private int index;
        [SerializeField] private DropdownEvent valueChangedEvent = new DropdownEvent();

        public Text captionText
        {
            get => caption;
            set => caption = value;
        }

        public List<OptionData> options
        {
            get => optionList;
            set => optionList = value;
        }

        public DropdownEvent onValueChanged
        {
            get => valueChangedEvent;
            set => valueChangedEvent = value;
        }

        // The index is clamped to the options; with no options, or no change, setting does nothing.
        public int value
        {
            get => index;
            set
            {
                if (optionList.Count == 0 || Mathf.Clamp(value, 0, optionList.Count - 1) == index)
                {
                    return;
                }
                index = Mathf.Clamp(value, 0, optionList.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(index);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                optionList.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> options)
        {
            optionList.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            optionList.Clear();
            index = 0;
            RefreshShownValue();
        }

        // The caption shows the chosen option's text.
        public void RefreshShownValue()
        {
            if (caption != null)
            {
                caption.text = optionList.Count > 0 ? optionList[Mathf.Clamp(index, 0, optionList.Count - 1)].text : "";
            }
        }
    }
}
