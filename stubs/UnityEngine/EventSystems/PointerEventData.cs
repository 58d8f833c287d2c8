// A plain stand-in for uGUI's pointer events: the host builds a PointerEventData and calls a handler's OnPointerClick.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>The objects under the pointer: the host lists the one clicked and its parents.</summary>
        public List<GameObject> hovered = new List<GameObject>();

        public InputButton button { get; set; }

        public Vector2 position { get; set; }
    }
}
