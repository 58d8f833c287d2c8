// A plain stand-in for uGUI's UIBehaviour and EventSystem: the base of the UI components, and the scene's event system.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
    }
}
