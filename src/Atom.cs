/*
 * A pickup that bobs its sprite, is pulled toward the player once inside radius, and awards a
 * point and dies once inside getradius.
 */
using UnityEngine;
 
 
public class Atom : Killject
{
    public float radius = 10;
    public float getradius = 1;
    float boboff;
    Transform sprite;
    
	protected override void Init()
    {
		base.Init();
        
        GetComponentInChildren<Animator>().SetFloat("Offset", Random.value);
        
        sprite = GetComponentInChildren<SpriteRenderer>().transform;
        
        boboff = Random.value;
	}
    
    Vector3 vel;
    
	protected override void Loop()
    {
        sprite.transform.localPosition = Vector3.up * 0.2f * Mathf.Sin((Time.time + boboff)*Mathf.PI*2);
        
		var V = player.Center - transform.position;
        var sqm = V.sqrMagnitude;
        if(sqm < radius * radius)
        {
            var m = V.magnitude;
            // The step is 1/m³, capped at m so one step never passes the player's centre. At m = 2
            // it moves 0.125 per frame; at m = 0.5 the 8 is capped to 0.5. vel is kept between
            // frames, so the pickup keeps drifting after it leaves radius.
            vel = Vector3.ClampMagnitude(V.normalized / (m*m*m), m);
        }
        transform.position += vel;
        
        if(sqm < getradius * getradius)
        {
            player.AddPoint();
            Die();
        }
	}
}
