/*
 * Turns the needle about its local z axis by restAngle plus angleMult degrees per unit of boat
 * speed. Speed 0.5 with 80 adds 40 degrees.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class Speedometer : MonoBehaviour
{
    [SerializeField] private Rigidbody boat;
    [SerializeField] private Transform needle;
    [SerializeField] private float angleMult = 80;
    [SerializeField] private float restAngle;

    private void Update()
    {
        needle.localEulerAngles = new Vector3(0, 0, restAngle + angleMult * boat.velocity.magnitude);
    }
}
