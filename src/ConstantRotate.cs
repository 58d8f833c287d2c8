/*
 * Spins the object about local z at rotateSpeed degrees per second, from a random starting angle.
 */
using UnityEngine;

public class ConstantRotate : MonoBehaviour 
{
    [SerializeField] private float rotateSpeed = 80;

    private void Start()
    {
        transform.localEulerAngles += Vector3.forward * Random.value * 360;
    }

    private void Update()
    {
        transform.localEulerAngles += Vector3.forward * rotateSpeed * Time.deltaTime;
    }
}
