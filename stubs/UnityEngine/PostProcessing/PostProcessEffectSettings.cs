// A plain stand-in for Post Processing v2's PostProcessEffectSettings: an effect's settings asset.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
    }
}
