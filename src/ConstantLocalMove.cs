/*
 * Loops the object in local space from its starting local position toward movePos, with the curve
 * mapping t to progress.
 */
using UnityEngine;

public class ConstantLocalMove : MonoBehaviour
{
    [SerializeField] private float speed = 1, t;
    [SerializeField] private AnimationCurve curve = new AnimationCurve();
    [SerializeField] private Vector3 movePos;

    private Vector3 initialPos;

    void Start()
    {
        initialPos = transform.localPosition;
    }

    void Update()
    {
        t += Time.deltaTime * speed;
        transform.localPosition = Vector3.Lerp(initialPos, movePos, curve.Evaluate(t));

        // Wrapping keeps t near 0..1, so at speed 1 each pass takes one second.
        if (t >= 1)
            t -= 1;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.TransformPoint(movePos), 5);
    }
}
