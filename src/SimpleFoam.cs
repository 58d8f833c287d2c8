/*
 * Shows the foam object only while this transform is within distance of the ocean surface, either
 * above or below it.
 */
using UnityEngine;

public class SimpleFoam : MonoBehaviour
{
    [SerializeField] private GameObject foam;
    [SerializeField] private float distance = 5;

    // Update is called once per frame
    void Update()
    {
        bool shouldFoam = Mathf.Abs(Ocean.Instance.GetHeightAtPos(transform.position) - transform.position.y) < distance;
        // SetActive is called only on a change. For example, with distance 5, a surface at 2 and a
        // position at 6, the gap is 4 and the foam turns on.
        if (foam.activeInHierarchy)
        {
            if (!shouldFoam)
            {
                foam.SetActive(false);
            }
        }
        else
        {
            if (shouldFoam)
            {
                foam.SetActive(true);
            }
        }
    }
}
