/*
 * Turns scene fog off just before this camera renders and sets it on again after the render.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DisableFog : MonoBehaviour
{
    private void OnPreRender()
    {
        RenderSettings.fog = false;
    }

    private void OnPostRender()
    {
        RenderSettings.fog = true;
    }
}
