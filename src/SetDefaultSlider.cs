/*
 * Sets the slider to the stored float at start and whenever it changes, ignoring the value the
 * event passes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetDefaultSlider : MonoBehaviour 
{
    [SerializeField] FloatSO init;

    private void Start() 
    {
        Change(0);
        init.ChangedByAmount += Change;
    }

    private void OnDestroy() 
    {
        init.ChangedByAmount -= Change;
    }

    private void Change(float v) 
    {
        GetComponent<Slider>().value = init.Value;
    }
}
