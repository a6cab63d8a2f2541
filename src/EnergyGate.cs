/*
 * Gate enemy that takes three hits, then plays death animations on itself and its beam and moves
 * both to layer 0.
 */
using UnityEngine;

public class EnergyGate : Killject
{
    private int Health = 3;

    public GameObject beam;

    bool dead;

    protected override void Init()
    {
        base.Init();
        solid = true;
    }

    public override void Shoot(GameObject other)
    {
        Hit();
        Health--;
    }

    protected override void Loop()
    {
        // dead keeps the death sequence from repeating on later frames.
        if (Health <= 0 &&!dead)
        {
            dead = true;
            renderer.GetComponent<Animator>().SetBool("Dead", true);
            beam.GetComponent<Animator>().SetBool("Dead", true);
            beam.layer = 0;
            gameObject.layer = 0;
            DeathEffects();
        }
    }
}
