/*
 * Only copies publish their x position to Player.GoalPost during Init.
 */
using UnityEngine;

public class GoalPost : Runject
{

    protected override void Init()
    {
        base.Init();
        if (copy)
        {
            Player.GoalPost = transform.position.x;
        }
    }

    void Update()
    {
    }
}
