/*
 * Wraps an angle in radians into [-π, π): 3π/2 becomes -π/2, -3π/2 becomes π/2, and π becomes -π.
 */
using UnityEngine;
 
public static class RMath
{
    public static float SignedAngle(float angle)
    {
        return ((angle-Mathf.PI) % (2*Mathf.PI) + (2*Mathf.PI)) % (2*Mathf.PI) - Mathf.PI;
    }
    
}
