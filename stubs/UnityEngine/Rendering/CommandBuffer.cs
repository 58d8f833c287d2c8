// A plain stand-in for Unity's CommandBuffer: the post-processing effects blit through it; nothing is
// queued, its blits are recorded at once by Graphics.
namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
    }
}
