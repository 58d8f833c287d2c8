/*
 * On leaving the animator state, destroys the animated object's first child; GetChild(0) throws if
 * there is none.
 */
using UnityEngine;

public class DestroyChildOnExit : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        Destroy(animator.transform.GetChild(0).gameObject);
    }
}
