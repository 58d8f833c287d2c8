/*
 * Switches the attached Rigidbody between physics-driven and kinematic, and records the state in
 * IsEnabled.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PhysicsActivate : MonoBehaviour , IActivate
{
    Rigidbody rb;

    bool isEnabled;
    public bool IsEnabled { get { return isEnabled; } }

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }
    
    public void Enable()
    {
        if (this != null)
        {

            rb.isKinematic = false;
            isEnabled = true;
        }
    }

    public void Disable()
    {
        if (this != null)
        {

            // Disable may run before Start has cached the body, so it is fetched here.
            if (rb == null)
            {

                rb = GetComponent<Rigidbody>();
            }
            rb.isKinematic = true;
            isEnabled = false;
        }
    }

    
}
