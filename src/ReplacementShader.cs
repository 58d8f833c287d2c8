using UnityEngine;

public class ReplacementShader : MonoBehaviour
{
    [SerializeField] private Shader replacement;
    [SerializeField] private Material setMaterial;
    [SerializeField] private RenderTexture output;

    private void Awake()
    {
        // OnValidate runs in the editor only, so a player sets the camera up here.
        OnValidate();
    }

    private void OnValidate()
    {
        // This runs when the inspector validates the component and from Awake. A new texture at
        // the current screen size is made each time, and the one before is released.
        if (replacement != null)
        {
            if (output != null)
                output.Release();
            output = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear);
            GetComponent<Camera>().targetTexture = output;
            setMaterial.SetTexture("_Reflect", output);
            // Only objects whose RenderType tag matches a pass in the replacement shader are
            // drawn.
            GetComponent<Camera>().SetReplacementShader(replacement, "RenderType");
        }
    }
}
