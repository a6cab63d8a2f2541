/*
 * Breakable block that, as a copy, sets its surrounding tiles' sprite and marks their indices
 * solid, then clears both and dies after three hits.
 */
using UnityEngine;

public class Plug : Killject
{
    private int Health = 3;
    Tile[] tiles;
    int[] indices;
    Vector2 pad = new Vector2(1, 0);

    protected override void Init()
    {
        base.Init();
        damageScale = new Vector3(1.2f, 1, 1);
        solid = true;
        tiles = Tiles(pad);
        indices = Indices(pad);
        if (copy)
        {
            foreach (Tile tile in tiles)
            {
                tile.Sprite = 387;
            }
            foreach (int i in indices)
            {
                m.solids[i] = true;
            }
        }
    }

    public override void Shoot(GameObject other)
    {

        // Shots from the down box or the down bullets count only when the player is more than 1.5
        // units away vertically; every other source counts.
        if ((other != player.DownShootBox.gameObject && other != player.downBulletSys.gameObject) || (Mathf.Abs(player.transform.position.y - transform.position.y) > 1.5f))
        {
            Hit();
            Health--;
        }
    }
    protected override void Loop()
    {
        if (Health <= 0)
        {
            foreach (Tile tile in tiles)
            {
                tile.Sprite = 0;
            }
            foreach (int i in indices)
            {
                // Cleared before Die destroys the object, so m.solids no longer marks these tiles.
                m.solids[i] = false;
            }
            Die();
        }
    }
}
