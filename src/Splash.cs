/*
 * Simulates a water surface as 128 connected springs and follows the camera's left edge, shifting
 * the springs when the view scrolls right. Each Update writes the springs into a 128x1 texture
 * that is published globally as _WaterSplash. Make emits bubbles or splash particles and pushes
 * springs down or up at an impact.
 */
using UnityEngine;

public class Splash : MonoBehaviour
{
    /// <summary>
    /// This is the number of spring points, which is also the texture width.
    /// </summary>
    const int WATER = 128;

    const float K = 0.05f; // K is the spring constant.
    const float bK = 0.01f; // b is the damping constant.
    
    const float DAMPING = 0.98f;

    struct Water
    {
        public float vel;
        public float y;
    }

    Player player;

    public static Splash Instance;

    public ParticleSystem bubbles;
    public ParticleSystem splash;

    Water[] waterpoints;
    Water[] waterbuf;
    Color[] waterpixels;
    Texture2D water;

    float oldEdge;
    int oldwpos;

    // Use this for initialization
    void Start () {
        GetComponent<Renderer>().sortingLayerName = "Water";
        player = Player.Get();
        Shader.SetGlobalFloat("_WaterWidth", transform.localScale.x*WATER/8f);
        Instance = this;
        Init();
    }

    public void Init()
    {
        // left is the world x a little beyond the left edge of the view, from the camera focus
        // minus half the visible width minus 8.
        float left = player.camera.PID.Focus.x - 8 - player.camera.PID.VisibleVerticalTiles * player.camera.camera.aspect / 2;
        oldwpos = Mathf.FloorToInt(left / (transform.localScale.x / WATER));
    }

    void Update()
    {
        float left = player.camera.PID.Focus.x - 8 - player.camera.PID.VisibleVerticalTiles * player.camera.camera.aspect / 2;
        // diff counts the whole cells the view has moved right since the last frame. It is clamped
        // at 0, so moving left never shifts the springs.
        int left2 = Mathf.FloorToInt(left / (transform.localScale.x / WATER));
        float wpos = left % (transform.localScale.x / WATER);
        int diff = Mathf.Max(0,left2 - oldwpos);
        oldwpos+=diff;
        // The object is placed so that the cells stay aligned to world space, and wpos removes the
        // fractional cell.
        transform.position = new Vector3(left + transform.localScale.x / 2f -wpos, 0);
        // The buffers are allocated on the first Update, so Make must not run before it.
        if (water == null)
        {
            water = new Texture2D(WATER, 1, TextureFormat.RGBA32, false,true);
            water.filterMode = FilterMode.Bilinear;
            waterpixels = water.GetPixels();
            waterbuf = new Water[WATER];
            waterpoints = new Water[WATER];
        }
        for (int i = 0; i < waterpixels.Length; i++)
        {
            // Each point is written diff cells to the left, which scrolls the surface with the
            // camera. Points that would fall off the left edge are dropped.
            int p = i - diff;
            if (p >= 0)
            {
                // Neighbors pull the point toward their height, and bK pulls it back to rest. For
                // example, with neighbors at 0.1, self at 0 and velocity 0, vel = 0.2 × 0.05 ×
                // 0.98 = 0.0098 plus noise. The end points use themselves as their outer neighbor.
                waterbuf[p].vel =
                    (waterpoints[i].vel
                    + ((waterpoints[Mathf.Clamp(i - 1, 0, WATER - 1)].y - waterpoints[i].y)
                    + (waterpoints[Mathf.Clamp(i + 1, 0, WATER - 1)].y - waterpoints[i].y)) * K
                    - waterpoints[i].y * bK) * DAMPING + Random.value * 0.002f;
                waterbuf[p].y = waterpoints[i].y + waterbuf[p].vel;
            }
        }
        // The diff cells that scrolled in on the right start flat and still.
        for(int i=Mathf.Max(0, waterpixels.Length - diff); i< waterpixels.Length; i++)
        {
            waterbuf[i].vel = 0;
            waterbuf[i].y = 0;
        }
        
        // The buffers are swapped instead of copied, so waterbuf holds stale data until the next
        // pass overwrites it.
        var temp = waterpoints;
        waterpoints = waterbuf;
        waterbuf = temp;
        for (int i = 0; i < waterpixels.Length; i++)
        {
            // Alpha encodes height around 0.5, and red encodes how agitated the point is.
            waterpixels[i].a = Mathf.Clamp01(waterpoints[i].y + 0.5f);
            waterpixels[i].r = Mathf.Clamp01((Mathf.Abs(waterpoints[i].vel) + Mathf.Abs(waterpoints[i].y)) * 1.5f);
        }
        water.SetPixels(waterpixels);
        water.Apply();
        Shader.SetGlobalTexture("_WaterSplash", water);

    }

    public void Make(float x, float width, Vector2 mag)
    {
        float left = player.camera.PID.Focus.x - 8 - player.camera.PID.VisibleVerticalTiles * player.camera.camera.aspect / 2;
        if (mag.y < 0)
        {
            bubbles.transform.position = new Vector3(x, -0.3f);
            bubbles.startSpeed = Mathf.Clamp(mag.magnitude*15,3,15);
            bubbles.transform.rotation = Quaternion.FromToRotation(Vector3.down, -mag.normalized);
            bubbles.transform.localScale = new Vector3(width, width, width);
            bubbles.Emit(20);
        }
        else
        {
            splash.transform.position = new Vector3(x, 0.3f);
            splash.startSpeed = Mathf.Clamp(mag.magnitude * 30,10,40);
            splash.transform.rotation = Quaternion.Euler(0, 0, 40) * Quaternion.FromToRotation(Vector3.down, -mag.normalized);
            splash.transform.localScale = new Vector3(width, width, width);
            splash.Emit(10);
        }
        // index is the cell under x, and s is how many cells width covers. Those cells, clamped to
        // the array, are set to −mag.y/2 limited to ±0.5, so a downward hit raises the surface.
        int index = Mathf.FloorToInt((x - left) /transform.localScale.x*WATER);
        int s = Mathf.FloorToInt(width / transform.localScale.x * WATER);
        for (int k = 0; k< s; k++)
        {
            waterpoints[Mathf.Clamp(index - s/2 + k,0,WATER-1)].y = -Mathf.Clamp(mag.y,-1,1)/2;
        }
    }
}
