using UnityEngine;

/// <summary>
/// Sits on the camera and hands the graphics settings to every effect beside it, at Start and
/// whenever the settings change.
/// </summary>
public class GraphicsSettings : MonoBehaviour
{
    [SerializeField] private GraphicsSO graphics;

    private void Start()
    {
        ChangeGraphics();
        graphics.Changed += ChangeGraphics;
    }

    private void OnDestroy()
    {
        graphics.Changed -= ChangeGraphics;
    }

    private void ChangeGraphics()
    {
        foreach (IGraphicsAffected affected in GetComponents<IGraphicsAffected>())
        {
            affected.ChangeGraphics(graphics);
        }
    }
}
