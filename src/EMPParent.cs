/*
 * Relays EMP hits and recoveries to every IEMP below it, adding a camera shake, so a whole
 * hierarchy reacts as one.
 */
using UnityEngine;

public class EMPParent : MonoBehaviour, IEMP
{
    private IEMP[] EMPs;

    private void Start()
    {
        EMPs = GetComponentsInChildren<IEMP>();
    }

    public void EMPHit()
    {
        CameraShake.Instance.AddShake(1f);
        foreach (var emp in EMPs)
        {
            // GetComponentsInChildren includes this object's own components, so skipping self
            // avoids recursing into this method.
            if(emp != (IEMP)this)
            {
                emp.EMPHit();
            }
        }
    }

    public void EMPRecover()
    {
        CameraShake.Instance.AddShake(0.25f);
        foreach (var emp in EMPs)
        {
            if (emp != (IEMP)this)
            {
                emp.EMPRecover();
            }
        }
    }
}
