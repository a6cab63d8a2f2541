/*
 * Sets the animator's Offset parameter to a random value in Init.
 */
using UnityEngine;

public class Rundom : Runject
{

    public Animator animator;

    protected override void Init()
    {
        base.Init();
        animator.SetFloat("Offset", UnityEngine.Random.value);
    }
}
