/*
 * A camera follower that chases Focus with a PID controller, or with SmoothDamp when Floaty, then
 * snaps to a 1/16-unit grid. Each frame roundcam sets the distance so one world unit spans 16
 * screen pixels vertically, and publishes PPP to shaders. Shake adds vertical jitter, flyaway pins
 * the camera above the first checkpoint, and the horizontal pixel step of each frame sets
 * player.Offset.
 */
using UnityEngine;
 
 
public class SmoothCam : MonoBehaviour
{
    
    private Plane tilePlane = new Plane(new Vector3(0f,0f,1f),0);
    public Camera camera {get{ return GetComponent<Camera>(); }}
    
    public Vector3 CameraSize()
    {
        // Rays through the bottom-left and top-right viewport corners meet the z = 0 plane; their
        // difference is the visible width and height there.
        Ray camRay = camera.ViewportPointToRay(Vector3.zero);
        Ray tileRay = camera.ViewportPointToRay(Vector3.one);
        float rayDistance;
        tilePlane.Raycast(camRay, out rayDistance);
        Vector3 one = camRay.GetPoint(rayDistance);
        tilePlane.Raycast(tileRay, out rayDistance);
        Vector3 two = tileRay.GetPoint(rayDistance);
        return two - one;
    }
    
    [System.NonSerialized]
    public Vector3 Focus;
    
    [System.NonSerialized]
    public bool Floaty;
    public bool threeD = false;
    [System.NonSerialized]
    public Vector3 Velocity;
    Vector3 errSum = Vector3.zero, lastErr = Vector2.zero;

    float pidScale = 0.17f;
    public float kp = 50f, ki = 1f, kd = 200f;
    void Start()
    {
        Focus = new Vector3(transform.localPosition.x, transform.localPosition.y, threeD ?  transform.localPosition.z : 0);
        cpos = transform.localPosition;
        roundcam();
    }
    
    /// <summary>
    /// BeyondScreen sits MinVisibleTiles right of focus; OnScreen sits two thirds of that, about
    /// 12.67 tiles, right of focus.
    /// </summary>
    public float BeyondScreen {get{return Focus.x + MinVisibleTiles;}}
    public float OnScreen {get{return Focus.x + MinVisibleTiles * 2 / 3f;}}
    
    public const int MinVisibleTiles = 19;
    
    static float proj = 1;
    public static int DefaultHeight = 20;
    public void roundcam()
    {
        // At distance vertical / 2 / tan(fov/2), the view height at z = 0 equals vertical. For
        // example, 1080 pixels and a 60° field give 67.5 units at z ≈ -58.46. This overwrites
        // cpos.z on every call.
        proj = Mathf.Tan(camera.fieldOfView / 180f * Mathf.PI / 2f);
        Shader.SetGlobalFloat("_ppp", PPP);
		var vertical = Camera.main.pixelHeight / 16f;
        VisibleVerticalTiles = vertical;
        cpos.z = -vertical/2f/proj;
    }
    /// <summary>
    /// Screen.height / 16 is integer division: 1080 gives 67 / 19, so 3, and 720 gives 2. 1536 is
    /// fixed at 4 instead of 5, and the result never drops below 1.
    /// </summary>
    public static int PPP {get {return Screen.height == 1536 ? 4 : Mathf.Max(1, Mathf.FloorToInt(Screen.height/16/19f)); }}
    /// <summary>
    /// True on an iPhone with a 4:3 screen, or when height divided by the general scale is less
    /// than 304 + 64. For example, 1080 / 3 = 360 passes, while 900 / 2 = 450 fails.
    /// </summary>
    public static bool PixelPerfectReasonable {get {
		return Application.platform == RuntimePlatform.IPhonePlayer && Mathf.Abs((float)Screen.width/Screen.height-1280f/960)<0.01f
        || Screen.height / Mathf.Max(1, Mathf.FloorToInt(Screen.height/16/19f)) - 304 < 64;
    }}
    
    [System.NonSerialized]
    public Vector3 cpos;
    Vector3 oldpos;
    int oldOff;
    
    public bool Letterboxed;
    
    static public float endtime = 0.5f;
    
    
    int stime;
    bool Gun;

	[System.NonSerialized]
	public float VisibleVerticalTiles;
    public void Shake(bool gun)
    {
        Gun = gun;
        stime++;
    }
    
    Player _player;
    public Player player {get{
        if(_player != null) return _player;
        return _player = Player.Get();
    }}
    
    /// <summary>
    /// Matches Velocity to the player's horizontal speed, clears both PID memories and snaps to the
    /// floored Focus.
    /// </summary>
    public void ResetError()
    {
        Velocity = Vector3.right * player.hvel;
        errSum = lastErr = Vector3.zero;
        transform.position = (cpos = vfloor(Focus));
    }
    
    static public bool flyaway = false;
    /// <summary>
    /// Floors x and y to multiples of 1/16 and leaves z unchanged: 1.07 becomes 1.0625, and -0.01
    /// becomes -0.0625.
    /// </summary>
    public static Vector3 vfloor(Vector3 vec)
    {
        float SIZE = 16;
        vec.x = Mathf.Floor(vec.x * SIZE) / (SIZE);
        vec.y = Mathf.Floor(vec.y * SIZE) / (SIZE);
        return vec;
    }
    
    /// <summary>
    /// Gives 1, 0, -1, 0 for frames 0–3 and then repeats, so each Shake moves y by 1/8, 0, -1/8, 0.
    /// </summary>
    int Triangle(int frame)
    {
        return Mathf.Abs(frame % 4-2)-1;
    }
    
    void Update()
    {
        if(Player.Paused && !player.dead) return;
        if(player.frozen && !player.dead) return;
        roundcam();
        
        {
            // PID controller
            var err = Focus - cpos;
            // errSum grows on every pass, Floaty ones included; lastErr is updated only in the PID
            // branch.
            errSum += err;
            var dErr = err - lastErr;
            Vector3 u = kp * err + ki * errSum + kd * dErr;
            u *= pidScale;
            if(!threeD) u.z = 0;
            if(Floaty && !player.dead)
            {
                var zed = cpos.z;
                // Smooth time is endtime and max speed is 1000; z is put back so the distance set
                // by roundcam stays.
                cpos = Vector3.SmoothDamp(cpos, Focus, ref Velocity, endtime, 1000, Player.DeltaTime);
                cpos.z = zed;
            }
            else
            {
                // u is added to Velocity, so the PID output acts as an acceleration; while dead,
                // the position is integrated with the normal time step.
                Velocity += u;
                lastErr = err;
                cpos += Velocity * (player.dead ? Player.NormalDeltaTime : Player.DeltaTime);
            }
        }
        
        
        oldpos = transform.localPosition;
        if(flyaway)
        {
            // Vector3.up / (1/32 / 9) places the camera 288 units up when Splash.Instance exists,
            // or 256 otherwise.
            transform.localPosition = player.checkpoints[0].transform.position + Vector3.up / (1/32f / (Splash.Instance != null ? 9 : 8));
        }
        else
            transform.localPosition = vfloor(cpos + Vector3.up * (Gun ? (Triangle(stime) / 8f) : 0));
        // This frame's move in 1/16 steps. When it changes outside Floaty, Offset becomes true if
        // the move grew and false if it shrank; e.g. 2 then 1 gives false.
        int offset = Mathf.FloorToInt((transform.localPosition - oldpos).x * 16);
        if(offset != oldOff && !Floaty)
        {
            if(offset < oldOff)
            {
                player.Offset = false;
            }
            else
            {
                player.Offset = true;
            }
        }
        oldOff = offset;
        
    }
}
