/*
 * Post-processes the camera image through mat after forcing point filtering on the source. When
 * mat has TEXTUREDBACKGROUND enabled, it first publishes camera positions relative to the first
 * checkpoint as global shader vectors. The background offset uses 1/3 of that position plus half a
 * unit up when a Splash exists, and 1/8 otherwise.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class PaletteLookup : MonoBehaviour {

    public const float bgfactor = 1f/32f;

	public Material mat;

    private Texture background;

    private Player player;

    /// <summary>
    /// OnRenderImage dereferences player, so it relies on Start having run.
    /// </summary>
    void Start()
    {
        player = Player.Get();
    }

	void OnRenderImage(RenderTexture src, RenderTexture dest) {
        if (src.filterMode != FilterMode.Point)
            src.filterMode = FilterMode.Point;
        if(mat.IsKeywordEnabled("TEXTUREDBACKGROUND"))
        {
            Vector2 campos = (transform.position - player.checkpoints[0].transform.position + Vector3.right * Talky.LevelMultiplier / 20f) * bgfactor;
            Shader.SetGlobalVector("_CameraPos", campos);
            Shader.SetGlobalVector("_BackgroundPos", campos / (Splash.Instance != null ? 3f : 8f) + (Splash.Instance != null ? Vector2.up/2f : Vector2.zero));
            Shader.SetGlobalVector("_WorldPos", transform.position);
        }
		Graphics.Blit(src,dest,mat);
	}
}
