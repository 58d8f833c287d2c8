/*
 * A base for equippable tools. Subclasses handle input, while Equip and UnEquip animate the tool's
 * local position between a given point and its rest position. Only one Move coroutine runs at a
 * time, and starting a new one stops the previous, so equip and unequip can interrupt each other.
 */
using UnityEngine;

public abstract class Tool : MonoBehaviour
{
    protected bool equipping = true;
    protected Vector3 equipPos;
    private bool initialised = false;
    public abstract void MouseDown();
    public abstract void MouseUp();
    public abstract void AltMouseDown();
    public abstract void ResetTool();
    private Coroutine moveRoutine;
    public virtual void Equip(PlayerEquipment playerEquipment, Vector3 initPos)
    {
        if(!initialised)
        {
            // The rest position is captured from the scene layout on the first equip only.
            equipPos = transform.localPosition;
            initialised = true;
        }
        if (gameObject != null)
        {
            if (moveRoutine != null)
            {
                StopCoroutine(moveRoutine);
                moveRoutine = null;
            } 
            equipping = true;
            gameObject.SetActive(true);
            transform.localPosition = initPos;
            moveRoutine = StartCoroutine(Move(equipPos));
        }
    }
    private System.Collections.IEnumerator Move(Vector3 pos, bool active = true)
    {
        Vector3 init = transform.localPosition;
        float t = 0f;
        // At 8.5 per second the move takes about 0.12 seconds. It also stops early if the object
        // is disabled, and then snaps to the target.
        while (t < 1f && equipping && isActiveAndEnabled)
        {
            t += Time.deltaTime * 8.5f;
            transform.localPosition = Vector3.Lerp(init, pos, t);
            yield return null;
        }
        transform.localPosition = pos;
        // Unequipping passes false, so the tool deactivates only once it has arrived.
        gameObject.SetActive(active);
        equipping = false;
    }
    public virtual void UnEquip(Vector3 unequipPos)
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
            moveRoutine = null;
        }
        equipping = true;
        moveRoutine = StartCoroutine(Move(unequipPos, false));
    }
}
