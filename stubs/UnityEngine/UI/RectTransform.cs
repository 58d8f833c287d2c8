// A plain stand-in for Unity's RectTransform: a Transform with a size; anchors are taken as the parent's centre, so
// anchoredPosition is the local position's x and y.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }
}
