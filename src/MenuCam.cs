/*
 * Runs the world-select menu. Each frame it reads touch and button input, moves a target `index`
 * through the `Worlds` markers, and eases a float `angle` toward that index, so the camera
 * position, palette, letterbox and captions blend between neighbouring markers. Start reads coin,
 * death and unlock data from GameState once, and Update works from those cached totals. Choosing
 * an unlocked world starts an async scene load, which is held until a white fade finishes. Indices
 * below LogoCount are intro screens, LogoCount up to Worlds.Count - 2 are playable worlds, and the
 * last index shows the credits.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Prime31;
using InControl;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.Analytics;
using I2.Loc;
using System;

public class MenuCam : MonoBehaviour {
	public static bool TrailerMode = false;
	public static bool UnlockEverything = false;
	/// <summary>
	/// Controls whether the third mode option is offered, and whether nightmare coins count toward
	/// the completion percent.
	/// </summary>
	public static bool NightmareModeEnabled = false;
	/// <summary>
	/// When true, the second-to-last marker shows as locked with "Coming Soon!", and mode options
	/// are offered only at index LogoCount.
	/// </summary>
	public static bool Preview = false;
	public static bool Demo = true;
	/// <summary>
	/// Cast to and from an int in Update, where it is wrapped within the option count and used to
	/// index the `options` sprite array.
	/// </summary>
	public static GameMode Mode;

    /// <summary>
    /// PlayerPrefs key. Its value is a bool written as a string; "True" means the last sign-in was
    /// declined or failed, and Start then skips the automatic sign-in.
    /// </summary>
    public static string dec = "DeclinedLogin";

	/// <summary>
	/// Indexed by world position minus LogoCount. Start sets an entry when that world's level at
	/// index 40 is beaten.
	/// </summary>
	public static bool[] FinishedWorlds = new bool[3];
	public static float FadeIn = 0f;
	/// <summary>
	/// Set once the selection reaches a world. If it is still true when this scene starts again,
	/// Update jumps straight to `latest` instead of replaying the intro screens.
	/// </summary>
	public static bool Playing = false;
	private static int applied = 2;

	public static bool Mobile {
		get {
			return Application.isMobilePlatform;
		}
	}
	
	public UnityEngine.UI.Button GPG;


	private GameObject talkyPrefab;


	public SpriteRenderer RightArrow;
	public SpriteRenderer LeftArrow;
	
	public AudioSource music;
	public AudioSource whoosh;
	public AudioSource loadstart;
	public AudioSource loadend;
	public AudioSource locked;
	public AudioSource nav;
	public UnityEngine.Audio.AudioMixer mixer;

	void OnApplicationFocus(bool focusStatus) {
		// Drops the shared mixer volume to -81 while focus is lost and restores 0 when focus
		// returns. Pausing does the same below.
		mixer.SetFloat("AllVolume",focusStatus?0:-81f);
	}
	void OnApplicationPause(bool pauseStatus) {
		mixer.SetFloat("AllVolume",pauseStatus?-81f:0);
	}
	
	public UnityEngine.UI.Text top;
	public UnityEngine.UI.Text bottom;
	
	public AnimationCurve pulse;
	
	public Sprite Play;
	public Sprite Lock;
	
	public Sprite PlayChange;
	public Sprite Trial;
	public Sprite Nightmare;

    public UnityEngine.UI.Image Credits;

	public GameObject SwipeHand;
	
	public List<LevelMarker> Worlds = new List<LevelMarker>();

	/// <summary>
	/// Both arrays are indexed by marker index. Start overwrites the entries for world markers; the
	/// other entries keep these hard-coded defaults.
	/// </summary>
	private bool[] NitemareUnlocked;
	private bool[] TrialUnlocked;

	public UnityEngine.UI.Image Leaderboard;
	
	public int LogoCount;

	/// <summary>
	/// Target selection. `angle` is its smoothed float copy, and every visual blend reads `angle`,
	/// not this value.
	/// </summary>
	private int index;
	private int totalCoins;
	private int collectedCoins;
	private int[] worldTotal;
	private int[] worldCollected;
	private int[] nitemareTotal;
	private int[] nitemareCollected;
	private int totalNitemare;
	private int collectedNitemare;
	/// <summary>
	/// Widget positions cached in Start, so the Up/Down nudge is always an offset from a fixed base
	/// and never accumulates.
	/// </summary>
	private Vector3[] wpos;
	/// <summary>
	/// Eases between 0 and 1 toward Nightmare mode. It scales the sun, the FOV pulse, the palette
	/// rotation and a 180 degree camera roll.
	/// </summary>
	private float nightmarish;
	private float percent;
	private float fadein;

	public static string CurrentWorld;
	public static string NewUnlock;
	
	public HighScores Scoreboard;
	
	public Material Widget;
	public Material Section;
	private int TotalDeaths;

	/// <summary>
	/// Fills the global and friends score panels with at most five entries each, using 1-based
	/// ranks and highlighting the player's own row and score. It only acts on world markers.
	/// </summary>
	public void RebuildBoard(){
		const int max = 5;
		
		if(index >= LogoCount && index < Worlds.Count - 1){
			string w = Worlds[index].talky.WorldName;
			List<Score> friendScores = GameState.Instance.GetScores(w, false).Take(max).ToList();
			List<Score> scores = GameState.Instance.GetScores(w, true).Take(max).ToList();
			
			// Aggregate throws on an empty sequence, so the global panel is filled only when
			// scores exist.
			if(scores.Any()){
				Scoreboard.WorldTitle.text = string.Format(ScriptLocalization.MainMenu.MarathonTopGlobal, Mathf.Min(scores.Count(), 10));
				Scoreboard.WorldNames.text = scores.Select((s,i) => s.IsPlayer ? BasicLevelSelect.Highlight((i + 1) + ". " + s.Name) : (i + 1) + ". " + s.Name).Aggregate((s1, s2) => s1 + "\n" + s2);
				Scoreboard.WorldScores.text = scores.Select(s => string.Format((s.IsPlayer ? BasicLevelSelect.Highlight("{0:N0}") : "{0:N0}"), s.Value)).Aggregate((s1, s2) => s1 + "\n" + s2);
			}
			
			// One or zero friend entries hides the whole friends panel instead of filling it.
			if(friendScores.Count <= 1){
				Scoreboard.FriendsTitle.transform.parent.gameObject.SetActive(false);
			} else {
				Scoreboard.FriendsTitle.text = string.Format(ScriptLocalization.MainMenu.MarathonTopFriends, Mathf.Min(friendScores.Count(), 5));
				Scoreboard.FriendNames.text = friendScores.Select((s,i) => s.IsPlayer ? BasicLevelSelect.Highlight((i + 1) + ". " + s.Name) : (i + 1) + ". " +  s.Name).Aggregate((s1, s2) => s1 + "\n" + s2);
				Scoreboard.FriendScores.text = friendScores.Select(s => string.Format((s.IsPlayer ? BasicLevelSelect.Highlight("{0:N0}") : "{0:N0}"), s.Value)).Aggregate((s1, s2) => s1 + "\n" + s2);
				Scoreboard.FriendsTitle.transform.parent.gameObject.SetActive(true);
			}
		}
	}

	public static bool GameCenter = false;

	public enum Gesture {
		Left,Right,Up,Down,Anywhere,None
	}
	
	public RectTransform GPGWindow;
	public UnityEngine.UI.Button PlayAchievementsButton;
	public UnityEngine.UI.Button PlayLeaderboardsButton;
	public UnityEngine.UI.Button PlaySignoutButton;
	public UnityEngine.UI.Button GiantDismissButton;
	private bool GooglePlayWindowVisible = false;

	private Vector3 vel;
	private Quaternion rot;
	private float fov;
	private Vector3 pos;
	private AsyncOperation load;
	private float lvel;
	private float angle;
	private float fadeWhite;
	private float flash;
	private float slowzoom;
	private Vector2 tpos;
	private float time;
	private Vector2 click;
	private float Rpush;
	private float Lpush;
	private float Upush;
	private float Dpush;
	private float lockbuzz;
	private int flow;
	private Sprite[] options;
	private float nvel;
	private Vector3 SunSize;
	private float creditroll;
	public Texture2D overlay;
	private bool endplayed;
	private Color box = Color.black;
	private float slowdown = 1f;
	
	void Start () {
		GPGWindow.gameObject.SetActive(false);

		if(Application.isMobilePlatform){
			Screen.autorotateToPortrait = false;
			Screen.autorotateToPortraitUpsideDown = false;
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;
			Screen.orientation = ScreenOrientation.AutoRotation;
		}

		// If the user is not yet signed in (and this is not the editor), it tries to sign in first
		// and opens the window only on success. In either case the declined flag and scores are
		// refreshed.
		GPG.onClick.AddListener(() => {
			if(!Social.localUser.authenticated && !Application.isEditor){
				Social.localUser.Authenticate(
					(bool b) => {
					    PlayerPrefs.SetString(dec,(!b).ToString());
						GameState.Instance.SetScores();
						if(b){
							GPGWindow.gameObject.SetActive(true);
						}
						return;
					}
				);
			} else {
				GPGWindow.gameObject.SetActive(true);
			}
			return;
		});

		PlayAchievementsButton.onClick.AddListener(() => {
			PlayGamesPlatform.Instance.ShowAchievementsUI();
			GPGWindow.gameObject.SetActive(false);
		});

		PlayLeaderboardsButton.onClick.AddListener(() => {
			PlayGamesPlatform.Instance.ShowLeaderboardUI();
			GPGWindow.gameObject.SetActive(false);
		});
		
		PlaySignoutButton.onClick.AddListener(() => {
			PlayGamesPlatform.Instance.SignOut();
			GPGWindow.gameObject.SetActive(false);
            PlayerPrefs.SetString(dec, true.ToString());
        });
		GiantDismissButton.onClick.AddListener(() => {
			GPGWindow.gameObject.SetActive(false);
		});
		
		SwipeHand.SetActive(Mobile);
		
		// Talky gets the three markers that follow the intro screens.
		Talky.talkies = (from m in Worlds.Skip(LogoCount).Take(3) select m.talky).ToList();

		Settings.Apply();
		Settings.Init();

		// When returning from play, the start-up warnings are hidden at once instead of fading.
		if(MenuCam.Playing){
			foreach(UnityEngine.UI.Graphic warning in warnings){
				warning.enabled = false;
			}
		}
		
		Debug.Log(LocalizationManager.FindAsset(ScriptLocalization.Images.Widget));
		Widget.SetTexture("_Indexed",(LocalizationManager.FindAsset(ScriptLocalization.Images.Widget) as Texture));
		Section.SetTexture("_Workaround",(LocalizationManager.FindAsset(ScriptLocalization.Images.ActCard) as Texture));
		
		PlayGamesPlatform.Activate();
		
		string decStr = PlayerPrefs.GetString(MenuCam.dec);
		// Compared against the string form of true, which matches how every sign-in callback
		// stores the result.
		bool declined = (decStr == true.ToString());

		// Signs in automatically unless the user declined before. The else branch also runs when
		// already signed in.
		if(!Social.localUser.authenticated && !declined){
			Social.localUser.Authenticate(
				(bool b) => {
					PlayerPrefs.SetString(MenuCam.dec,(!b).ToString());
					GameState.Instance.SetScores();
					return;
				}
			);
		} else {
			GameCenter = true;
			GameState.Instance.SetScores();
		}
		
		// Start defaults to the first world. The loop below moves it to the world named in
		// CurrentWorld or NewUnlock, and a later match wins.
		latest = LogoCount;
		SunSize = Sun.localScale;
		
		InputManager.OnActiveDeviceChanged += (d) => { Player.gamepad = true; };
		
		BasicLevelSelect.Continuing = false;
		Time.timeScale = 1f;
		if(!Debug.isDebugBuild){
			Cursor.visible = false;
		}
		// Markers without a widget get Vector3.zero, so the array stays aligned with marker
		// indices.
		wpos = Worlds.Select(w => w.Widget != null ? w.Widget.transform.position : Vector3.zero).ToArray();
		rot = transform.localRotation;
		pos = transform.position = Worlds[0].transform.position;
		fov = GetComponent<Camera>().fieldOfView;
		worldTotal = new int[Worlds.Count];
		worldCollected = new int[Worlds.Count];
		nitemareTotal = new int[Worlds.Count];
		nitemareCollected = new int[Worlds.Count];
		NitemareUnlocked =  new bool[]{ false, false, false, false, true, true, true, true, true};
		TrialUnlocked =  new bool[]{ false, false, false, false, true, true, true, true, true, true};
		
		options = new Sprite[]{ PlayChange, Trial, Nightmare };
		
		// Visits world markers only. The final credits marker is excluded.
		for(int i = LogoCount; i < Worlds.Count - 1; i ++){
			LevelMarker m = Worlds[i];
			
			if(m.talky.WorldName == MenuCam.CurrentWorld || m.talky.WorldName == MenuCam.NewUnlock){
				latest = i;
			}
			
			bool pass = true;
			bool nPass = true;
			for(int j = 0; j < m.talky.Levels.Length; j ++){
				LevelConvo level = m.talky.Levels[j];
				TotalDeaths += GameState.Instance.DeathCount(level);
				
				// Only levels before index 40 add to the coin totals and to the trial/nightmare
				// unlock checks. Deaths and collected coins are counted for every level.
				if(j < 40){
					worldTotal[i] += level.TotalCoins;
					nitemareTotal[i] += level.NightmareCoins;
					
					// A world unlocks trial mode only if every counted level is beaten. It unlocks
					// nightmare only if every counted level has all its regular coins.
					pass &= GameState.Instance.Beaten(level, false);
					nPass &= GameState.Instance.CoinCount(level, false) >= level.TotalCoins;

					totalCoins += level.TotalCoins;
					totalNitemare += level.NightmareCoins;
				}


                if (j == 40 && GameState.Instance.Beaten(level, false))
                {
                    FinishedWorlds[i - LogoCount] = true;
                }
                
				worldCollected[i] += GameState.Instance.CoinCount(level, false);
				nitemareCollected[i] += GameState.Instance.CoinCount(level, true);
				
				collectedCoins += GameState.Instance.CoinCount(level, false);
				collectedNitemare += GameState.Instance.CoinCount(level, true);
			}
			
			TrialUnlocked[i] = pass;
			NitemareUnlocked[i] = nPass;
		}
		
		// For example, 50 of 200 coins gives 0.25, shown as 25. With nightmare enabled the
		// nightmare fraction is added, so the value can exceed 1.
		percent = (float)collectedCoins / totalCoins + (NightmareModeEnabled ? ((float)collectedNitemare / totalNitemare) : 0f);
		Talky.UnlockedWorlds();
	}
	
	int latest;
	/// <summary>
	/// Turns the touches of this frame into one gesture. While the Google Play window is open it
	/// returns None.
	/// </summary>
	public MenuCam.Gesture Gestures() {
        if(GooglePlayWindowVisible){
            return MenuCam.Gesture.None;
        }
		if(Input.touchCount > 0){
			foreach(Touch t in Input.touches){
				if(t.phase == TouchPhase.Began){
					tpos = t.position;
					time = Time.time;
				} else if(t.phase == TouchPhase.Ended){
					Vector3 dir = t.position - tpos;
					float tim = Time.time - time;
					
					// Movement longer than 10% of the screen width counts as a swipe. Shorter
					// movement counts as a tap.
					if(Mathf.Abs(dir.magnitude) > 0.1f * Screen.width){
						if(tim < 0.5f){
							// The dominant axis decides the direction. A rightward swipe returns
							// Left, which steps back through the worlds, so content follows the
							// finger.
							if(Mathf.Abs(dir.x) > Mathf.Abs(dir.y)){
								if(dir.x > 0){
									return MenuCam.Gesture.Left;
								} else {
									return MenuCam.Gesture.Right;
								}
							} else {
								if(dir.y > 0){
									return MenuCam.Gesture.Up;
								} else {
									return MenuCam.Gesture.Down;
								}
							}
						}
					} else {
						
						// A tap shorter than one second records its position for the widget hit
						// test in Update.
						if(tim < 1f){
							click = t.position;
							return MenuCam.Gesture.Anywhere;
						}
					}
				}
			}
		}
		return MenuCam.Gesture.None;
	}

	public float fovPulseMagnitude = 1f;
	public float distancePulseMagnitude = 1f;
	public float wobbleMag = 1f;
	
	public Transform Sun;
	private float warnup = 0f;
	private float leader = 0f;
	private float leadervel = 0f;

	public UnityEngine.UI.Graphic[] warnings;

	bool leaderdown = false;
	int leaderindex = 0;
	bool online = false;
	bool scoresloaded = false;
	
	void Update () {
		mixer.SetFloat("SoundVol", Settings.Sound);
		mixer.SetFloat("MusicVol", Settings.Music);
		
		online = Social.localUser.authenticated && scoresloaded;
		
		// The leaderboard is available only on a world, in Trial mode, when signed in with scores
		// loaded, when a rank exists, and when no load is running.
		bool leaderboards = index >= LogoCount && index < Worlds.Count - 1 && MenuCam.Mode == GameMode.Trial && online && GameState.Instance.HasRank(Worlds[index].talky.WorldName) && load == null;
		
		GooglePlayWindowVisible = GPGWindow.gameObject.activeInHierarchy;
		
		GPG.interactable = !GooglePlayWindowVisible;
		Leaderboard.enabled = leaderboards;
		GPG.gameObject.SetActive(index >= LogoCount);
		
		// It is actually shown only while the leaderboard input is held or the leaderboard button
		// was touched. `leader` fades the panel over about 0.1 s.
		leaderboards = leaderboards && (Runput.LEADER || LeaderboardThing.Touched);
		leader = Mathf.SmoothDamp(leader, leaderboards?1:0, ref leadervel, 0.1f);
		
		// Rebuilds the board when the shown world changes.
		if(leaderboards && leaderindex != index){
			leaderindex = index;
			RebuildBoard();
		}
		
		Scoreboard.GetComponent<CanvasGroup>().alpha = leader;

		// Edge detection: the board rebuilds once per press, not on every held frame.
		if(Runput.LEADER){
			if(!leaderdown){
				leaderdown = true;
				RebuildBoard();
			}
		} else {
			leaderdown = false;
		}
		
		// Consumes the scores-ready flag once and marks scores as loaded, which enables `online`.
		if(GameState.NewScores){
			scoresloaded = true;
			RebuildBoard();
			GameState.NewScores = false;
		}
		
		// `warnup` reaches full opacity after 10 frames. Each warning then fades as `fadein`
		// grows, with the last warning going first. Each earlier one needs 0.25 more `fadein`, so
		// with three warnings the first one fades at 1.0.
		warnup += 0.1f;
		bool done = true;
		for(int i = 0; i < warnings.Length; i ++){
			float a = Mathf.Clamp01(warnup) - Mathf.Clamp01((fadein * 2f - (warnings.Length - 1 - i) * 0.5f));
			done &= a <= 0f;
			UnityEngine.UI.Graphic g = warnings[i];
			Color c = g.color;
			c.a = a;
			g.color = c;
		}
		
		if(done){
			foreach(UnityEngine.UI.Graphic warning in warnings){
				warning.enabled = false;
			}
		}
		
		// Music starts at the last intro screen and stays on from there.
		if(!TrailerMode && index >= LogoCount - 1){
			if(!music.isPlaying){
				music.Play();
			}
		}
		
		// `flow` is incremented twice per Update, and both the palette curve and the
		// `_XFrame`/`_YFrame` cycle read it.
		flow ++;
		
		Sun.localScale = SunSize * (nightmarish * 2f + 1);
		
		Camera cam = GetComponent<Camera>();
		
		Time.timeScale = 1;
		
		angle = Mathf.SmoothDamp(angle, index, ref lvel, 0.2f);
		nightmarish = Mathf.SmoothDamp(nightmarish, Mode == GameMode.Nightmare ? 1f : 0f, ref nvel, 0.5f);
		
		// Resets the smoothed value if SmoothDamp produced NaN.
		if(float.IsNaN(angle)) angle = index;
	
		// Equals 1 at even angles and 0 at odd ones. For angle 3, Round(1.5) is 2, which gives 1 -
		// 2*0.5 = 0. The two letterbox sides therefore swap widths between neighbouring worlds.
		float optimal = 1f - 2 * Mathf.Abs(Mathf.Round(angle * 0.5f) - angle * 0.5f);
		// Adds 0.2 of narrowing at angle 0, falling to 0 at the last marker.
		float tDist = (1f - Mathf.Clamp01(angle / (Worlds.Count - 1))) * 0.2f;
		// The letterbox fades in over the last intro screen: two screens before LogoCount on
		// desktop, one on mobile.
		float active = Mathf.Clamp01(angle - (LogoCount - (Mobile ? 1 : 2)));
		
		Shader.SetGlobalFloat("_PixelBoxWidth", Mathf.Floor(Screen.height / SmoothCam.PPP) * 0.2f);
		// The trailing term removes the letterbox as the angle moves onto the credits marker.
		Shader.SetGlobalFloat("_LetterBoxLeft", Mathf.Clamp01(Mathf.Lerp(1f, 0.8f, optimal) - tDist) * active - Mathf.Clamp01(angle - (Worlds.Count - 2)));
		Shader.SetGlobalFloat("_LetterBoxRight", (Mathf.Lerp(0.8f, 1f, optimal) - tDist) * active - Mathf.Clamp01(angle - (Worlds.Count - 2)));
		
		// Blends the palettes of the two markers around `angle`. The fractional part picks between
		// them and `nightmarish` picks between the basic and nightmare palettes.
		int i1 = Mathf.Max(Mathf.FloorToInt(angle), 0);
		ColorPalette.Set(Worlds[i1].Basic, 0);
		int i2 = Mathf.Min(Mathf.CeilToInt(angle), Worlds.Count-1);
		ColorPalette.Blend2D(Worlds[i2].Basic, Worlds[i1].Nightmare, Worlds[i2].Nightmare, angle % 1, nightmarish, 0);
		
		Shader.SetGlobalFloat("_Whiten", 1);
		
		ColorPalette.Curve(0.03f, flow / 120f, 0);
		
		// The fade-in starts only once the first intro screen is passed.
		if(index > 0){
			fadein += Player.NormalDeltaTime * 2;
		}
		
		ColorPalette.Multiply(Color.white * Mathf.Clamp01(fadein), 0);
		
		int options;
		// 0 means only Play, 1 adds Trial, and 2 also adds Nightmare. The values come from the
		// unlock arrays built in Start.
		if(!Preview || index == LogoCount){
			options = TrialUnlocked[index] ? (NightmareModeEnabled && NitemareUnlocked[index] ? 2 : 1) : 0;
		} else {
			options = 0;
		}
		int unlock = (int)MenuCam.Mode;
		
		// Input is read only while no scene load is running.
		if(load == null){
			Gesture gesture = Gestures();
			
			Vector2 targetPosition = Vector2.zero;
			float screenWidth = 0;
			bool clickedWithinBounds = false;
			
			// Projects the widget centre and its right edge to screen space and scales them by
			// Screen.height / pixelHeight. A tap counts as a hit when it lands within that
			// half-width radius.
			if(index >= LogoCount && index < Worlds.Count - 1){
				float ratio = (float)Screen.height / Camera.main.pixelHeight;
				targetPosition = Camera.main.WorldToScreenPoint(Worlds[index].Widget.bounds.center);
				screenWidth = ((Vector2)Camera.main.WorldToScreenPoint(Worlds[index].Widget.bounds.center + new Vector3(Worlds[index].Widget.bounds.extents.x, 0))-targetPosition).magnitude;
				targetPosition *= ratio;
				screenWidth *= ratio;
				if(gesture == MenuCam.Gesture.Anywhere){
					Debug.Log(screenWidth);
					Debug.Log(targetPosition);
					Debug.Log(click);
					clickedWithinBounds = (targetPosition - click).magnitude < screenWidth;
				}
			}
			if(index >= LogoCount){
				Playing = true;
			}
			// Jumps to the most recent world when the menu is reopened after play, switching to
			// Nightmare if that world allows it.
			if(index == 0 && Playing){
				angle = index = latest;
				
				if(NitemareUnlocked[index] && NightmareModeEnabled){
					Mode = GameMode.Nightmare;
				}
				pos = Worlds[index].transform.position;
			}
			// Back quits from the last intro screen and returns there from any world. Earlier
			// intro screens move forward instead.
			if(Runput.BACK){
				if(index == LogoCount - 1){
					Application.Quit();
				} else if(index > LogoCount - 1){
					index = LogoCount - 1;
					Playing = false;
				} else {
					index ++;
					whoosh.Play();
				}
            } else if((index < LogoCount - (Mobile ? 1 : 0) && ((gesture == MenuCam.Gesture.Anywhere && Mobile) || (Runput.ANY && !Mobile))) || (index == LogoCount - 1 && Mobile && gesture == MenuCam.Gesture.Right)){
				index ++;
				whoosh.Play();
			} else if(Runput.LEFT || gesture == MenuCam.Gesture.Left){
				if(index > LogoCount){
					index --;
                    whoosh.Play();
                    Lpush = 1f;
				}
            } else if(Runput.RIGHT || gesture == MenuCam.Gesture.Right){
				if(index < Worlds.Count - 1){
					index ++;
					if(index == Worlds.Count - 1){
						creditroll = 0;
					}
                    whoosh.Play();
					Rpush = 1f;
				}
            } else if(Runput.DOWN || gesture == MenuCam.Gesture.Down){
				unlock --;
                Dpush = 1f;
                
				if(options == 0){
					locked.Play();
                } else {
                    nav.Play();
                }
            } else if(Runput.UP || gesture == MenuCam.Gesture.Up){
				unlock ++;
                Upush = 1f;
                
                if(options == 0){
					locked.Play();
                } else {
                    nav.Play();
                }
			} else if(Runput.SELECT || clickedWithinBounds){
				if(index >= LogoCount && index < Worlds.Count - 1){
					// A world is selectable when enough total coins are collected. The Preview
					// marker stays locked.
					if(collectedCoins >= Worlds[index].talky.CoinThreshold || UnlockEverything){
					    if(index != Worlds.Count - 2 || !Preview){
					        bool canStart;
                            // Trial mode needs a signed-in user. Otherwise it tries to sign in and
                            // buzzes the widget.
                            if (Mode != GameMode.Trial) {
                                canStart = true;
                            } else {
                                canStart = Social.localUser.authenticated;
                            }

                            if (canStart){
                                flash = 0.2f;
                                loadstart.Play();
                                
                                string world = Worlds[index].talky.WorldName;
                                MenuCam.CurrentWorld = world;
                                MenuCam.NewUnlock = null;
                                
                                string current;
                                // Trial always starts from the world's first level, while other
                                // modes resume from the saved level.
                                if(Mode == GameMode.Trial){
                                	current = null;
                                } else {
                                	current = GameState.Instance.GetCurrent(world, Mode == GameMode.Nightmare);
                                }
                                
								Player.TotalCoins = 0;
                                Player.TotalDeaths = 0;
								
                                // Falls back to the first level in Talky.AllLevels for this world
                                // when the saved scene cannot be loaded.
                                if(!Application.CanStreamedLevelBeLoaded(current) || string.IsNullOrEmpty(current)){
									current = Talky.AllLevels.Where(l => l.WorldName == world).FirstOrDefault().FullName;
                                }

                                Talky.CurrentWorld = world;

								// Activation is held so the white fade can finish first. The else
								// branch of this block releases it.
								load = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(current);
								load.allowSceneActivation = false;
							} else {
								locked.Play();
								lockbuzz = 0.3f;
								Social.localUser.Authenticate(
									(bool b) => {
										PlayerPrefs.SetString(MenuCam.dec,(!b).ToString());
										if(b){
											GameState.Instance.SetScores();
										}
										return;
									}
								);
							}
						} else {
							locked.Play();
							lockbuzz = 0.3f;
						}
					} else {
						locked.Play();
						lockbuzz = 0.3f;
					}
				}
			}
			
			// Wraps the mode into 0..options. For example, with options 2, Down from 0 gives -1
			// and (-1 + 3) % 3 = 2. With options 0 the mode is always 0.
			unlock = (unlock + options + 1) % (options + 1);
			Mode = (GameMode)unlock;
			
			// World indices are clamped to the valid marker range. Intro indices pass through
			// unchanged.
			index = index >= LogoCount ? Mathf.Clamp(index, 1, Worlds.Count - 1) : index;
			
			// The camera target moves to the marker's nightmare anchor when in Nightmare mode.
			pos = Vector3.SmoothDamp(pos, Vector3.Lerp(Worlds[index].transform.position, Worlds[index].NitemarePos.position, Mode == GameMode.Nightmare ? 1 : 0), ref vel, 0.1f);
		} else {
			// While loading, the camera zooms in, the music pitch falls by 2% per frame (never
			// below 0.01), and the palette cycles.
			slowzoom += Time.deltaTime * 5;
			slowdown *= 0.98f;
			music.pitch = Mathf.Clamp(slowdown, 0.01f, 1);
			
			ColorPalette.Cycle((Time.time / 7) % 1, 0);
			
			if(fadeWhite > 0){
				// The white box fills over 0.25 s, plays the end sound at that point, and
				// activates the scene once 0.5 s have passed.
				float elapsed = (Time.time - fadeWhite) / 0.5f;
				box = Color.white * Mathf.Clamp01(elapsed);
				box.a = 1;
				
				if(elapsed > 0.5f && !endplayed){
					endplayed = true;
					loadend.Play();
					loadstart.Stop();
				}
				
				ColorPalette.Add(box, 0);
				
				if(elapsed > 1){
					FadeIn = 1;
					load.allowSceneActivation = true;
				}
			} else if(load.progress >= 0.9f){
				fadeWhite = Time.time;
			}
		}

		// The arrow pushes fade out in 5 frames and the up/down nudges in 10.
		Rpush = Mathf.Clamp01(Rpush - 0.2f);
		Lpush = Mathf.Clamp01(Lpush - 0.2f);
		
		Upush = Mathf.Clamp01(Upush - 0.1f);
		Dpush = Mathf.Clamp01(Dpush - 0.1f);
		
		MaterialPropertyBlock mpb = new MaterialPropertyBlock();
		// The right arrow shows from the last intro screen through the worlds. The left arrow
		// below needs one more step, and both hide on the credits.
		mpb.SetColor("_Color", new Color(1,1,1,Mathf.Clamp01(angle - (LogoCount - 1)) - Mathf.Clamp01(angle - (Worlds.Count - 2))));
		mpb.SetFloat("_Damage", Rpush);
		RightArrow.SetPropertyBlock(mpb);
		
		mpb = new MaterialPropertyBlock();
		mpb.SetFloat("_Damage", Lpush);
		mpb.SetColor("_Color", new Color(1,1,1,Mathf.Clamp01(angle - LogoCount) - Mathf.Clamp01(angle - (Worlds.Count - 2))));
		LeftArrow.SetPropertyBlock(mpb);
		
		for(int i = LogoCount; i < Worlds.Count - 1; i ++){
			// A widget is fully bright only when centred, and it dims with distance, the lock buzz
			// and the up/down nudge. A neighbour one step away gets 0.
			float f = 1f - Mathf.Clamp01(Mathf.Abs(angle - i) + lockbuzz + (Mathf.Clamp01(Upush + Dpush) * 0.3f));
			mpb = new MaterialPropertyBlock();
			mpb.SetColor("_Color", new Color(f,f,f,f));
			Worlds[i].Widget.SetPropertyBlock(mpb);
			
			// Below the coin threshold, or the Preview marker, shows the lock sprite. Otherwise
			// the sprite matches the current mode, or plain Play when no options exist.
			if(Worlds[i].talky.CoinThreshold > collectedCoins || (i == Worlds.Count - 2 && Preview)){
				Worlds[i].Widget.sprite = Lock;
			} else {
				if(options == 0){
					Worlds[i].Widget.sprite = Play;
				} else {
					Worlds[i].Widget.sprite = this.options[(int)Mode];
				}
			}
			Worlds[i].Widget.transform.position = wpos[i] + Vector3.up * (Upush - Dpush) * 0.5f;
		}
		
		// The pulse curve is sampled over a 2 s cycle. It drives both FOV and distance, and the
		// FOV never drops below 5.
		float heartbeat = pulse.Evaluate((Time.time % 2f) / 2f);
		cam.fieldOfView = Mathf.Max(fov + heartbeat * (fovPulseMagnitude + nightmarish * 3f) - slowzoom, 5);
		transform.position = pos + Vector3.forward * heartbeat * distancePulseMagnitude + new Vector3(Mathf.Cos(Time.time),Mathf.Sin(Time.time)) * wobbleMag;
		// Small oscillations give a wobble. `nightmarish` rolls the view up to 180 degrees.
		transform.localRotation = Quaternion.Euler(Mathf.Cos(Time.time), Mathf.Sin(Time.time * 1.3f), Mathf.Sin(Time.time * 1.5f) * 2f + 180f * nightmarish) * rot;
		
		// `flash` starts at 0.2 on select, so this gives full white, which then decays by
		// Time.deltaTime.
		Color flashie = Color.white * (flash / 0.2f);
		ColorPalette.Add(flashie, 0);
		
		if(index >= LogoCount && index < Worlds.Count - 1){
			top.text = Worlds[index].talky.WorldTitle;
			if(index == Worlds.Count - 2 && Preview){
				bottom.text = "Coming Soon!";
			} else if(Worlds[index].talky.CoinThreshold > collectedCoins){
				bottom.text = string.Format(ScriptLocalization.MainMenu.AtomiksNeeded, Worlds[index].talky.CoinThreshold - collectedCoins);
			} else if(index >= LogoCount + 1 && Worlds[index].talky.WorldName == MenuCam.NewUnlock){
				bottom.text = ScriptLocalization.MainMenu.WorldUnlocked;
			} else if(Mode == GameMode.Trial){
				bool signedIn = Social.localUser.authenticated;
				
				if(signedIn && online){
					string g = BasicLevelSelect.Highlight(BasicLevelSelect.Lookup("tab", true) + (Player.gamepad ? " / " + BasicLevelSelect.Lookup(Runput.isPlayStation ? "triangle" : "y", false) : string.Empty));
					int rank = GameState.Instance.GetRank(Worlds[index].talky.WorldName);
				    int friendRank = GameState.Instance.FriendRank(Worlds[index].talky.WorldName);
					
					string s = string.Format(ScriptLocalization.MainMenu.MarathonMode, GameState.Instance.GetScore(Worlds[index].talky.WorldName), rank, friendRank, g);
					
					// The first localized line holds '|' separated parts. The rank part is dropped
					// when the rank is 0, and the friend part when the friend rank is 0. Mobile
					// shows only that first line.
					string[] lines = s.Split('\n');
					string[] parts = lines[0].Split('|');
					lines[0] = parts[0] + (rank == 0 ? string.Empty : ("|" + parts[1] + (friendRank == 0? string.Empty : ("|" + parts[2]))));
					
					if(Mobile){
						s = lines[0];
					} else {
						s = lines[0] + "\n" + lines[1];
					}
					
					bottom.text = s;
				} else {
					bottom.text = string.Format(ScriptLocalization.MainMenu.MarathonModeOffline.Split('\n').FirstOrDefault(), GameState.Instance.GetScore(Worlds[index].talky.WorldName));
				}
			} else if(Mode == GameMode.Nightmare){
				bottom.text = string.Format(ScriptLocalization.MainMenu.NitemareMode, nitemareCollected[index] + "/" + nitemareTotal[index]);
			} else {
				bottom.text = string.Format(ScriptLocalization.MainMenu.ScavengerMode, worldCollected[index] + "/" + worldTotal[index]);
			}
		} else if(index == LogoCount - 1 && !MenuCam.Mobile){
			top.text = string.Format(ScriptLocalization.MainMenu.Quit);
			bottom.text = percent > 0 ? (string.Format(ScriptLocalization.MainMenu.TotalAtomiks, Mathf.FloorToInt(percent * 100)) + "\n" + string.Format(ScriptLocalization.PauseMenu.Deaths, TotalDeaths)) : (ScriptLocalization.MainMenu.Start);
		} else {
			top.text = string.Empty;
			bottom.text = string.Empty;
		}
		if(load != null){
			bottom.text = ScriptLocalization.MainMenu.Loading;
		}
		
		flash = Mathf.Clamp01(flash - Time.deltaTime);
		// The lock buzz shrinks by 10% per frame.
		lockbuzz = Mathf.Clamp01(lockbuzz * 0.9f);
		
		Shader.SetGlobalFloat("_ppp", SmoothCam.PPP);
		
		flow ++;
		
		// Steps through an 8x8 grid of cells, one cell per `flow` value.
		Shader.SetGlobalFloat("_XFrame", flow % 8);
		Shader.SetGlobalFloat("_YFrame", 7 - (flow / 8) % 8);
		
		Shader.SetGlobalFloat("_ScreenRatio", Camera.main.aspect);
		
		// Sampled before the leaderboard dimming below, so text and panel colours keep full
		// brightness.
		Color over = ColorPalette.Sample(51, 0);

		// When the leaderboard is fully shown, the palette is halved and half desaturated. When
		// hidden, shade clamps to 1 and leaves it unchanged.
		float shade = Mathf.Clamp01(1.5f - leader);

		ColorPalette.Multiply(Color.white * shade, 0);
		ColorPalette.Desaturate(1 - shade, 0);
		ColorPalette.SetIndices(4);
		ColorPalette.Rotate(0.03f * (1 + nightmarish) * 0.05f, -0.015f * (1 + nightmarish), 4);
		ColorPalette.Apply();

		Scoreboard.FriendsBox.color = Scoreboard.WorldScores.color = Scoreboard.FriendScores.color = Scoreboard.WorldNames.color = Scoreboard.FriendNames.color = Scoreboard.WorldBox.color = over;
		
		// The credits panel fades in as the angle reaches the last marker.
		Credits.color = new Color(0,0,0, Mathf.Pow( Mathf.Clamp01(angle - (Worlds.Count - 2)), 2));
		// Holds at the start for 1 s, then scrolls over 40 s. The roll timer wraps at 41, so it
		// repeats.
		float p = Mathf.Clamp01((creditroll - 1) / 40);
		Credits.rectTransform.anchorMin = new Vector2(0.125f, p);
		Credits.rectTransform.anchorMax = new Vector2(0.875f, p);
		Credits.rectTransform.pivot = new Vector2(0.5f, 1 -  p);
		
		Shader.SetGlobalColor("_LetterLineColor", over);
		Shader.SetGlobalColor("_LetterBoxColor", box + flashie);
		
		top.color = over;
		bottom.color = over;
		
		if(index == Worlds.Count - 1){
			creditroll += Time.deltaTime;
			creditroll = creditroll % 41f;
		}
	}
}
