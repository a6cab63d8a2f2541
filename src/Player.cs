/*
 * Runs the player character of a sideways-scrolling runner and is meant to be extended by one
 * subclass per gun. Init builds the input bindings, the shot sound pool, the pause menu and the
 * sorted checkpoint and palette lists, then calls Place to spawn. Each Update handles pausing and
 * palette animation, then calls KeepPace, GunLoop and Move to advance the player, and tracks which
 * checkpoints have been passed to bank coins and finish the level. Die freezes time and ResetLevel
 * then replays the recorded trail backwards before calling Place again. LateUpdate layers screen
 * effects onto ColorPalette and applies them once per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Zios;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using I2.Loc;
using UnityEngine.Analytics;
using InControl;
using GooglePlayGames;
using UnityEngine.Audio;
using Misc = I2.Loc.ScriptLocalization.Misc;

/// <summary>
/// At most one subclass stays enabled: OnEnable switches off any instance whose GunName differs
/// from the static CurrentGun and registers the matching one as the instance that Get returns.
/// </summary>
public abstract class Player : Rollider {
	
	public AudioSource jumpsound;
	public AudioSource portalhum;

	/// <summary>
	/// These totals are added to only in Trial mode, when the next level is triggered, and they
	/// feed the running trial score at the end of a level.
	/// </summary>
	public static int TotalDeaths;
	public static int TotalCoins;
	
	public Transform flipper;
	
	protected int lastBullet;
	/// <summary>
	/// Emits one hand-built particle instead of a burst. The spawn point is nudged by two frames of
	/// the current vertical velocity; for example, vel.y 30 at DeltaTime 1/60 moves it 1 unit up,
	/// so the shot doesn't appear behind a fast-moving player. Underwater (flip), the downward
	/// gun's vertical velocity is mirrored.
	/// </summary>
	protected void Fire(ParticleSystem sys) {
		ParticleSystem.Particle p = new ParticleSystem.Particle();
		p.position = sys.transform.position + Vector3.up*vel.y*DeltaTime*2;
		p.color = Color.white;
		p.velocity = sys.transform.rotation * Vector3.up * bulletSys.startSpeed;
		if (flip && sys == downBulletSys) {
			Vector3 v3 = p.velocity;
			v3.y *= -1;
			p.velocity = v3;
		}
		p.size = sys.startSize;
		p.startLifetime = sys.startLifetime;
		p.lifetime = p.startLifetime;
		// Each shot takes the next value of a running counter as its seed, so consecutive
		// particles differ.
		p.randomSeed = rand++;
		sys.Emit(p);
    }
    
    protected void makeCasing() {
    	shellSys.Emit(1);
    }
    
	public const float regulargravity = 1.5f;

	[NonSerialized]
    public float gravity = regulargravity;
	public Animator animator;
	
	/// <summary>
	/// The getter reads the sprite's x offset in sixteenths of a unit and is true only at exactly
	/// one sixteenth (0.0625 × 16 = 1). The setter also sets the global _Jitter shader value so
	/// shaders follow the same state.
	/// </summary>
	public bool Offset {
		get {
			return Mathf.FloorToInt(spriterenderer.transform.localPosition.x * 16) == 1;
		}
		set {
			Vector3 offset = Vector3.right * ( value ? 0.0625f : 0);
			spriterenderer.transform.localPosition = offset;

			Shader.SetGlobalFloat("_Jitter", value ? 1.0f : 0);
		}
	}
    
    public static bool Paused { get; set; }

	/// <summary>
	/// Losing focus requests a pause, except in the editor. The AllVolume mixer value is set to -81
	/// while unfocused and back to 0 on return.
	/// </summary>
	void OnApplicationFocus(bool focusStatus) {
		
		if (!focusStatus && !Application.isEditor) {
			pauseRequest = true;
		}
		
		mixer.SetFloat("AllVolume", (focusStatus ? 0 : -81));
    }

    /// <summary>
    /// Does the same as the focus handler but with the flag inverted: true here means the app is
    /// going to the background.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
		
		if (pauseStatus && !Application.isEditor) {
			pauseRequest = true;
		}
		
		mixer.SetFloat("AllVolume", (pauseStatus ? -81 : 0));
    }

    CameraMan _man;
	/// <summary>
	/// Caches CameraMan.Get() on first use; while that call returns null, each access asks again.
	/// </summary>
	public CameraMan camera { get { 
			if (_man != null) return _man;
			return _man = CameraMan.Get();
		}}

	public static Player Get() {
		return instance;
	}
	
	public float waterTimeScale = 0.6f;
	
	protected float horizontalMod = .5f;
	protected float yfriction = 0.0013f;
	
	/// <summary>
	/// OnEnable compares this name with each subclass's GunName to decide which player object
	/// survives.
	/// </summary>
	public static string CurrentGun = "Minigun";
	
	public abstract string GunName { get; }
	
	public Transform WaterLevel;
	
	/// <summary>
	/// The simulation always steps by a fixed 1/60 s rather than the real frame time. DeltaTime is
	/// set to 0 during pauses, the death hold and the end of a world, so every motion term
	/// multiplied by it stops.
	/// </summary>
	public static float NormalDeltaTime = 1 / 60f;
	public static float DeltaTime = NormalDeltaTime;
	
	void OnEnable() {
		if (CurrentGun != GunName) {
			gameObject.SetActive(false);
			return;
		}
		instance = this;
	}
	
	/// <summary>
	/// Every particle hit and every 2D physics contact calls Die. Die itself ignores the call while
	/// already dead, frozen, or after the level has ended.
	/// </summary>
	void OnParticleCollision(GameObject other) {
		Die();
	}

	void OnCollisionEnter2D(Collision2D other) {
		Die();
	}

	/// <summary>
	/// Saves the serialized bindings under BINDINGS in PlayerPrefs, then repeats the
	/// Runput.SetShifts call that Init makes after loading them.
	/// </summary>
	public void SaveBindings() {
		PlayerPrefs.SetString(BINDINGS, bindings.Save());
		Runput.SetShifts();
	}
	
	public ParticleSystem warpEnergy;
	public ParticleSystem electricity;
	
	[NonSerialized]
	public Talky talky;
	public BasicLevelSelect levelselect;
	
	public Collider2D Shootbox;
	public Collider2D DownShootBox;
	
	[NonSerialized]
	public int ShootClock;
	[NonSerialized]
	public int DownShootClock;
	/// <summary>
	/// Size of the shots pool: Init keeps the serialized shootsound at index 0 and clones it into
	/// the remaining slots.
	/// </summary>
	public const int shootsounds = 5;
    public AudioSource shootsound;

	/// <summary>
	/// Set by losing focus, by the app going to the background, or by Pause. Update turns it into
	/// Paused only once no dialogue is running (talky state None) and no notification is showing.
	/// </summary>
	public static bool pauseRequest;
	
	/// <summary>
	/// Trail of player positions used by the death replay. Update appends a point whenever the
	/// player is more than √5 (about 2.24) units from the last one, and checkframe indexes the
	/// newest entry.
	/// </summary>
	Vector3[] points = new Vector3[10000];
	
	public int FlashIndex = 2;
	/// <summary>
	/// Set to 1 when a checkpoint is reached; Update lowers it by 1/30 per frame, so the orange
	/// tint fades over 30 frames.
	/// </summary>
	[NonSerialized]
	public float FlashAmmount;

	[NonSerialized]
	public int Score;
	
	[NonSerialized]
	public int RealScore = -1;
	
	public AudioSource WaterIn;
	public AudioSource WaterOut;

	/// <summary>
	/// Number of warp particles emitted each time Move wraps the player vertically.
	/// </summary>
	public int WarpCount = 1;
	public ParticleSystem shellSys;
	public ParticleSystem bulletSys;
	public ParticleSystem downBulletSys;
	public ParticleSystem warp;
	public ParticleSystem flash;
	public ParticleSystem blood1;
	public ParticleSystem blood2;
    public ParticleSystem death;
	public ParticleSystem trail;
	public AudioSource trailSound;
	public ParticleSystem sparks;
	public ParticleSystem kick;
    public AudioSource deathsound;
	public AudioSource deathend;
    public GameObject pauseprefab;
    public GameObject mobilepauseprefab;
	
	[NonSerialized]
	public Tally score;
	
	[NonSerialized]
	public float maxVel = 40;
    protected float maxHVel = 20;
	
	[NonSerialized]
    public List<POI> checkpoints = new List<POI>();
	/// <summary>
	/// Taken from the sorted POI list before the non-checkpoints are removed, so a palette marker
	/// need not be a checkpoint.
	/// </summary>
	protected List<POI> palettes = new List<POI>();
	
	Vector3 smax;
	
	[NonSerialized]
	public Vector3 vel;
	
	[NonSerialized]
	public float hvel = SPEED;

	public AudioMixer mixer;

	[NonSerialized]
	public Vector3 Center;

	public Transform Centerer;

	[NonSerialized]
	public bool onlyshoot;
	/// <summary>
	/// Per-attempt flags and counters checked for achievements when a level is completed; Place
	/// resets them.
	/// </summary>
	public static bool SawDislodged;
	public static bool ShipKilled;
	public static int TurretsKilled;

	/// <summary>
	/// Place starts FarSaw at float.MinValue and GoalPost at float.MaxValue, so the GOAL test
	/// FarSaw &gt; GoalPost fails until both values are changed.
	/// </summary>
	public static float FarSaw;
	public static float GoalPost;

	#pragma warning disable
    [NonSerialized]
	public float StartTime;
    public static bool gamepad = false;
	#pragma warning restore

	#region SPEED
	public const float SPEED = 17;
	#endregion
	
	public SpriteRenderer spriterenderer;
	
	protected AudioSource[] shots = new AudioSource[shootsounds];
	protected int curshot = 0;
	protected float shotpitch = 1;
	
	/// <summary>
	/// Offset from the transform to the collider's centre, measured once in Init. Move adds its y
	/// part when measuring distance from the camera's level point.
	/// </summary>
	protected Vector3 centerOffset;
	
	Text Notification;
	RectTransform NotificationBox;

	[NonSerialized]
	public RunActions bindings;
	public const string BINDINGS = "ControlBindings";
	
	bool vsyncoverride;

	/// <summary>
	/// Per-frame hook for subclasses. Update calls it after KeepPace has set vel.x and before drag
	/// and Move are applied.
	/// </summary>
	protected virtual void GunLoop() {}
	
	protected override void Init() {
		// On mobile, in Lunar scenes wider than an aspect ratio of 1.4433334, the edge grows from
		// 5 to 7. That moves the death line from 8 to 10 units behind the camera point, since
		// KeepPace subtracts ScreenEdge + DeathOffset (3).
		if (Application.isMobilePlatform && 
			SceneManager.GetActiveScene().name.Contains("Lunar/") && 
			(float)Screen.width / Screen.height > 1.4433334f) {
			ScreenEdge = 7;
		} else {
			ScreenEdge = 5;
		}
		vsyncoverride = Settings.VSyncOverride;
		
		Instantiate(Resources.Load("AllObjects"));

		// A zero local position is the same as Offset being false.
		spriterenderer.transform.localPosition = Vector3.zero;

		centerOffset = collider2D.bounds.center - transform.position;

		shots[0] = shootsound;

		// Clones the shot source so several shot sounds can play at once without cutting each
		// other off.
		for (int i = 1; i < shootsounds; i++) {
			GameObject go = Instantiate(shootsound.gameObject);
			go.transform.SetParent(transform, false);
			shots[i] = go.GetComponent<AudioSource>();
		}

		// Any change of active input device sets gamepad to true; nothing here sets it back to
		// false.
		InputManager.OnActiveDeviceChanged += d => gamepad = true;

		StartTime = Time.time;

		instance = this;

		talky = FindObjectOfType<Talky>();

		var inControl = InControlManager.Instance;

		bindings = new RunActions();

		// Runs during rebinding. Pause and system keys (Escape, Start, Options, Menu, Command,
		// Home) are refused: listening stops and false rejects the binding. A keyboard key first
		// clears the action's bindings and is then accepted, so it replaces the old key. A device
		// button pressed for Gun, Jump or Restart is instead stored on the matching Alt action and
		// saved, while the listened action itself stays unchanged. This keeps primary actions on
		// the keyboard and Alt actions on controllers.
		bindings.ListenOptions.OnBindingFound = (action, binding) => {
			if (binding == new KeyBindingSource(Key.Escape)
				|| binding == new DeviceBindingSource(InputControlType.Start)
				|| binding == new DeviceBindingSource(InputControlType.Options)
				|| binding == new DeviceBindingSource(InputControlType.Menu)
				|| binding == new KeyBindingSource(Key.Command)
				|| binding == new KeyBindingSource(Key.LeftCommand)
				|| binding == new KeyBindingSource(Key.RightCommand)
				|| binding == new KeyBindingSource(Key.Home)
			    ) {
				action.StopListeningForBinding();
				return false;
			}

			if (binding.DeviceName == "Keyboard") {
				action.ClearBindings();
				return true;
			}

			if (action == bindings.Gun) {
				bindings.AltGun.ClearBindings();
				bindings.AltGun.AddBinding(binding);
				SaveBindings();
			}
			if (action == bindings.Jump) {
				bindings.AltJump.ClearBindings();
				bindings.AltJump.AddBinding(binding);
				SaveBindings();
			}
			if (action == bindings.Restart) {
				bindings.AltRestart.ClearBindings();
				bindings.AltRestart.AddBinding(binding);
				SaveBindings();
			}

			action.StopListeningForBinding();
			return false;	
		};

		bindings.ListenOptions.IncludeModifiersAsFirstClassKeys = true;
		bindings.ListenOptions.MaxAllowedBindings = 1;
		bindings.ListenOptions.IncludeMouseButtons = true;
		bindings.ListenOptions.AllowDuplicateBindingsPerSet = true;
		bindings.ListenOptions.OnBindingAdded = (action, b) => SaveBindings();

		// Keyboard defaults go on the primary actions and controller defaults on the Alt actions.
		// Any saved bindings then replace them.
		bindings.Jump.AddDefaultBinding(Key.LeftShift);
		bindings.AltJump.AddDefaultBinding(InputControlType.LeftBumper);

		bindings.Gun.AddDefaultBinding(Key.RightShift);
		bindings.AltGun.AddDefaultBinding(InputControlType.RightBumper);

		bindings.Restart.AddDefaultBinding(Key.Space);
		bindings.AltRestart.AddDefaultBinding(InputControlType.Action4);

		if (PlayerPrefs.HasKey(BINDINGS)) {
			bindings.Load(PlayerPrefs.GetString(BINDINGS));
		}

		Runput.SetShifts();

		if (camera.locked) {
			portalhum.Play();
		}

		// If the scene has no Talky, one is built from the prefab and kept alive across scene
		// loads.
		if (talky == null) {
			talky = Instantiate(m.talkyprefab).GetComponentInChildren<Talky>();
			DontDestroyOnLoad(talky.gameObject);
		}

		levelselect = Instantiate(MenuCam.Mobile ? mobilepauseprefab : pauseprefab).GetComponentInChildren<BasicLevelSelect>();
		levelselect.BuildMenu();

		score = FindObjectOfType<Tally>();

		Notification = score.WorldMessage;
		// NotificationStuff animates this box. Trial mode uses the score tally's trial box; other
		// modes use the parent of the world message text.
		NotificationBox = (MenuCam.Mode == GameMode.Trial ? score.TrialBox.transform : Notification.transform.parent.transform) as RectTransform;

		lastInput = Time.time;

		var GotchaShader = Shader.Find("Sprites/RunGun");

		// Matches the fixed 1/60 DeltaTime that the movement code assumes.
		Application.targetFrameRate = 60;

		m.SetInitialState(talky.Current);

		m.UpdateChunks();

		// Nightmare-only POIs count only in Nightmare mode, Baby POIs in every other mode, and
		// unflagged POIs always.
		checkpoints.AddRange(
			from c in FindObjectsOfType<POI>()
			where (c.Nightmare && MenuCam.Mode == GameMode.Nightmare) 
			|| (c.Baby && MenuCam.Mode != GameMode.Nightmare) 
			|| (!c.Baby && !c.Nightmare) 
			select c
		);

		// Remove duplicates
		var hash = new HashSet<POI>(checkpoints);
		// The HashSet drops the original order, which is why the list is sorted by x right after.
		checkpoints = hash.ToList();

		checkpoints.Sort((a, b) => {
			return a.transform.position.x.CompareTo(b.transform.position.x);
		});

		palettes = checkpoints.Where(c => c.Palette != null).ToList();

		checkpoints.RemoveAll(p => !p.Checkpoint);

		// If several checkpoints set OverrideStart, the last one in x order wins, and both the
		// player and the camera start there.
		for (var i = 0; i < checkpoints.Count; i++) {
			if (checkpoints[i].OverrideStart) {
				playerCheck = activeCheck = i;
			}
		}

		Place();
	}

	/// <summary>
	/// Resets per-attempt state and puts the player on the current checkpoint. It runs once from
	/// Init and again at the end of every death replay.
	/// </summary>
	public void Place() {

		SawDislodged = false;
		ShipKilled = false;
		onlyshoot = true;
		FarSaw = float.MinValue;
		GoalPost = float.MaxValue;

		TurretsKilled = 0;
		
		ParticleCollision.pitch = 1;
		ParticleCollision.finalCoin = false;
		
		ShootClock = 0;
		DownShootClock = 0;
		
		// The checkpoint marks where the Centerer child should stand, so the offset is removed to
		// place the transform. With no checkpoints, adding and removing the offset leaves the
		// position as it was.
		Vector3 offset = Centerer.localPosition;
		Vector3 pos = transform.position + offset;
		if (checkpoints.Count > 0) {
			pos = checkpoints[playerCheck].transform.position;
			pos.z = 0;
		}
		pos -= offset;
		transform.position = pos;
		oldpos = pos;

		camera.Reset(pos);
		
		// Rewinds the trail to the frame recorded at the last banked checkpoint and writes the
		// spawn point there, so the next death replay ends at this position.
		checkframe = lastcheckframe;
		points[0] = pos;

		frame = 0;
		
		vel = Vector3.zero;
		
		Center = transform.position;

		// Respawns every Spawner in the scene on each placement.
		var spawners = FindObjectsOfType<Spawner>();
		foreach (Spawner s in spawners) {
			s.Spawn();
		}
		
		if (Splash.Instance != null) Splash.Instance.Init();
	}
	
	/// <summary>
	/// Index of the last checkpoint the player has passed. Update caps it at activeCheck, and Die
	/// and Place use it as the respawn point.
	/// </summary>
	int playerCheck;
	
	public bool frozen;
	
	protected bool ramp = false;
	
	/// <summary>
	/// True only in scenes with a Splash (water) and below y = -1.5. It flips which slopes count as
	/// ground and which direction counts as falling in Move.
	/// </summary>
	public bool flip { get { return Splash.Instance != null && transform.position.y < -1.5f; } }
	
	uint rand = 0;

	/// <summary>
	/// Position at the end of the previous Move. A change of sign in y against it detects crossing
	/// the water surface at y = 0.
	/// </summary>
	Vector3 oldpos;
	
	/// <summary>
	/// Moves the player one step with tile collision. It predicts the next position, lets slopes
	/// bend it, falls back to moving one axis at a time when still blocked, kills on death tiles,
	/// and then plays the wrap and water effects.
	/// </summary>
	protected void Move() {
		
		bool onScreen = false;
		bool onScreenShiftedUp = false;
		
		bool locked = camera.locked;
		bool flip = this.flip;

		TileType[] LAYERTYPES = m.palette.types;
		
		Vector3 next = transform.position + vel * DeltaTime;
		Vector3 now = transform.position;
		
		// While the camera is locked, vertical space wraps at 11 units (22/2 in integer division)
		// from the camera's level point. For example, with the level point at 0 and next.y at
		// 11.5, both now and next move down 22 and the player comes back in at -10.5.
		int screenHeight = 22;
		
		if (locked && (next.y + centerOffset.y - camera.levelPoint.y) > screenHeight/2) {
			next -= Vector3.up * screenHeight;
			now -= Vector3.up * screenHeight;
			onScreen = true;
			onScreenShiftedUp = true;
		} else if (locked && (next.y + centerOffset.y - camera.levelPoint.y) < -screenHeight/2) {
			next += Vector3.up * screenHeight;
			now += Vector3.up * screenHeight;
			onScreen = true;
		}
		
		int check = 0;
		
		// check collects tile flags across calls, including Death; colliding is the tile mask at
		// the tested position.
		int colliding = Collide(next, int.MinValue, ref check);
		Vector3 lastpos = transform.position;
		Vector3 lastvel = vel;
		
		ground = false;
		ramp = false;
		
		// Slopes replace the vertical move with ±dx. For example, at hvel 17 one step is about
		// 0.283 in x, so SlopeA raises y by 0.283. Slopes A and C count as ground when not
		// flipped, and B and D when flipped. Vertical speed is clamped so the player can't move
		// against the slope.
		if (colliding > 1 && (check & TileType.Death) == 0) {
			if ((colliding & TileType.SlopeA) != 0) {
				// SlopeRight
				float n = (next.x - now.x);
				next.y = now.y + n;
				vel.y = Mathf.Max(0, vel.y);
				ramp = !flip;
				ground = !flip;
			} else if ((colliding & TileType.SlopeB) != 0) {
				// SlopeLeft
				float n = -(next.x - now.x);
				next.y = now.y + n;
				vel.y = Mathf.Min(0, vel.y);
				ramp = flip;
				ground = flip;
			} else if ((colliding & TileType.SlopeC) != 0) {
				// HardSlopeRight
				float n = -(next.x - now.x);
				next.y = now.y + n;
				ramp = !flip;
				ground = !flip;
				vel.y = Mathf.Max(vel.y, -vel.x);
			} else if ((colliding & TileType.SlopeD) != 0) {
				// HardSlopeLeft
				float n = next.x - now.x;
				next.y = now.y + n;
				vel.y = Mathf.Min(vel.y, vel.x);
				ramp = flip;
				ground = flip;
			}
			
			// The slope may have pushed the point past a wrap edge, so it is wrapped again before
			// the new position is retested.
			if (locked && (next.y + centerOffset.y - camera.levelPoint.y) > screenHeight/2) {
				next -= Vector3.up * screenHeight;
				onScreen = true;
				onScreenShiftedUp = true;
			} else if (locked && (next.y + centerOffset.y - camera.levelPoint.y) < -screenHeight/2) {
				next += Vector3.up * screenHeight;
				onScreen = true;
			}
			
			colliding = Collide(next, 0, ref check);
		}
		
		// Still blocked: go back to the pre-slope velocity and try, in order, keeping the x move,
		// keeping the y move, and staying in place. Landing counts as ground only when the blocked
		// motion was downward, or upward when flipped.
		if (colliding != 0 && (check & TileType.Death) == 0) {
			
			vel = lastvel;
			next = transform.position + vel * DeltaTime;
			now = transform.position;
			
			if (locked && (next.y + centerOffset.y - camera.levelPoint.y) > screenHeight/2) {
				now -= Vector3.up * screenHeight;
				next -= Vector3.up * screenHeight;
				onScreen = true;
				onScreenShiftedUp = true;
			} else if (locked && (next.y + centerOffset.y - camera.levelPoint.y) < -screenHeight/2) {
				now += Vector3.up * screenHeight;
				next += Vector3.up * screenHeight;
				onScreen = true;
			}
			
			if (Collide(new Vector3(next.x, lastpos.y), 0, ref check) == 0) {
				if ((next.y < now.y) == !flip) {
					ground = true;
				}
				next.y = lastpos.y;
				vel.y = 0;
			} else if (Collide(new Vector3(lastpos.x, next.y), 0, ref check) == 0) {
				next.x = lastpos.x;
				vel.x = 0;
			} else if (Collide(lastpos, 0, ref check) == 0) {
				if ((next.y < now.y) == !flip) {
					ground = true;
				}
				next = lastpos;
				vel = Vector3.zero;
			}
		}

		// On a death tile the position is still applied after Die, so the player visibly stops at
		// the fatal tile.
		if ((check & TileType.Death) != 0) {
			Die();
			transform.position = next;
		}

		if (vel.y > maxVel) {
			vel = new Vector2(vel.x, maxVel);
		}
		if (vel.y < -maxVel) {
			vel = new Vector2(vel.x, -maxVel);
		}
		
		transform.position = next;

		float offColX = Mathf.Abs(next.y + centerOffset.y - camera.levelPoint.y);

		// Fades from 1 to 0 across the last 3 units before the wrap edge. For example, an offset
		// of 9.5 gives (11 - 9.5) / 3 = 0.5; offsets of 8 or less give 1. The value drives
		// electricity emission and sprite flicker.
		corporeal = (locked ? Mathf.Clamp01((screenHeight / 2 - offColX) / 3) : 1);
		
		// The wrap effects are skipped during dialogue and notifications. Otherwise each wrap
		// refills EnergyBlobRate to 1.
		if (onScreen && talky.State == Talky.TalkyState.None && !Notifying) {
			warp.Emit(WarpCount);
			EnergyBlobRate = 1;
			if (onScreenShiftedUp) {
				UpWarp.Play();
			} else {
				DownWarp.Play();
			}
		}
		
		// Mathf.Sign returns 1 for zero, so y = 0 counts as above water. When diving, the player
		// is given at least 5 units per second of downward speed.
		if (Splash.Instance != null && Mathf.Sign(oldpos.y) != Mathf.Sign(next.y)) {
			Splash.Instance.Make(next.x+.7f, 1.5f, vel/maxVel*1.5f);
			if (next.y > 0) {
				Drip.time = 0;
				Drip.Play();
			}
			else {
				if (vel.y > -5) vel.y = -5;
				Drip.Stop();
			}
		}
		
		if (Mathf.Sign(oldpos.y) > Mathf.Sign(next.y) && talky.State == Talky.TalkyState.None) {
			// The volume follows the vertical speed but never drops below 0.5. For example, vel.y
			// -30 with maxVel 40 gives 0.75.
			WaterIn.volume = Mathf.Max(.5f, Mathf.Abs(vel.y/maxVel));
			WaterIn.Play();
		} else if (Mathf.Sign(oldpos.y) < Mathf.Sign(next.y) && talky.State == Talky.TalkyState.None) {
			WaterOut.volume = Mathf.Max(.5f, Mathf.Abs(vel.y/maxVel));
			WaterOut.Play();
		}
		
		oldpos = next;
	}
	
	public string Unlocked { get; set; }
	
	/// <summary>
	/// A fake death (from Restart) ignores LevelEnded and skips the death count and analytics, but
	/// still runs the same freeze and replay. LevelDeaths counts both kinds.
	/// </summary>
	public void Die(bool fake = false) {
		
		if (dead || frozen || (LevelEnded && !fake)) return;

		LevelDeaths++;

		spriterenderer.enabled = true;

		rainbowoffset = 0;
		EnergyBlobRate = 0;
		warpEnergy.emissionRate = 0;
		Drip.Stop();

		if (talky.Current != null)  {
			if (GameState.Instance.Die(talky.Current) && !GameState.Instance.Unlocked) { 
				SetAchievement("CENTIMORT");
			}
		}

		dead = true;
		if (!fake) {

			if (talky.Current != null) {
				if (!Application.isEditor || TestAnalyticsInEditor) {
					UnityAnalyticsHeatmap.HeatmapEvent.Send("Die", Center, new Dictionary<string, object>() {
						{ "level", talky.Current.FullName },
						{ "mode", MenuCam.Mode.ToString() },
					});
				}
			}

			DeathCount ++;
		}
		spriterenderer.material.SetFloat("_Damage", 1);
		reset = false;
		
		deathsound.Play();

		// ResetLevel holds time at zero for this many frames before the replay starts.
		DeathHold = DeathTime;
		
		// The replay walks the trail backwards from the newest point, so FlyTime records where it
		// started.
		FlyTime = checkframe;
		deathAvg = points[checkframe];
		deadPos = transform.position;
		startPos = transform.position;
		if (checkpoints.Count > 0) {
			startPos = checkpoints[playerCheck].transform.position;
			startPos.z = 0;
		}
		
	}

	[NonSerialized]
	public int DeathCount;
	
	public static bool TestAnalyticsInEditor = false;

	int LevelDeaths = 0;
	
	int DeathHold = DeathTime;

	Vector3 deathAvg;
	
    /// <summary>
    /// Length of the death hold in frames. fullwhite is the length of the white flash after
    /// respawn, also in frames.
    /// </summary>
    const int DeathTime = 20;
	const int fullwhite = 20;
	
	bool reset = false;

	float hue;

    /// <summary>
    /// Called every unpaused frame while dead, in three phases. First it counts DeathHold down with
    /// time stopped. Then it steps checkframe back one trail point per frame, dragging the player
    /// and the camera back toward the checkpoint. Finally it clears particles and temporary copies,
    /// calls Place, and ends the death.
    /// </summary>
    public void ResetLevel() {
		
		frame = 0;

		if (DeathHold > 0) {
			DeltaTime = 0;
			Time.timeScale = 0;
			DeathHold--;
			return;
		}
		
		flipper.transform.localScale = Vector3.one;
		
		DeltaTime = NormalDeltaTime;
		Time.timeScale = 1;
		
		if (checkframe == FlyTime) {
			trail.Play();
			trailSound.Play();
			sparks.Play();
			spriterenderer.sortingLayerName = "Overlay";
		}
		
		if (checkframe > lastcheckframe + 1) {
			
			// The end sound plays 22 steps before the replay finishes, when checkframe reaches
			// lastcheckframe + 23. On a shorter trail it plays on the first step.
			if (checkframe == Mathf.Min(FlyTime, lastcheckframe + 23)) deathend.Play();
			
			checkframe--;

			// prog rises from 0 to nearly 1 during the replay. v is 1 at both ends and 0 halfway,
			// so the flash brightness moves between 1.0 at the ends and 0.8 in the middle.
			var prog = (1 - Mathf.Clamp01((float)checkframe / FlyTime));

			deathAvg.x = points[checkframe].x;
			// x follows the trail exactly. y moves 10% toward the trail point and then 10% toward
			// the checkpoint each step, so the path flattens toward the respawn height.
			deathAvg.y += (points[checkframe].y - deathAvg.y) * .1f;
			deathAvg.y += (checkpoints[playerCheck].transform.position.y - deathAvg.y) * .1f;
			
			Vector3 pos = deathAvg;
			float v = Mathf.Abs(prog - 0.5f) * 2;
			Color flash = Color.white * (0.8f + v * v / 5);
			flash.a = 1;
			ColorPalette.Multiply(flash, 0);

			Shader.SetGlobalFloat("_FlashMix", 1-prog);
			transform.position = pos;
			camera.levelPoint = pos;

		} else {
			
			// LateUpdate adds a white flash that fades over fullwhite frames.
			whiteflash = fullwhite;
			
			spriterenderer.sortingLayerName = "Rungun";
			spriterenderer.material.SetFloat("_Damage", 0);
			
			foreach (var ps in FindObjectsOfType<ParticleCollision>()) {
				ps.clear();
            }

            // Runject objects flagged as copies are destroyed so they don't carry over into the
            // next attempt.
            var temps = Runject.All.Where(g => g.copy).Select(g => g.gameObject);
            foreach (var g in temps) {
                Destroy(g);
            }
            
            trail.Stop();
			trailSound.Stop();
			trail.Clear();
			sparks.Stop();
			sparks.Clear();
			
			Place();

			LevelEnded = false;
            ResetPoints();
			
			spriterenderer.sortingLayerName = "Rungun";
			spriterenderer.material.SetFloat("_Damage", 0);
			dead = false;
			
		}
    }

	/// <summary>
	/// Drops coins not yet banked at a checkpoint and shows only the banked total.
	/// </summary>
	public void ResetPoints() {
		CurrentPoints = 0;
		LevelConvo level = talky.Current;
		if (level != null) {
			score.SetValue(BankedPoints + CurrentPoints, level.Coins);
		}
	}

	/// <summary>
	/// Returns true once banked plus current coins reach the level's TotalCoins. For example, with
	/// 10 total, 7 banked and 2 current, the next coin makes 10 and plays the final-coin sound.
	/// </summary>
	public bool AddPoint() {
		CurrentPoints++;
		LevelConvo level = talky.Current;
		if (level != null) {
			score.SetValue(BankedPoints + CurrentPoints, level.Coins);
			if (BankedPoints + CurrentPoints >= level.TotalCoins) {
				FinalCoin.pitch = ParticleCollision.pitch;
				FinalCoin.Play();
				ParticleCollision.finalCoin = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Ignored while dead. Sends both checkpoint indices to index 1 and the replay target to the
	/// trail frame of the first checkpoint crossing, then uses a fake death so the replay rewinds
	/// there. All coins are cleared.
	/// </summary>
	public void Restart() {
		if (!dead) {
		    camera.PID.ResetError();
		    playerCheck = activeCheck = 1;
			lastcheckframe = firstCheckFrame;
		    Die(true);
			BankedPoints = CurrentPoints = 0;
		}
	}

	/// <summary>
	/// The first call builds the pause menu and requests a pause. Once paused, the pause is lifted
	/// only when the menu reports Continuing.
	/// </summary>
	public void Pause() {
		if (!Paused && !pauseRequest) {
            BasicLevelSelect.PauseMenu.BuildMenu();
			pauseRequest = true;
		}
		if (Paused && BasicLevelSelect.Continuing) {
			Paused = false;
		}
	}
	
	public bool Notifying { get; set; }

	float notifier;
	bool nexted;
	
	/// <summary>
	/// notifier moves 0.1 per frame, so the box opens or closes in 10 frames, and its text appears
	/// only when fully open. Notifying is cleared unless LevelEnded. Once the end has been
	/// triggered, any input closes the notification.
	/// </summary>
	public void NotificationStuff() {

		if (Notifying && !LevelEnded) Notifying = false;
		
		if (Notifying) {
			notifier = Mathf.Clamp01(notifier + 0.1f);
			if (Runput.ANY && camera.endTriggered) {
				Notifying = false;
				score.NotificationEnd.Play();
			}
		} else {
			notifier = Mathf.Clamp01(notifier - 0.1f);
		}
		
		if (notifier > 0) {
			
			ColorPalette.Desaturate(notifier);
			ColorPalette.Multiply(new Color(0.894117647f, 0, 0.349019608f) * notifier);
			
			if (!NotificationBox.gameObject.activeInHierarchy) NotificationBox.gameObject.SetActive(true);
			
			foreach (var t in NotificationBox.GetComponentsInChildren<Text>()) {
				t.enabled = notifier >= 1;
			}
			
			if (MenuCam.Mode != GameMode.Trial) {
				
				float edge = 0.25f;
				NotificationBox.anchorMin = new Vector2(0.5f - (edge * notifier), 0.5f);
				NotificationBox.anchorMax = new Vector2(0.5f + (edge * notifier), 0.5f);
				
			} else {
				
				// The trial box grows in width first, then in height. For example, notifier 0.5
				// gives 275×30, and 1 gives 275×115.
				var r = Mathf.Clamp01(notifier * 2);
				var u = Mathf.Clamp01(notifier * 2 - 1);
				
				NotificationBox.sizeDelta = new Vector2(275 * r, 30 + 85 * u);
				
			}
			
		} else {
			if (NotificationBox.gameObject.activeInHierarchy) NotificationBox.gameObject.SetActive(false);
		}
	}
	
	public void NotifyPlayer() {
		
		Notifying = true;
		score.NotificationStart.Play();
		
	}
	
#region Achievements

	/// <summary>
	/// Maps achievement keys to platform achievement IDs. SetAchievement uses the dictionary
	/// indexer, so every key passed to it must be present here.
	/// </summary>
	Dictionary<string, string> play_ids = new Dictionary<string, string>() {
		{ "BEAT_FUNTOWN", 		"YOUR_ACHIEVEMENT_ID_BEAT_FUNTOWN" },
		{ "BEAT_LUNAR", 		"YOUR_ACHIEVEMENT_ID_BEAT_LUNAR" },
		{ "BEAT_LAVA", 			"YOUR_ACHIEVEMENT_ID_BEAT_LAVA" },

		{ "COMPLETE_FUNTOWN",	"YOUR_ACHIEVEMENT_ID_COMPLETE_FUNTOWN" },
		{ "COMPLETE_LUNAR",		"YOUR_ACHIEVEMENT_ID_COMPLETE_LUNAR" },
		{ "COMPLETE_LAVA",		"YOUR_ACHIEVEMENT_ID_COMPLETE_LAVA" },

		{ "BONUS_FUNTOWN", 		"YOUR_ACHIEVEMENT_ID_BONUS_FUNTOWN" },
		{ "BONUS_LUNAR", 		"YOUR_ACHIEVEMENT_ID_BONUS_LUNAR" },
		{ "BONUS_LAVA", 		"YOUR_ACHIEVEMENT_ID_BONUS_LAVA" },

		{ "COMPLETE_ATOMIKS", 	"YOUR_ACHIEVEMENT_ID_COMPLETE_ATOMIKS" },

		{ "MARATHON_FUNTOWN", 	"YOUR_ACHIEVEMENT_ID_MARATHON_FUNTOWN" },
		{ "MARATHON_LUNAR", 	"YOUR_ACHIEVEMENT_ID_MARATHON_LUNAR" },
		{ "MARATHON_LAVA", 		"YOUR_ACHIEVEMENT_ID_MARATHON_LAVA" },

		{ "ONLY_SHOOT", 		"YOUR_ACHIEVEMENT_ID_ONLY_SHOOT" },
		{ "CENTIMORT", 			"YOUR_ACHIEVEMENT_ID_CENTIMORT" },

		{ "PACIFIST_FUNTOWN", 	"YOUR_ACHIEVEMENT_ID_PACIFIST_FUNTOWN" },
		{ "PACIFIST_LUNAR", 	"YOUR_ACHIEVEMENT_ID_PACIFIST_LUNAR" },
		{ "PACIFIST_LAVA", 	    "YOUR_ACHIEVEMENT_ID_PACIFIST_LAVA" },

		{ "GOAL", 	            "YOUR_ACHIEVEMENT_ID_GOAL" },
		{ "DESTROYER", 	        "YOUR_ACHIEVEMENT_ID_DESTROYER" },
	};
	
    /// <summary>
    /// Reports only when the social user is signed in; progress 100 marks the achievement as
    /// complete.
    /// </summary>
    public void SetAchievement(string achievment) {
		if (Social.localUser.authenticated) {
			Social.ReportProgress (play_ids [achievment], 100.0, b => Debug.Log ("Reported Achievement " + achievment));
		}
	}
	
    /// <summary>
    /// Leaderboard ID for each world name; marathon trial scores are reported to the current
    /// world's board.
    /// </summary>
    public static Dictionary<string, string> GoogleBoards = new Dictionary<string, string>() {
		{ "Funtown", "YOUR_LEADERBOARD_ID_FUNTOWN" },
		{ "Lunar", "YOUR_LEADERBOARD_ID_LUNAR" },
		{ "Lava", "YOUR_LEADERBOARD_ID_LAVA" },
	};
#endregion
	
    /// <summary>
    /// State for the frame-rate sampling at the top of Update.
    /// </summary>
    float startTime = 0;
    int   frameCount = 0;
    float SampleTime = 2f;
	float Tolerance = 0.1f;

	bool scoreset;

	void Update () {

		// VSYNC check
		if (Paused) {
			// Pausing restarts the sample. On frame 1 the start time is recorded; on frame 121 (60
			// × 2 + 1) the elapsed time is compared with 1.8 s (2 - 0.1 × 2). For example, 120
			// frames in 1.0 s on a faster display turns VSync off, caps the rate at 60 and saves
			// the override.
			frameCount = 0;
		} else if (!vsyncoverride) {
			if (frameCount == 1) {
				startTime = Time.unscaledTime;
			} else if (frameCount == Mathf.FloorToInt(60f*SampleTime) + 1) {
				Debug.Log("Time: " + (Time.unscaledTime - startTime) + ", Threshold: " + (SampleTime - Tolerance*SampleTime));
				if ((Time.unscaledTime - startTime) < (SampleTime - Tolerance*SampleTime)) {
					Debug.Log("Overriding VSync because we're running too fast");
					Settings.VSync = 0;
					Settings.VSyncOverride = true;
					vsyncoverride = true;
					Application.targetFrameRate = 60;
				}
			}
			frameCount++;
		}

		// Mixer
		mixer.SetFloat("SoundVol", Settings.Sound);
		mixer.SetFloat("MusicVol", Settings.Music);
		mixer.SetFloat("TransitionSoundVol", Settings.Sound);
		
		if (Splash.Instance != null) {
			if (!Bubbles.isPlaying) Bubbles.Play();
			// Underwater, each frame has a 15% chance to emit a bubble.
			if (UnityEngine.Random.value > .85f && flip) Bubbles.Emit(1);
		}

		// Get Bacground Hum
		if (camera.locked) {
			
			// The hum grows with the vertical distance between the player and the camera. For
			// example, 5 units gives 0.5^3.5 ≈ 0.088. phmod fades it out over about 0.5 s during
			// dialogue or notifications.
			float f = Mathf.Clamp01(Mathf.Abs(transform.position.y - camera.transform.position.y) / 10.0f);
			
			phmod = Mathf.SmoothDamp(phmod, talky.State == Talky.TalkyState.None && !Notifying ? 1 : 0, ref phvel, .5f);

			portalhum.volume = Mathf.Pow(f, 3.5f) * phmod;
		}
		
        SetPalette(camera.levelPoint);
        
        HSBColor H = new HSBColor();
        // Slots 1 to 3 hold hues 0.2 apart, and all three advance 0.2 per frame, so the cycle
        // repeats every 5 frames.
        hue += 0.2f;
        hue = hue % 1f;
        H.h = hue;
        H.b = 1;
        H.s = 1;
        H.a = 1;

        ColorPalette.Set(H.ToColor(), 1);
        H.h = (H.h + 0.2f) % 1;
		ColorPalette.Set(H.ToColor(), 2);
		H.h = (H.h + 0.2f) % 1;
        ColorPalette.Set(H.ToColor(), 3);

		// Slots 4, 7 and 8 trade their colours in a rotation that changes every 3 frames. Slots 5
		// and 6 step through the serialized rainbow arrays by frame.
		var cs = new Color[] { ColorPalette.Sample(4), ColorPalette.Sample(7), ColorPalette.Sample(8) };
		ColorPalette.Set(cs[frame / 3 % 3], 4);
		ColorPalette.Set(cs[(frame / 3 + 1) % 3], 7);
		ColorPalette.Set(cs[(frame / 3 + 2) % 3], 8);
		ColorPalette.Set(BulletRainbow[frame % BulletRainbow.Length], 5);
		ColorPalette.Set(ExplosionRainbow[frame % ExplosionRainbow.Length], 6);
		
		// Next level
		if (!nexted && !Notifying && camera.endTriggered && !pauseRequest && !Paused) {
			if (MenuCam.Mode == GameMode.Trial) {
				TotalCoins += BankedPoints;
				TotalDeaths += LevelDeaths;
			}
			talky.Next();
			nexted = true;
		}

		// End stuff
		NotificationStuff();
		// At the end of a world, once loading has progressed, time stays frozen and the rest of
		// the frame is skipped.
		if (talky.State == Talky.TalkyState.EndWorld && talky.loadT > 1) {
			Time.timeScale = 0;
			DeltaTime = 0;
			return;
		}
            
		Center = transform.position;
		
        // On the first Update, sets the coin display to its starting value.
        if (!scoreset) {
            scoreset = true;
            ResetPoints();
        }
        
		if (Runput.PAUSE && !Paused) {
			Pause();
        }

		// Keeps the current low-pass Cutoff value so the pause effect can fade from it.
		if (pauseRequest && talky.State == Talky.TalkyState.None && !Notifying) {
			Paused = true;
			pauseRequest = false;
            mixer.GetFloat("Cutoff", out oldcut);
            BasicLevelSelect.PauseMenu.BuildMenu();
			jumpsound.Play();
		}
		
		// Being dead overrides the pause here, so a death replay keeps running even while the
		// pause menu is open.
		bool pause = Paused && !dead;
        Time.timeScale = pause ? 0 : 1;
        DeltaTime = pause ? 0 : NormalDeltaTime;

        if (Paused) {
            // Seconds spent paused; it drives the 0.3 s fade into the pause look.
            Pausing = Pausing + NormalDeltaTime;
        } else {
            Pausing = 0;
        }

		if (!pause) {

			if (Runput.RESTART && !camera.endTriggered && talky.State == Talky.TalkyState.None && !Notifying) Restart ();

			// Animation
			animator.SetBool ("dead", dead);
			
			if (dead) {
				
				ResetLevel ();
				
			} else {
				
				frame++;
				if (hvel == 0) {
					frame = 0;
				}
				
				// Set again so that KeepPace, which divides by DeltaTime, never sees zero.
				DeltaTime = NormalDeltaTime;
				
				electricity.emissionRate = (1-corporeal) * 40;
				
				float r = camera.locked ? 1 : 0;
				// EnergyBlobRate falls by 1 / (EnergyBlobLength × 60) per frame, so it empties in
				// EnergyBlobLength seconds. For example, with length 1 it falls from 1 to 0 in 60
				// frames.
				warpEnergy.emissionRate = EnergyBlobRate * MaxEnergyBlobParticles * r;
				EnergyBlobRate -= 1 / (EnergyBlobLength * 60);
				EnergyBlobRate = Mathf.Clamp01(EnergyBlobRate);
				
				if (camera.locked) {
					// While not fully corporeal near a wrap edge, the sprite is hidden on odd
					// frames.
					spriterenderer.enabled = !(corporeal < 1 && frame % 2 != 0) || dead;
				}

				KeepPace ();
				
				GunLoop ();
				
				// Quadratic drag on vertical speed. For example, vel.y 40 loses 40 × 40 × 0.0013 =
				// 2.08 per frame, while vel.y 10 loses only 0.13.
				float DragBreak = vel.y*vel.y*yfriction*Mathf.Sign(vel.y);
				vel.y -= DragBreak;
				
				if (!frozen) {
					Move ();
				}
				
				if (Vector3.SqrMagnitude (points [checkframe] - transform.position) > 5) {
					checkframe++;
					points [checkframe] = transform.position;
				}
				
				int val = 0;
				
				var offs = Centerer.localPosition;
				
				// activeCheck is the last checkpoint left of the camera point. For example, with
				// checkpoints at x 0, 50 and 100 and the camera at 60, val is 2 and activeCheck is
				// 1. On advancing, the camera x snaps to that checkpoint.
				while (val < checkpoints.Count && checkpoints [val].gameObject.transform.position.x < camera.levelPoint.x + offs.x) {
					val++;
				} 

				var lastCheck = activeCheck;
				activeCheck = Mathf.Max (val - 1, 0);
				
				if (activeCheck > lastCheck) {
					
					var c = checkpoints[activeCheck];
					
					camera.levelPoint.x = c.transform.position.x - offs.x;

					frame = 0;
				}
				
				int val1 = 0;
				
				while (val1 < checkpoints.Count && checkpoints [val1].gameObject.transform.position.x < transform.position.x) {
					val1++;
				} 
				
				int lastPlay = playerCheck;
				
				// The player's checkpoint is found the same way but can never run ahead of the
				// camera's.
				playerCheck = Mathf.Min (Mathf.Max (val1 - 1, 0), activeCheck);
				
				// Passing a new checkpoint banks the current coins and saves the trail frame as
				// the replay target. The first crossing is also kept for Restart.
				if (playerCheck > lastPlay && !LevelEnded) {
				    lastcheckframe = checkframe;
					if (firstCheckFrame == 0) {
						firstCheckFrame = checkframe;
					}
				    BankedPoints += CurrentPoints;
					CurrentPoints = 0;
					
					var c = checkpoints[playerCheck];
					
					frame = 0;
					
					// Point ahead of the camera by hvel × SmoothCam.endtime, at the current centre
					// height.
					EndLevelPoint = new Vector3(camera.levelPoint.x + hvel * SmoothCam.endtime, Center.y);
					
					// Reaching the last checkpoint completes the level. The counts of unlocked
					// worlds, coin-complete levels and beaten levels among the first 40 are taken
					// around GameState.Update, so any change this completion caused can be
					// detected.
					if (playerCheck >= checkpoints.Count - 1) {

						var before = Talky.UnlockedWorlds();
						var cBefore = talky.Levels.Take(40).Where(l => GameState.Instance.CoinCount(l.FullName) >= l.TotalCoins).Count();
						
						Talky.CreditsOverride = talky.Current.FullName == "Lava/TheEnd" && !GameState.Instance.Beaten(talky.Current.FullName);
						
						var bBefore = talky.Levels.Take(40).Where(l => GameState.Instance.Beaten(l, false)).Count();
						GameState.Instance.Update(talky.Current, BankedPoints, MenuCam.Mode == GameMode.Nightmare);
						var bAfter = talky.Levels.Take(40).Where(l => GameState.Instance.Beaten(l, false)).Count();
						
						var cAfter = talky.Levels.Take(40).Where(l => GameState.Instance.CoinCount(l.FullName) >= l.TotalCoins).Count();
						
						var after = Talky.UnlockedWorlds();
						
						var unlocked = after.Except(before).FirstOrDefault();

						var marathon = false;
						const int AtomikWeight = 200;
						const int DeathWeight = -100;
						
						if (MenuCam.Mode == GameMode.Trial) {

							var atomik = TotalCoins + BankedPoints;
							var deaths = TotalDeaths + LevelDeaths;
							// Each atomik is worth 200 and each death -100. For example, 30
							// atomiks and 4 deaths give 6000 - 400 = 5600.
							var trialScore = atomik * AtomikWeight + deaths * DeathWeight;
							
							var levelscore = BankedPoints * AtomikWeight + LevelDeaths * DeathWeight;
							
							// The level at index 39 ends the marathon, and only then is the total
							// reported to the world's leaderboard.
							if (talky.IndexOf(talky.Current) == 39) { 
								marathon = true;
								var best = GameState.Instance.GetScore(talky.Current.WorldName);
								if (Social.localUser.authenticated) {
									Social.ReportScore(trialScore, GoogleBoards[talky.Current.WorldName], success => Debug.Log("Score set: " + success));
								}

								score.AtomikScore.text = "<color=#7DFFA8FF>" + atomik + "</color> × " + AtomikWeight + " = " + (atomik * AtomikWeight);
								score.DeathScore.text = "<color=#7DFFA8FF>" + (deaths) + "</color> × " + DeathWeight + " = " + (deaths * DeathWeight);

								score.AtomikLabel.text = Misc.TrialTotalAtomiks.ToUpper();
								score.DeathLabel.text = Misc.TrialTotalDeaths.ToUpper();
								score.LevelScore.text = Misc.TotalScore.ToUpper() + " <color=#7DFFA8FF>" + string.Format("{0:N0}", trialScore) + "</color>";
								score.TotalScore.text = Misc.HighScore.ToUpper() + " <color=#7DFFA8FF>" + string.Format("{0:N0}", GameState.Instance.GetScore(talky.Current.WorldName)) + "</color>";
								score.TrialBoxTitle.text = trialScore > best ? Misc.NewHighScore.ToUpper() : Misc.MarathonEnd.ToUpper();
							} else {

								score.AtomikScore.text = "<color=#7DFFA8FF>" + BankedPoints + "</color> × " + AtomikWeight + " = " + (BankedPoints * AtomikWeight);
								score.DeathScore.text = "<color=#7DFFA8FF>" + (LevelDeaths) + "</color> × " + DeathWeight + " = " + (LevelDeaths * DeathWeight);

								score.AtomikLabel.text = Misc.TrialAtomiks.ToUpper();
								score.DeathLabel.text = Misc.TrialDeaths.ToUpper();
								score.LevelScore.text = Misc.LevelScore.ToUpper() + " <color=#7DFFA8FF>" + string.Format("{0:N0}", levelscore) + "</color>";
								score.TotalScore.text = Misc.TotalScore.ToUpper() + " <color=#7DFFA8FF>" + string.Format("{0:N0}", trialScore) + "</color>";
								score.TrialBoxTitle.text = Misc.LevelComplete.ToUpper();
							}
							NotifyPlayer();
						}
						
						// Achievements are checked only when GameState.Unlocked is false.
						if (!GameState.Instance.Unlocked) {
							if (talky.Current.FullName == "Lava/Omegaton") { MenuCam.FinishedWorlds[2] = true; }
							if (talky.Current.FullName == "Lunar/Omegastroid") { MenuCam.FinishedWorlds[1] = true; }
							if (talky.Current.FullName == "Funtown/Omegalith") { MenuCam.FinishedWorlds[0] = true; }
							if (MenuCam.FinishedWorlds.All(i => i)) {
                                SetAchievement("COMPLETE_ATOMIKS");
							}
							if (talky.Current.FullName == "Funtown/StomachII" && !SawDislodged) {
								SetAchievement("PACIFIST_FUNTOWN");
							}
							if (talky.Current.FullName == "Lunar/TargetLocked" && !ShipKilled) {
								SetAchievement("PACIFIST_LUNAR");
							}
							if (talky.Current.FullName == "Lava/Gridiron" && !ShipKilled) {
								SetAchievement("PACIFIST_LAVA");
							}
							if (talky.Current.FullName == "Funtown/PewPewPew" && TurretsKilled >= 5) {
								SetAchievement("DESTROYER");
							}
							if (talky.Current.FullName == "Lava/FootballRacetrack" && FarSaw > GoalPost) {
								SetAchievement("GOAL");
							}
							// These fire only when this completion took the count to exactly 40.
							if (bAfter > bBefore && bAfter == 40) {
                                SetAchievement("BEAT_" + talky.WorldName.ToUpper());
							}
							if (cAfter > cBefore && cAfter == 40) {
                                SetAchievement("COMPLETE_" + talky.WorldName.ToUpper());
							}
							if (marathon) {
                                SetAchievement("MARATHON_" + talky.WorldName.ToUpper());
							}
							if (onlyshoot) {
                                SetAchievement("ONLY_SHOOT");
							}
							if (talky.Current.FullName == "Funtown/Omegalith") {
                                SetAchievement("BONUS_FUNTOWN");
							}
							if (talky.Current.FullName == "Lunar/OmegaBase") {
                                SetAchievement("BONUS_LUNAR");
							}
							if (talky.Current.FullName == "Lava/Omegaton") {
                                SetAchievement("BONUS_LAVA");
							}

							int a = 0, b = 0;
							GameState.Instance.Stats(ref a, ref b);
						}
						
						if (unlocked != null) {
							// Don't show this text in preview mode
							if (!MenuCam.Preview || unlocked != "Lava") {
								MenuCam.NewUnlock = unlocked;
							}
						}

						// Only one message is shown, in this order: all 40 beaten unlocks
						// marathon; all 40 coin-complete unlocks nightmare or the omega level,
						// depending on NightmareModeEnabled; otherwise any newly unlocked world is
						// announced.
						if (MenuCam.Mode != GameMode.Trial && !Talky.CreditsOverride) {
							if (cAfter > cBefore && cAfter == 40 && !MenuCam.NightmareModeEnabled) {
								Talky.OmegaOverride = true;
							}
							if (bAfter > bBefore && bAfter == 40) {
								score.WorldMessage.text = Misc.MarathonUnlocked.ToUpper();
								score.NotificationTitle.text = Misc.NewModeUnlocked.ToUpper();
								NotifyPlayer();
							} else if (cAfter > cBefore && cAfter == 40 && MenuCam.NightmareModeEnabled) {
								score.WorldMessage.text = Misc.NitemareUnlock.ToUpper();
								score.NotificationTitle.text = Misc.NewModeUnlocked.ToUpper();
								NotifyPlayer();
							} else if (cAfter > cBefore && cAfter == 40 && !MenuCam.NightmareModeEnabled) {
								score.WorldMessage.text = Misc.OmegaLevelUnlockText;
								score.NotificationTitle.text = Misc.OmegaLevelUnlocked;
								NotifyPlayer();
							} else if (before.Length != after.Length) {
								if (!MenuCam.Preview || unlocked != "Lava") {
									score.WorldMessage.text = (
										string.Format(Misc.WorldUnlock, Talky.WorldTitles[unlocked]) + "\n\n" + Misc.ViaMenu
									).ToUpper();
									score.NotificationTitle.text = Misc.NewWorldUnlocked.ToUpper();
									NotifyPlayer();
								}
							} 
						}

                        if (talky.Current != null) {
							if (!Application.isEditor || TestAnalyticsInEditor) {
								Analytics.CustomEvent("completed", new Dictionary<string, object>() {
									{ "level", talky.CurrentName },
									{ "attempts", DeathCount },
									{ "duration", Time.time - StartTime },
									{ "collected", BankedPoints },
									{ "mode", MenuCam.Mode.ToString() },
								});
							}
                        }

						// From now on checkpoint banking, deaths from falling behind and real
						// deaths are ignored, and notifications may stay open.
						LevelEnded = true;
						
						endFrame = frame;
						
					} else { // hit a checkpoint
						FlashAmmount = 1;
					}
				}

				// Decays the checkpoint flash over 30 frames and tints the palette orange in
				// proportion.
				FlashAmmount = Mathf.Clamp01(FlashAmmount - 1.0f / 30.0f);
				Color flashTint = new Color(1, 1f / 3, 1f/15f);
				ColorPalette.Shift(Mathf.Clamp01(FlashAmmount));
                if (camera.locked) { 
					// Right after a wrap the palette is pushed toward green. The multiply scales
					// green up to 1.5×, and the additive tint applies only while EnergyBlobRate is
					// above 0.5.
					ColorPalette.Multiply(Color.LerpUnclamped(Color.white, new Color(1, 1.5f, 1), EnergyBlobRate));
					ColorPalette.Add(new Color(0.69803921568627450980392156862745f, 223f/255f, 0) * Mathf.Clamp01((EnergyBlobRate-0.5f)/0.5f) * 0.4f);
				}
				ColorPalette.Add(flashTint * FlashAmmount);
			}
		}
		
		if (Paused) {
			// The pause look fades in over 0.3 s: desaturation, a violet tint whose hue swings
			// ±20°, a red lockfail pulse that decays at 3 per second, and a low-pass cutoff moving
			// from the saved value to 1000.
			float p = Mathf.Clamp01(Pausing/0.3f);
            ColorPalette.Desaturate(p);
			HSBColor T = new HSBColor(new Color(0.3137255f, 0.0f, 1.0f));
			T.h = (T.h + (Mathf.Sin(Pausing) * 20f/360f)) % 1.0f;
			lockfail = Mathf.Clamp01(lockfail - NormalDeltaTime * 3);
			ColorPalette.Multiply(Color.Lerp(Color.white, T.ToColor(), p));
			ColorPalette.Add(Color.red * lockfail * 0.5f);
			mixer.SetFloat("Cutoff", Mathf.Lerp(oldcut, 1000, p));
		} else {
			lockfail = 0;
		}
		
	}
	float oldcut;
	float Pausing;

	int firstCheckFrame;
	
	float phmod = 1;
	float phvel;
	
	public static float lockfail;
	bool requestStats;

	/// <summary>
	/// Turns the raw gun and jump buttons into exclusive GUN and JUMP flags. When both are held, a
	/// freshly pressed one takes over, with jump checked first; otherwise the flags mirror the
	/// buttons. changed reports that a pressed state differs from the last output.
	/// </summary>
	public void ExclusiveInput() {
		bool shoot = Runput.GUN;
		bool jump = Runput.JUMP;
		
		if (!shoot) readyGUN = true;
		if (!jump) readyJUMP = true;
		
		if (shoot && jump) {
			if (readyJUMP) {
				JUMP = true;
				GUN = false;
				readyJUMP = false;
				changed = true;
				return;
			}
			if (readyGUN) {
				GUN = true;
				JUMP = false;
				readyGUN = false;
				changed = true;
				return;
		   }
		} else {
			changed = (GUN != shoot || JUMP != jump) && (shoot || jump);
			readyGUN = !(shoot && readyGUN);
			if (jump && readyJUMP) readyJUMP = false;
			if (shoot && readyGUN) readyGUN = false;
			GUN = shoot;
			JUMP = jump;
			return;
		}
		
	}
	
	[NonSerialized]
	public bool JUMP;
	[NonSerialized]
    public bool GUN;
	private static Player instance;
	protected float xmin;
	protected float xmax;
	
	protected bool readyJUMP = true;
	protected bool readyGUN = true;

    protected bool changed = false;
    
    bool GUNDOWN = true;

	protected bool escaping;
	protected Vector3 escapeVel;
	
	protected bool ground;

	public AudioSource UpWarp;
	public AudioSource DownWarp;
	
	protected float near = 0;

	protected Vector3 lastposition;
	
	[NonSerialized]
	public bool LevelEnded;
	
	[NonSerialized]
	public bool dead;

	Vector3 deadPos;

	Vector3 startPos;

	int FlyTime;
	
	float lastInput;

	[NonSerialized]
	public int checkframe;
	
	[NonSerialized]
	public int endFrame;
	
	/// <summary>
	/// Sets vel.x so the player lands exactly at the camera point plus one step of hvel. For
	/// example, with hvel 17 and the player 0.1 ahead, the result is (1/60 × 17 - 0.1) × 60 = 11. A
	/// player behind the camera point catches up at hvel + 3. Falling behind the death line
	/// (ScreenEdge + DeathOffset back) kills the player.
	/// </summary>
	public void KeepPace() {
		
		float dying = camera.levelPoint.x - (ScreenEdge+DeathOffset);
		
		Vector3 now = transform.position;
		
		if (now.x < camera.levelPoint.x) {
			vel.x = hvel+3;
		} else {
			vel.x = ((camera.levelPoint.x + (DeltaTime * hvel)) - now.x) / (DeltaTime);
		}
		
		float interp = (transform.position.x - dying) / (camera.levelPoint.x - dying);

		// The cutoff is interpolated on a log scale, from 800 Hz at the death line to 22000 Hz at
		// the camera point. For example, halfway gives √(800 × 22000) ≈ 4195 Hz.
		float cut = Mathf.Exp(Mathf.Lerp(Mathf.Log(800), Mathf.Log(22000), Mathf.Clamp01(interp)));
		
		mixer.SetFloat("Cutoff", cut);

		// Underwater, the water cutoff slides down toward 1800 Hz over about 0.05 s.
		wcut = Mathf.SmoothDamp(wcut, flip ? 0 : 1, ref wvel, .05f);

		cut = Mathf.Exp(Mathf.Lerp(Mathf.Log(1800), Mathf.Log(22000), wcut));
		
		mixer.SetFloat("WaterCutoff", cut);
		
		if (transform.position.x < dying && !LevelEnded) {
			Die();
		}
		
	}

	float wvel;
	float wcut;

    bool JUMPDOWN;

	/// <summary>
	/// Sine around 1 with amplitude mag and a period of 2 seconds.
	/// </summary>
	public static float Pulse(float phase, float mag) {
		return (Mathf.Sin(Time.time * Mathf.PI + phase) * mag) + 1;
	}
	
	Color waterColor;
	[NonSerialized]
	public float lightning;
	float rainbowoffset;
	public AudioSource boom;

	int flow;

	public AudioSource Electrify;
	public Color[] BulletRainbow;
	public Color[] ExplosionRainbow;

	/// <summary>
	/// Chance of a lightning strike per frame. SetPalette sets it to 1 / (60 × average seconds
	/// between strikes); for example, 5 s gives 1/300.
	/// </summary>
	float LightningProbability = .1f;

	[NonSerialized]
	public float ScreenEdge = 5;
	
	public float DeathOffset = 3;

	/// <summary>
	/// Builds the frame's screen look on top of what Update set, and applies it once at the end.
	/// </summary>
	void LateUpdate () {
		
		flow++;
		
		// Equals 1 only with no screen fade, no pause fade, no notification, no blackout and no
		// menu fade-in. At exactly 1 the WHITEN shader keyword is switched off.
		float fadein = (1 - Mathf.Clamp01(Talky.screenfade)) * (1 - Mathf.Clamp01(Pausing / 0.3f)) * (Notifying || Talky.blackened || MenuCam.FadeIn > 0 ? 0 : 1);
		
		float whit = fadein;
		if (Talky.blackened) {
			ColorPalette.Multiply(Color.black);
			whit = 0;
		}
		
		if (whit == 1) {
			Shader.DisableKeyword("WHITEN");
		} else {
			Shader.EnableKeyword("WHITEN");
		}

		Shader.SetGlobalFloat("_Whiten", whit);
		
		ColorPalette.Add(Color.white * Talky.screenwhite);

		float transit = 1;
		// As screenfade rises from 0 to 1 the palette desaturates and darkens to black. From 1 to
		// 1.5 the act tint blends in, and from 1.5 to 2 it is added. transit falls from 1 to 0
		// between 1 and 2.
		if (Talky.screenfade > 0) {
		
			ColorPalette.Desaturate(Mathf.Clamp01(Talky.screenfade));

			Color tint = talky.ActTint;
			
			Color n = Color.Lerp(Color.white, tint, Mathf.Clamp01((Talky.screenfade - 1) / (1.5f - 1f)));
			n *= Mathf.Abs(Talky.screenfade - 1);
			
			ColorPalette.Multiply(n);

			ColorPalette.Add(tint * 0.5f * Mathf.Clamp01((Talky.screenfade - 1.5f) / (2f - 1.5f)));

			transit = 1 - Mathf.Clamp01(Talky.screenfade - 1);
		}

		RenderScreen.OverrideLetterbox = camera.PID.Letterboxed && Talky.screenfade > 1;

		ColorPalette.Curve(0.1f, flow / 120f);
		
        if (talky.Current != null && talky.Current.WorldName == "Funtown") {
            if (UnityEngine.Random.value < LightningProbability) {
                lightning = 1;
                boom.PlayOneShot(boom.clip);
            }
        }
		
		// Fades the respawn flash over 20 frames, one step per frame.
		ColorPalette.Add(Color.white * (whiteflash / (float)fullwhite));
		whiteflash = Mathf.Max(0, whiteflash - 1);
		
		// Lightning shrinks by a factor of 1 - 5/60 each frame; after 12 frames it is about 0.35.
		// It is cleared while dead.
		lightning *= 1 - NormalDeltaTime * 5;
		lightning = dead ? 0 : Mathf.Clamp01(lightning);
		ColorPalette.Add(Color.cyan * 0.3f * lightning + Color.white * MenuCam.FadeIn);
		MenuCam.FadeIn = Mathf.Clamp01(MenuCam.FadeIn - (NormalDeltaTime / 0.25f));

		// Dead and water scenes use palette index offset 4; otherwise 2.
		int offset = dead || Splash.Instance != null ? 4 : 2;
		
		ColorPalette.SetIndices(offset);
		
#region Death
		
		if (dead && DeathHold > 0) {
			// The red wipe grows as the death hold counts down from 20 frames.
			float h = 1 - Mathf.Clamp01((float)DeathHold / DeathTime);
            Color c = new Color(1, 0, 0.392156863f);
			ColorPalette.ColorWipe(c, h, offset);
		} else if (Splash.Instance != null) {
			ColorPalette.Water(dead ? rainbowoffset : 0, 1 - fadein, Color.Lerp(waterColor, Color.white, whiteflash / (float)fullwhite));
		} else if (dead) {
			ColorPalette.RotateSaturated((DeathHold > 0 ? 0 : 1) * transit, (DeathHold > 0 ? 0 : rainbowoffset) * transit, offset);
		} else {
			ColorPalette.Rotate(0.2f * transit, 0 * transit, offset);
		}
		
		// Advances with DeltaTime, so the death rainbow stands still during the hold; Die resets
		// it to 0.
		rainbowoffset += DeltaTime * 3;
		
		Shader.SetGlobalFloat("_FRAME", flow);
		
#endregion
		
		ColorPalette.Apply();

	} 
	
	int whiteflash;

	int activeCheck;

	/// <summary>
	/// Finds the nearest palette marker at or after position.x (n) and the one before it (p), then
	/// blends by the camera's x between them. For example, with p at 0, n at 100 and the camera at
	/// 25, t is 0.25. Before the first or after the last marker n equals p and t is 0. The list
	/// must not be empty.
	/// </summary>
	public void SetPalette(Vector3 position) {
		int ch = 0;
		
		while (ch < palettes.Count && palettes[ch].gameObject.transform.position.x < position.x) {
			ch++;
		}
		
		var n = palettes[Mathf.Min(palettes.Count - 1, ch)];
		var p = palettes[Mathf.Max(0, ch - 1)];
		LightningProbability = 1f / (60 * n.AvgSecondsBetweenStrikes);
		float t = n == p ? 0 : (camera.levelPoint.x - p.gameObject.transform.position.x) / (n.gameObject.transform.position.x - p.gameObject.transform.position.x);

		ColorPalette.Set(p.Palette, 0);
		
		// Read before blending, so the water colour comes from the previous marker's palette only.
		waterColor = ColorPalette.Sample(9);
		
		ColorPalette.Blend(n.Palette, t, 0);
		
	}
	
	Image flasher;

	[NonSerialized]
	public float corporeal = 1;
	[NonSerialized]
	public float EnergyBlobRate = 0;
	public int MaxEnergyBlobParticles = 40;
	public float EnergyBlobLength = 1;
	
	public AnimationCurve shockRattle = new AnimationCurve();

	protected AsyncOperation levelLoad;
	
	[NonSerialized]
	public Vector3 EndLevelPoint;
	
	/// <summary>
	/// Trail frame saved at the last checkpoint crossing. Place rewinds checkframe to it, and the
	/// death replay stops just above it.
	/// </summary>
	int lastcheckframe = 0;

	float punchdown;

	public AudioSource FinalCoin;

	/// <summary>
	/// Coins banked at checkpoints, and coins picked up since the last one; only the second kind is
	/// lost on death.
	/// </summary>
	public int BankedPoints;
	public int CurrentPoints;

	public AudioSource WaterTurbul;

	/// <summary>
	/// Frames since the last checkpoint, reset or stop. It indexes the palette colour cycles in
	/// Update.
	/// </summary>
	public int frame;

	public ParticleSystem Drip;
	public AnimationCurve dripcurve;
	public float emitdrip;
	public ParticleSystem Bubbles;


}
