/*
 * Holds a copied saw at its own position, drawn behind it, and launches it with the Shoot vector
 * once the player is within ShootDist horizontally, playing a sound at a random pitch.
 */
using UnityEngine;

public class SawLauncher : Killject
{
    public Saw prototype;

    Saw saw;

    public AudioSource src;
    public float ShootDist = 15;
    public Vector3 Shoot = Vector3.up * 30;

    protected override void Init()
    {
        base.Init();
        saw = prototype.Copy().GetComponent<Saw>();
        saw.gameObject.transform.position = transform.position;
        saw.renderer.sortingLayerID = renderer.sortingLayerID;
        saw.renderer.sortingOrder = -10;
    }

    protected override void Loop()
    {
        if (!saw.launched)
        {
            // Measured against a point one unit left of the player.
            if (Mathf.Abs(transform.position.x - (player.transform.position.x - 1)) < ShootDist)
            {
                saw.Launch(Shoot, 1);
                src.pitch = UnityEngine.Random.Range(0.9f, 1.15f);
                src.Play();
            }
        }
    }
}
