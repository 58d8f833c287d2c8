// A plain stand-in for Post Processing v2's PostProcessVolume: the profile it shows and its weight, kept as state.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public float weight = 1f;
    }
}
