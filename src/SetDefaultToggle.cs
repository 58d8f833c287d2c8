/*
 * Sets the toggle to the stored bool at start and whenever it changes, ignoring the value the
 * event passes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetDefaultToggle : MonoBehaviour
{
    [SerializeField] BoolSO init;

    private void Start() 
    {
        Change(false);
        init.ChangedFrom += Change;
    }

    private void OnDestroy() 
    {
        init.ChangedFrom -= Change;
    }

    private void Change(bool v) 
    {
        GetComponent<Toggle>().isOn = init.Value;
    }
}
