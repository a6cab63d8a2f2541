/*
 * Plays an 8x8 grid of animation frames packed into one generated texture on this object's
 * renderer, moving to the next cell every five Update calls. OnEnable must run first, because it
 * builds the texture, binds it to the shared material and creates the property block that Update
 * fills.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class Background : MonoBehaviour
{
    int XCount = 8;
    int YCount = 8;
    int NumFrames = 8 * 8;
    int ShowFrames = 5;

    int Frame;
    RenderTexture tex;
    float asp;

    public string SortingLayerName;
    Renderer renderer;

    MaterialPropertyBlock blck;

    void OnEnable()
    {
        renderer = GetComponent<Renderer>();
        renderer.sortingLayerName = SortingLayerName;
        tex = FuntownBackground.GenerateTex();
        renderer.sharedMaterial.SetTexture("_Indexed",tex);
        // This is the aspect of one grid cell: texture aspect times rows over columns. A 2048x2048
        // texture split 8x8 gives 1.
        asp = (float)tex.width / tex.height * (YCount / (float)XCount);
        blck = new MaterialPropertyBlock();
    }

    // Update is called once per frame
    void Update()
    {
        Frame = (Frame + 1) % (NumFrames * ShowFrames);
        int fr = Frame / ShowFrames;
        blck.SetFloat("_Aspect", transform.localScale.x/transform.localScale.y/asp);
        blck.SetFloat("_XCount", XCount);
        blck.SetFloat("_InvXCount", 1f/XCount);
        blck.SetFloat("_YCount", YCount);
        blck.SetFloat("_X",fr%XCount);
        // The row is flipped, so frame 0 uses the top row of cells.
        blck.SetFloat("_Y", YCount - 1 - fr / XCount);
        renderer.SetPropertyBlock(blck);
    }

}
