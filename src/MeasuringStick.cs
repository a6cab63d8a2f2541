/*
 * Every frame, in the editor too, sets the x scale to twice time, y to 1 and z to 0.
 */
using UnityEngine;
 
[ExecuteInEditMode]
public class MeasuringStick : MonoBehaviour
{
    public float time = 6.5f;
    
    void Update()
    {
        transform.localScale = new Vector3(time*2, 1);
    }
}
