/*
 * A breakable bridge. Explosive damage to the weakPoint collider demolishes it once: the intact
 * model is hidden, and loose cells appear whose CollisionDamage can hurt one thing. After
 * disableDelay the cells are hidden and OnDestroy is raised. Initialise records each cell's local
 * pose and OnRespawn puts the cells back, so Initialise must run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TurtleBridge : MonoBehaviour, IDamageable
{
    public System.Action OnDestroy;

    [SerializeField] private GameObject cellParent;
    [SerializeField] private Collider weakPoint;
    [SerializeField] private float disableDelay = 20f;
    [SerializeField] private GameObject disableOnDestroy;
    [SerializeField] private OneShotData destroyAudio;

    /// <summary>
    /// Shared by the CollisionDamage on every cell: it is set true on demolish, and the first cell
    /// to hit something damageable sets it back to false.
    /// </summary>
    public bool canCollide;

    private Vector3[] initialPositions;
    private Quaternion[] initialRotations;

    private bool demolished;

    public void Initialise()
    {
        Transform bridgeParent = cellParent.transform;
        initialPositions = new Vector3[bridgeParent.childCount];
        initialRotations = new Quaternion[initialPositions.Length];
        for(int i = 0; i < initialPositions.Length; i++)
        {
            // Poses are stored by child index, so OnRespawn relies on the child order staying the
            // same.
            initialPositions[i] = bridgeParent.GetChild(i).localPosition;
            initialRotations[i] = bridgeParent.GetChild(i).localRotation;
        }
    }

    public void OnRespawn()
    {
        Transform bridgeParent = cellParent.transform;
        for (int i = 0; i < initialPositions.Length; i++)
        {
            Transform cell = bridgeParent.GetChild(i);
            cell.localPosition = initialPositions[i];
            cell.localRotation = initialRotations[i];
        }

        // The cells are hidden until the next demolish, while the intact model and the weakPoint
        // collider come back.
        cellParent.SetActive(false);
        disableOnDestroy.SetActive(true);
        weakPoint.enabled = true;

        demolished = false;
    }

    public void Demolish(Transform attacker)
    {
        if(!demolished)
        {
            OneShotAudio audio = AudioPool.Instance.PopOneShot();
            audio.transform.parent = transform;
            audio.PlayOneShot(destroyAudio, transform.position);

            canCollide = true;
            // Inactive cells are included (true) because cellParent is still hidden at this point.
            foreach (CollisionDamage c in cellParent.GetComponentsInChildren<CollisionDamage>(true)) c.Initialise(attacker, this);
            weakPoint.enabled = false;
            cellParent.SetActive(true);
            disableOnDestroy.SetActive(false);

            // Blocks any further demolish until OnRespawn clears it.
            demolished = true;

            StartCoroutine(DamageDelay(attacker));
        }
        
    }

    private IEnumerator DamageDelay(Transform attacker)
    {
        yield return new WaitForSeconds(disableDelay);

        cellParent.SetActive(false);

        OnDestroy?.Invoke();
    }

    public void TakeDamage(DamageData data)
    {
        if(data.DamageType == DamageType.Explosive)
        {
            // Only explosions that strike the weakPoint collider count; hits on other colliders
            // are ignored.
            if(data.HitCollider == weakPoint)
            {
                Demolish(data.Attacker);
            }
        }
    }
}
