/*
 * Makes the dropdown show the stored integer at start and whenever it changes, ignoring the value
 * the event passes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetDefaultDropdown : MonoBehaviour
{
    [SerializeField] IntegerSO init;

    private void Start()
    {
        Change(0);
        init.ChangedByAmount += Change;
    }

    private void OnDestroy()
    {
        init.ChangedByAmount -= Change;
    }

    private void Change(int v)
    {
        GetComponent<Dropdown>().value = init.Value;
    }
}
