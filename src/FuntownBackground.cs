using UnityEngine;
using UnityEngine.Rendering;

public static class FuntownBackground
{
    /// <summary>
    /// Renders the Custom/NoiseGun shader once into a new 2048² point-filtered texture. Each call
    /// creates a new texture; the material is destroyed after the blit.
    /// </summary>
    public static RenderTexture GenerateTex()
    {
        RenderTexture result = new RenderTexture(2048,2048,0,RenderTextureFormat.Default);
        result.antiAliasing = 1;
        result.filterMode = FilterMode.Point;
        result.Create();
        Material mat = new Material(Shader.Find("Custom/NoiseGun"));
        Graphics.Blit(null,result,mat);
        Object.DestroyImmediate(mat);
        return result;
    }
}
