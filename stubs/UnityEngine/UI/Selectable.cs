// A plain stand-in for uGUI's Selectable, Button and Toggle: state and events; a pointer click as uGUI handles it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool isInteractable = true;

        public bool interactable
        {
            get => isInteractable;
            set => isInteractable = value;
        }

        public virtual bool IsInteractable() => isInteractable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent clickEvent = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => clickEvent;
            set => clickEvent = value;
        }

        // A left click fires onClick only on an active, interactable button; onClick.Invoke() fires it regardless.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool on;
        [SerializeField] private ToggleEvent valueChangedEvent = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get => valueChangedEvent;
            set => valueChangedEvent = value;
        }

        // Setting the state fires onValueChanged only when it changes.
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                onValueChanged.Invoke(on);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }
}
