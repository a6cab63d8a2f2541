/*
 * Steers a SmoothCam toward a point that follows the player. Each Update adds a decaying explosion
 * wobble, advances levelPoint at the player's horizontal speed while the player lives, then calls
 * Focus to set the target. Recoil and Explode kick the SmoothCam velocity, and Reset snaps
 * everything to a new position.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using System.Linq;
using System;

public class CameraMan : MonoBehaviour
{

    public static float MaxDist = 23;

    public Camera camera
    {
        get
        {
            return GetComponent<Camera>();
        }
    }

    public SmoothCam PID
    {
        get
        {
            return GetComponent<SmoothCam>();
        }
    }

    [NonSerialized]
    public float lockedpoint;

    [NonSerialized]
    public Vector3 levelPoint;

    private Player _player;
    public Player player
    {
        get
        {
            return _player != null ? _player : (_player = Player.Get());
        }
    }

    public bool locked;
    void Awake()
    {
        // Keeps the starting local height, which Focus uses as the vertical target while locked is
        // set.
        lockedpoint = transform.localPosition.y;
    }

    static public CameraMan Get()
    {
        return (CameraMan)FindObjectOfType(typeof(CameraMan));
    }

    public void Recoil(Vector3 direction, float mag)
    {
        float ang = UnityEngine.Random.Range(0, Mathf.PI * 2);
        PID.Velocity += new Vector3(Mathf.Cos(ang), Mathf.Sin(ang)) * mag + direction * 0.2f;
    }

    float time;
    float explode;
    public void Explode(float mag)
    {
        mag *= 0.4f;
        // Only the largest pending explosion counts, so a weaker one during a stronger shake does
        // not shorten it.
        explode = Mathf.Max(mag, explode);

        PID.Velocity += (UnityEngine.Random.value > 0.5f ? Vector3.left : Vector3.right) * mag * 2 + Vector3.up * mag * 2;
    }

    public void Shake(bool gun)
    {
        PID.Shake(gun);
    }

    void Update()
    {
        time += Player.DeltaTime;

        if (player == null)
        {
            return;
        }

        PID.cpos += Vector3.up * explode * 0.5f * Mathf.Sin(time * 4 * 15 * Mathf.PI / 2)
            + Vector3.up * explode * 1.4f * Mathf.Sin(time * 11 * 4 * Mathf.PI / 2)
            + Vector3.right * explode * 1 * Mathf.Cos(time * 5 * 4 * Mathf.PI / 2);
        // Linear decay: an explode of 1.2 fades to zero after 40 updates.
        explode = Mathf.Max(0, explode - 0.03f);

        Vector3 vel = new Vector3(player.hvel, 0, 0);
        if (!player.dead)
        {
            levelPoint += vel * Player.DeltaTime;
        }
        Focus(false);
    }

    public void Reset(Vector3 pos)
    {
        // levelPoint is set before Focus(true), so the forced focus aims at the new position;
        // force also skips the pause check.
        levelPoint = pos;
        explode = 0;
        PID.roundcam();
        Focus(true);
        PID.ResetError();
    }

    public float ActiveBoundary
    {
        get
        {
            return levelPoint.x + 50.666668f - player.ScreenEdge;
        }
    }

    public float BulletBoundary
    {
        get
        {
            // A fixed distance ahead of levelPoint; enemies clamp themselves just left of it.
            return levelPoint.x + MaxDist;
        }
    }

    public AnimationCurve VelocityLeading = new AnimationCurve();

    [NonSerialized]
    public bool endTriggered;

    public Color[] colors = new Color[31];

    float donelevel;
    bool nexted;

    public void Focus(bool force)
    {
        if (!Player.Paused || force || player.dead)
        {
            PID.Floaty = player.LevelEnded && !player.dead;

            float vel = player.vel.y;
            float mask = vel < 0 ? -1 : 1;
            float velocity = vel / player.maxVel;

            float lead = VelocityLeading.Evaluate(Mathf.Abs(velocity)) * mask;

            float heightOffset = PID.VisibleVerticalTiles * camera.aspect / 2;

            bool levelOver = player.LevelEnded && player.frame - player.endFrame > 1.6764706f / Player.NormalDeltaTime;
            // Vertical target: the frozen donelevel once the end delay has passed, else
            // lockedpoint when locked, else the player's height.
            float lvl = levelOver ? donelevel : locked ? lockedpoint : player.transform.position.y;
            levelPoint.y = lvl;
            // Horizontal target: during a level end, the end point, or for a dead player whichever
            // of levelPoint and the end point lies further left; otherwise levelPoint. It is then
            // shifted by half the visible tile count times the aspect ratio.
            PID.Focus = new Vector3((player.LevelEnded ? (player.dead ? Mathf.Min(levelPoint.x, player.EndLevelPoint.x) : player.EndLevelPoint.x) : levelPoint.x) + heightOffset - player.ScreenEdge, lvl);
            if (!levelOver)
            {
                // Tracks the target until levelOver, so it holds the last height from before the
                // delay expired.
                donelevel = PID.Focus.y;
            }
            if (levelOver)
            {
                endTriggered = true;
            }
        }
    }
}
