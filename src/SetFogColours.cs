/*
 * Copies the extinction and inscattering colours into every listed material, both at start and
 * whenever the inspector validates. Start also shows the cursor and unlocks it.
 */
using UnityEngine;

public class SetFogColours : MonoBehaviour
{
    [SerializeField] private Material[] materials;
    [SerializeField] private Color extinction;
    [SerializeField] private Color inscattering;

    private void Start()
    {
        foreach (Material m in materials)
        {
            m.SetColor("_Extinction", extinction);
            m.SetColor("_Inscattering", inscattering);
        }

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    private void OnValidate()
    {
        foreach (Material m in materials)
        {
            m.SetColor("_Extinction", extinction);
            m.SetColor("_Inscattering", inscattering);
        }
    }
}
