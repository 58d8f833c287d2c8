/*
 * Eases a bird's head toward a target rotation each frame and opens or closes its beak by tilting
 * the top and bottom parts away from their starting local rotations; SetBeak and SetLookDirection
 * set the targets that Update follows.
 */
using UnityEngine;

public class BirdHead : MonoBehaviour
{
    [SerializeField] private Transform top;
    [SerializeField] private Transform bottom;
    [SerializeField] private float turnSpeed = 35;
    [SerializeField] private float openSpeed = 1;
    [SerializeField] private float topAngle = 30;
    [SerializeField] private float bottomAngle = -30;

    private Quaternion lookRotation;
    private Quaternion initTop;
    private Quaternion initBottom;

    bool beakOpen;
    float openT;

    private void Start()
    {
        initTop = top.localRotation;
        initBottom = bottom.localRotation;
    }

    private void Update()
    {
        transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, Time.deltaTime*turnSpeed);
        top.localRotation = initTop * Quaternion.Euler(topAngle*openT, 0, 0);
        bottom.localRotation = initBottom * Quaternion.Euler(bottomAngle*openT, 0, 0);
        // openT moves toward 1 or 0 at openSpeed per second, so with openSpeed 1 the beak takes
        // one second to open fully.
        openT += Time.deltaTime * openSpeed * (beakOpen ? 1 : -1);
        openT = Mathf.Clamp01(openT);
    }

    public void SetBeak(bool open) => beakOpen = open;

    public void SetLookDirection(Vector3 direction, Vector3 up)
    {
        lookRotation = Quaternion.LookRotation(up, direction);
    }
}
