/*
 * Before every camera renders, the editor included, this projects the object's position to that
 * camera's normalized device coordinates and publishes -x as _WaterOffset and y as _WaterLevel.
 */
using UnityEngine;
 
 
[ExecuteInEditMode]
public class WaterLevel : MonoBehaviour
{
    
    void OnEnable()
    {
        Camera.onPreRender += Water;
    }
    
    void OnDisable()
    {
        Camera.onPreRender -= Water;
    }
    
    void Water(Camera camera)
    {
        Vector3 waterspot = (camera.projectionMatrix * camera.worldToCameraMatrix).MultiplyPoint(transform.position);
        Shader.SetGlobalFloat("_WaterOffset", -waterspot.x);
        Shader.SetGlobalFloat("_WaterLevel", waterspot.y);
    }
}
