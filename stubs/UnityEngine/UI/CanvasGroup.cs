// A plain stand-in for Unity's CanvasGroup: its alpha is kept as state.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float groupAlpha = 1f;

        public float alpha
        {
            get => groupAlpha;
            set => groupAlpha = Mathf.Clamp01(value);
        }
    }
}
