/*
 * Renders the game camera into a low-resolution point-filtered texture that this object's RawImage
 * displays. Update rebuilds that texture when it is missing or lost, when the letterbox override
 * toggles or when the screen size changes. A resolution mismatch first blanks the RawImage and
 * sets rebuild. Update also advances the global shader time and the sprite frame counters.
 */
using UnityEngine;

using UnityEngine.UI;

public class RenderScreen : MonoBehaviour
{
    public Camera cam;
    int width, height;
    int oldresw, oldresh;
    int oldsw, oldsh;
    float t;
    public static bool OverrideLetterbox = false;
    static bool overridden = false;
    bool boxed;
    RenderTexture old;
    bool rebuild = false;
    int flow = 0;

    // Use this for initialization
    void Start ()
    {
        rebuild = true;
        Player play = Player.Get();
        if (play != null)
        {
            cam = play.camera.camera;
        }
        // Letterboxing is read once here, so later changes to SmoothCam.Letterboxed are not picked
        // up.
        boxed = (cam.GetComponent<SmoothCam>() != null && cam.GetComponent<SmoothCam>().Letterboxed);
        oldresw = Screen.width;
        oldresh = Screen.height;
    }
	
	// Update is called once per frame
    void Update ()
    {
        t += Player.NormalDeltaTime;
        Shader.SetGlobalFloat("_RunTime", t);
        Shader.DisableKeyword("REPLACED");
        Shader.EnableKeyword("INDEXED");
        // A texture swapped off the camera is released and destroyed on a later Update, not in the
        // frame it is replaced.
        if(old != null)
        {
            old.Release();
            Destroy(old);
        }
        if (rebuild || cam.targetTexture == null || !cam.targetTexture.IsCreated() || overridden != OverrideLetterbox || oldsw != Screen.width || oldsh != Screen.height)
        {
            rebuild = false;
            Debug.Log("tex: " + cam.targetTexture + " Created? " + (cam.targetTexture != null ? cam.targetTexture.IsCreated().ToString() : string.Empty) + ", width: (" + oldresw + "," + Screen.width + "), height: (" + oldresh + ", " + Screen.height + "), Fullscreen: " + Screen.fullScreen);
            string resolutions = string.Empty;
            foreach (Resolution res in Screen.resolutions)
            {
                resolutions += res + ", ";
            }
            Debug.Log("Resolutions: " + resolutions);
            Debug.Log("Current Resolution: " + Screen.currentResolution);
            bool letterbox = boxed && !OverrideLetterbox;
            overridden = OverrideLetterbox;
            Vector2 offset1 = Vector2.zero;
            Vector2 offset2 = Vector2.zero;
            // Each texture pixel covers PPP screen pixels, and width and height are rounded up to
            // multiples of PPP. For example, at 1920x1080 with PPP 3, width 640 becomes 642 and
            // height stays 360. The image then overflows by 6 pixels, so the anchors spread 3
            // pixels past each side; floor and ceil split odd overflows.
            if (SmoothCam.PixelPerfectReasonable)
            {
                int PPP = SmoothCam.PPP;
                width = Screen.width/PPP;
                height = Screen.height/PPP;
                while (height % PPP != 0)
                {
                    height++;
                }
                while (width % PPP != 0)
                {
                    width++;
                }
                offset1 = new Vector2(Mathf.Floor((width*(float)PPP - Screen.width)/2.0f)/Screen.width,
                    Mathf.Floor((height*(float)PPP - Screen.height)/2.0f)/Screen.height);
                    offset2 = new Vector2(Mathf.Ceil((width * (float)PPP - Screen.width) / 2.0f) / Screen.width,
                    Mathf.Ceil((height * (float)PPP - Screen.height) / 2.0f) / Screen.height);
            }
            else
            {
                // Without pixel-perfect scaling, the height is fixed at 320 and the width follows
                // the screen aspect. At 1920x1080 this gives floor(568.9) = 568.
                height = 320;
                width = Mathf.FloorToInt(height / (float)Screen.height * Screen.width);
            }
            // diff is the fraction of the screen cropped at top and bottom when a 320-row texture
            // stands in for height rows. For example, at height 360 it is (1 − 320/360)/2 ≈ 0.056.
            float diff = letterbox ? (1 - 320f / height)/ 2 : 0;
            oldsw = Screen.width;
            oldsh = Screen.height;
            RenderTexture tex = new RenderTexture(width, letterbox ? 320 : height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
            tex.useMipMap = false;
            tex.anisoLevel = 1;
            tex.generateMips = false;
            tex.filterMode = FilterMode.Point;
            tex.antiAliasing = 1;
            tex.Create();
            // The current target is kept so it can be released on a later Update, after the camera
            // has switched to tex.
            if (cam.targetTexture != null)
            {
                old = cam.targetTexture;
            }
            Debug.Log("Using texture: " + tex.width + ", " + tex.height + " with offsets " + offset1 + ", " + offset2);
            cam.targetTexture = tex;
            RawImage rim = GetComponent<RawImage>();
            rim.texture = tex;
            rim.rectTransform.anchorMin = new Vector2(0f, diff) - offset1;
            rim.rectTransform.anchorMax = new Vector2(1f, 1f - diff) + offset2;
            Canvas.ForceUpdateCanvases();
           }
        // This also fires in fullscreen whenever the size differs from the Settings window size.
        // The RawImage is blanked and rebuild is set, so the next Update builds a texture for the
        // new size.
        if (oldresw != Screen.width || oldresh != Screen.height || (Screen.fullScreen && (Screen.width != Settings.WindowWidth || Screen.height != Settings.WindowHeight)))
        {
            Debug.Log("Resolution Change");
            oldresw = Screen.width;
            oldresh = Screen.height;
            Screen.SetResolution(Screen.fullScreen ? Settings.WindowWidth : Screen.width, Screen.fullScreen ? Settings.WindowHeight : Screen.height, Screen.fullScreen, 60);
            RawImage rim = GetComponent<RawImage>();
            rim.texture = null;
            rim.rectTransform.anchorMax = rim.rectTransform.anchorMin = Vector2.zero;
            rebuild = true;
        }
        flow++;
        // flow counts Update calls. _XFrame and _YFrame step through an 8x8 grid every call, with
        // the row flipped. _XBack and _YBack step at one fifth of that rate. For example, at flow
        // = 13 this gives cell (5,6) and background cell (2,7).
        Shader.SetGlobalFloat("_XFrame", flow % 8);
        Shader.SetGlobalFloat("_YFrame", (7-((flow/8) % 8)));
        Shader.SetGlobalFloat("_XBack", (flow/5) % 8);
        Shader.SetGlobalFloat("_YBack", (7 - (flow /8/5)% 8));
        Shader.SetGlobalFloat("_ScreenRatio", Camera.main.aspect);
    }
}
