/*
 * On Awake, writes the serialized startAimatorState into the Animator's "State" integer parameter.
 */
using UnityEngine;

public class AnimatorStateBootstrap : MonoBehaviour
{
    [SerializeField] private int startAimatorState;
    private Animator animator;

    private void Awake() 
    {
        animator = GetComponent<Animator>();
        animator.SetInteger("State", startAimatorState);
    }
}
