/*
 * Animate scales this object's z distance from center by t * mod + 1, using the z saved in Start
 * as the base.
 */
using UnityEngine;

public class Pulse : MonoBehaviour {
    public GameObject center;
    private float z;
    public float mod = 1f;
    
    void Start()
    {
        this.z = this.transform.position.z;
    }
    
    public void Animate(float t)
    {
        var pos = this.transform.position;
        // E.g. base z 5, center z 1, t 0.5, mod 1: (5 - 1) * 1.5 + 1 = 7; t = 0 gives z 5 again if
        // center has not moved.
        pos.z = (this.z - this.center.transform.position.z) * (t * this.mod + 1f) + this.center.transform.position.z;
        this.transform.position = pos;
    }
}
