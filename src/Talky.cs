/*
 * Runs the presentation between levels of one world: the act cards, the character dialogue before
 * each level, and the end-of-world and credits screens. Start localizes the level and act text,
 * builds the act card and decides whether the scene opens with a world intro. Next then chooses
 * between an act card, loading the next level, pausing at a lock, or the end screen. Load starts
 * an async scene load with activation held back, and Play starts the dialogue, whose timer in
 * Update later releases the activation. The State setter resets the shared visuals on each change,
 * and Update animates whichever state is active. The public statics screenfade, screenwhite and
 * SmoothCam.flyaway are cleared at the top of each Update and raised again by the active branch.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;
using Arabic = ArabicSupport;
using UnityEngine.SceneManagement;

public class Talky : MonoBehaviour
{

	/// <summary>
	/// Backing store for Talkies; it stays null until the first access in play mode.
	/// </summary>
	public static List<Talky> talkies;

	/// <summary>
	/// Seconds the dialogue lasts; currentTime runs from 0 up to this value, and Play resets it to
	/// 5.
	/// </summary>
	public float Length = 5;
	/// <summary>
	/// Seconds of fade at each end of the dialogue, which also bounds the window in which a skip is
	/// accepted.
	/// </summary>
	public float transition = 0.5f;
	/// <summary>
	/// Seconds, counted after the opening transition, over which the dialogue text is typed out.
	/// </summary>
	public float textTime = 0.5f;

	/// <summary>
	/// Used in place of the level's own character when the mode is Nightmare.
	/// </summary>
	public Character DeathCharacter;
	public Image full;
	public Color Base;
	/// <summary>
	/// Enabled only while the dialogue visibility is above zero; every State change disables them.
	/// </summary>
	public Graphic[] Hiders;
	/// <summary>
	/// Taken from ActScreen.bottomTitles. It is indexed by act number, while entries 4, 5 and 6 are
	/// used for the trial and top titles.
	/// </summary>
	Sprite[] actTitles;
	/// <summary>
	/// The full line of dialogue that Update reveals character by character.
	/// </summary>
	string talk = string.Empty;

	[NonSerialized]
	public Image Character;

    public Text text;
    public Text LevelName;

    float currentTime;


	public AnimationCurve curve;







	/// <summary>
	/// The character animation that is sampled by time each frame during Playing.
	/// </summary>
	AnimationClip clip;

	public AudioMixer mixer;
	public AudioSource voice;

	public List<Text> actTexts;
	/// <summary>
	/// The Graphic of each direct child of the ActCard, in child order. The State setter writes to
	/// entries 0 to 4, so the prefab's child order matters.
	/// </summary>
	List<Graphic> actStuff;
	public Graphic EndScreen;
    public float ReducedVolume = -10;




	[Range(0, 1)]
	public float Ammount;

    public static float screenfade = 0;
    public static float screenred = 0;

    CameraMan cam;
    Player player;
    [NonSerialized]
    public bool firstWorld;
    public AudioSource music;
    public AudioSource wind;
    ActScreen actScreen;

    int fontsize;

    /// <summary>
    /// The pending async scene load. Next does nothing while it is set, and Init clears it.
    /// </summary>
    AsyncOperation levelLoad;

    public ActText[] Texts;

    public LevelConvo[] Levels;

    /// <summary>
    /// Concatenates the Levels of every world in Talkies order.
    /// </summary>
    public static LevelConvo[] AllLevels
    {
        get
        {
            return Talkies.Select(t => t.Levels.AsEnumerable()).Aggregate((t1, t2) => t1.Concat(t2)).ToArray();
        }
    }

    /// <summary>
    /// Filled lazily by Current from the scene path, and then by Start from the current level.
    /// </summary>
    public static string CurrentWorld;

    public AudioClip Track;

    /// <summary>
    /// One-shot flags: Next reads them and clears them straight away.
    /// </summary>
    public static bool OmegaOverride = false;
    public static bool CreditsOverride = false;

    [NonSerialized]
    public float loadT = 0f;

    /// <summary>
    /// Outside play mode the three prefabs are reloaded on every access. In play mode they are
    /// loaded once and kept.
    /// </summary>
    public static List<Talky> Talkies
    {
        get
        {
            if (!Application.isPlaying || talkies == null)
            {
                Debug.Log("Things just got expensive: Loading heavy talkies.");
                talkies = new[] { "TalkyFuntown", "TalkySpace", "TalkyLava" }.Select(s => Resources.Load<GameObject>(s).GetComponent<Talky>()).ToList();
            }
            return talkies;
        }
    }

    /// <summary>
    /// Levels per act. skippable is how many of an act may stay unbeaten and still unlock the next
    /// act, so 10 - 2 = 8 beaten levels are needed.
    /// </summary>
    public static int actCount = 10;

    public static int skippable = 2;

    /// <summary>
    /// Tracks skip input for the dialogue: 0 is the start, 1 means a frame with no input was seen,
    /// 2 means a press after that release. A button held from before the dialogue therefore never
    /// skips it.
    /// </summary>
    private int input = 0;

    /// <summary>
    /// Fade-out progress from 0 to 1 on the end and credits screens, after input.
    /// </summary>
    float exit = 0;

    [NonSerialized]
    public bool exiting;

    [NonSerialized]
    public bool crediting;

    /// <summary>
    /// One-based position of the current level within its world, for example 3 for the third level.
    /// </summary>
    public static int LevelMultiplier = 1;

    /// <summary>
    /// AnimateAct picks entry floor(t * 4) with t clamped to 0.99. A fading graphic therefore steps
    /// from clear through the three colours: t &lt; 0.25 gives clear and t &gt;= 0.75 gives the
    /// last colour.
    /// </summary>
    public Color[] ActText = new[] {
		Color.clear,
		new Color(228/255f, 000/255f, 089/255f),
		new Color(242/255f, 062/255f, 022/255f),
		new Color(255/255f, 211/255f, 032/255f),
	};

	public Color ActTint = new Color(228/255f, 000/255f, 089/255f);

    public static float screenwhite = 0;
    public int CoinThreshold;
    public string WorldName;

    /// <summary>
    /// These three caches are built once by UnlockedWorlds and never rebuilt.
    /// </summary>
    public static string[] LevelNames;
    public static Dictionary<string, int> Thresholds;

    public static Dictionary<string, string> WorldTitles;

    /// <summary>
    /// Takes the dialogue visibility v from 0 to 1. It drives the letterbox shader globals and
    /// slides the character and text in, and in Trial mode it keeps the letterbox closed.
    /// </summary>
    void Animate(float v)
    {
        foreach (var h in GetComponentsInChildren<Character>().Select(c => c.GetComponent<Image>()))
        {
            h.enabled = false;
        }

        // Ease-out of v: v = 0.5 gives f = 0.75.
        float f = 1 - (1 - v) * (1 - v);
        if (MenuCam.Mode != GameMode.Trial)
        {
            // The width is a quarter of the screen height measured in SmoothCam.PPP units, floored
            // before the division.
            Shader.SetGlobalFloat("_PixelBoxWidth", Mathf.Floor(Screen.height  / SmoothCam.PPP) / 4);
            Shader.SetGlobalFloat("_LetterBoxLeft", f);
            Shader.SetGlobalFloat("_LetterBoxRight", Mathf.Clamp(f, 0, 0.8f));
            if (f > 0)
            {
                var c = Base;
                c.a = f;
                screenfade = Mathf.Clamp01(Mathf.Max(f, screenfade));

                Shader.SetGlobalColor("_LetterLineColor", text.color);
                Shader.SetGlobalColor("_LetterBoxColor", Base);

                float v3 = curve.Evaluate(v);
                // With an amount of -1 and t = 1 - v3, the character sits one full anchor height
                // below its place when v3 = 0 and rests at ymin..ymax when v3 = 1.
                LerpRect(Character.GetComponent<RectTransform>(), Character.GetComponent<Character>().ymin, Character.GetComponent<Character>().ymax, -1, 1 - v3);
                Character.GetComponent<Image>().enabled = true;
                // The text box moves up by one anchor height while it is hidden, and into place as
                // v3 reaches 1.
                LerpRect(text.GetComponent<RectTransform>(), 1, 1, 1, 1 - v3);
            }
        }
        else
        {
            Shader.SetGlobalFloat("_PixelBoxWidth", Mathf.Floor(Screen.height / SmoothCam.PPP) / 4);
            Shader.SetGlobalFloat("_LetterBoxLeft", 0);
            Shader.SetGlobalFloat("_LetterBoxRight", Mathf.Clamp(0, 0, 0.8f));
            if (f > 0)
            {
                screenfade = Mathf.Clamp01(Mathf.Max(f, screenfade));
            }
        }
    }

	/// <summary>
	/// Shifts both y anchors by ammount * t. The interpolation is unclamped, so curve values
	/// outside 0..1 carry the rect past either end.
	/// </summary>
	void LerpRect(RectTransform rect, float ymin, float ymax, float ammount, float t)
	{
		Vector2 min = rect.anchorMin;
		Vector2 max = rect.anchorMax;
		min.y = Mathf.LerpUnclamped(ymin, ymin + ammount, t);
		max.y = Mathf.LerpUnclamped(ymax, ymax + ammount, t);
		rect.anchorMin = min;
		rect.anchorMax = max;
	}

	// Use this for initialization
	void Start()
	{
        // Cached before any Play call, because Play overwrites text.fontSize from this base value.
        fontsize = text.fontSize;
        for (int i = 0; i < Levels.Length; i++)
        {
            LevelConvo convo = Levels[i];
            convo.LevelDescription = I2.Loc.ScriptLocalization.Get(convo.NameLoc);
            // TextLoc takes the level's index and the nightmare flag, so each level gets a normal
            // and a nightmare text.
            convo.Text = I2.Loc.ScriptLocalization.Get(convo.TextLoc(i, false));
            convo.NitemareText = I2.Loc.ScriptLocalization.Get(convo.TextLoc(i, true));
        }
        // Trial mode replaces only the first act's lines. Other modes look up three lines for each
        // act of this world.
        if (MenuCam.Mode == GameMode.Trial)
        {
            var act = Texts[0];
            act.Line1 = I2.Loc.ScriptLocalization.Misc.TrialLine1;
            act.Line2 = I2.Loc.ScriptLocalization.Misc.TrialLine2;
            act.Line3 = I2.Loc.ScriptLocalization.Misc.TrialLine3;
        }
        else
        {
            for (int i = 0; i < Texts.Length; i++)
            {
                var act = Texts[i];
                act.Line1 = I2.Loc.ScriptLocalization.Get(act.Loc(WorldName, i, 0));
                act.Line2 = I2.Loc.ScriptLocalization.Get(act.Loc(WorldName, i, 1));
                act.Line3 = I2.Loc.ScriptLocalization.Get(act.Loc(WorldName, i, 2));
            }
        }
        // Inserts a direction prompt into two Funtown levels, with a second line added when a
        // gamepad is used. If either level is missing, Start returns here and all the setup below
        // is skipped.
        if (CurrentWorld == "Funtown")
        {
            var hazardust = Levels.FirstOrDefault(l => l.FullName == "Funtown/Hazardust");
            var gaxt = Levels.FirstOrDefault(l => l.FullName == "Funtown/EnterGaxt");
            if (gaxt == null || hazardust == null)
                return;
            string right = "`    " + (Player.gamepad ? "/ >\n" : string.Empty);
            string left = "^    " + (Player.gamepad ? "/ <\n" : string.Empty);
            gaxt.Text = string.Format(I2.Loc.ScriptLocalization.Get(gaxt.TextLoc(0, false)), right);
            hazardust.Text = string.Format(I2.Loc.ScriptLocalization.Get(hazardust.TextLoc(1, false)), left);
        }

        // The card is parented with worldPositionStays false, so it keeps its prefab layout under
        // this canvas.
        var go = Instantiate<GameObject>(Resources.Load<GameObject>("ActCard"));
        actScreen = go.GetComponent<ActScreen>();
        actTitles = actScreen.bottomTitles;
        fadeintime = actScreen.FadeInTime;
        go.transform.SetParent(this.transform, false);
		actStuff = go.transform.Cast<Transform>().Select(g => g.GetComponent<Graphic>()).ToList();

        // Must come after actStuff is filled, because the setter loops over it.
        State = TalkyState.None;
		foreach (var h in Hiders)
		{
			h.enabled = false;
		}
		if (Credits != null)
		{
			Credits.GetComponent<Image>().enabled = false;
		}
		foreach (var h in GetComponentsInChildren<Character>().Select(c => c.GetComponent<Image>()))
		{
			h.enabled = false;
		}
		loadT = 0;
		text.enabled = false;
		EndScreen.enabled = false;
        // Starting at Length makes the dialogue timer begin in its finished position.
        currentTime = Length;



        Init();
        var current = Current;

        if (current == null)
            return;

        CurrentWorld = current.WorldName;
        // Counts the levels before Current in this world; the third level gives 3.
        LevelMultiplier = Levels.Where(l => l.WorldName == CurrentWorld).TakeWhile(l => l != Current).Count() + 1;

        if (Track != null)
        music.clip = Track;

        // This is the world intro: the first level of the world, not yet beaten or in Trial mode.
        // Nightmare mode skips the card and starts the dialogue at once. Every other level
        // requests a pause and plays the jump sound.
        if (current == Levels.First(l => l.WorldName == current.WorldName) && (MenuCam.Mode == GameMode.Trial || !GameState.Instance.Beaten(current.FullName)))
        {
            Player.Paused = false;
            BasicLevelSelect.Continuing = true;
            if (MenuCam.Mode != GameMode.Nightmare)
            {
                State = TalkyState.StartWorld;
                exit = 0f;
                exiting = false;
                if (!MenuCam.TrailerMode)
                {
                    wind.Play();
                }
                // Pushes the game mix down until the dialogue sets GameVolume back to 0.
                mixer.SetFloat("GameVolume", -81);
            }
            else
            {
                blackened = true;
                Play(Current);
                if (!MenuCam.TrailerMode)
                {
                    music.Play();
                }
            }
        }
       else if (current != null)
        {
            Player.pauseRequest = true;
            player.jumpsound.Play();
        }
	}

	/// <summary>
	/// The active scene path between the first '/' and the first '.', for example
	/// "Assets/Funtown/Hazardust.unity" gives "Funtown/Hazardust".
	/// </summary>
	public string CurrentName
	{
		get
		{
			var path = SceneManager.GetActiveScene().path;
			int start = path.IndexOf('/') + 1;
			int len = path.IndexOf('.') - start;
			return path.Substring(start, len);
		}
	}

	/// <summary>
	/// First sets CurrentWorld if it is unset, from the scene name's prefix or from the first
	/// level. Returns the level of that world whose FullName matches the scene, or null if none
	/// does.
	/// </summary>
	public LevelConvo Current
	{
		get
		{
            if (CurrentWorld == null)
            {
                if (CurrentName.IndexOf('/') != -1)
                {
                    CurrentWorld = CurrentName.Substring(0, CurrentName.IndexOf('/'));
                }
                else
                {
                    CurrentWorld = Levels.First().WorldName;
                }
            }
          return Levels.Where(l => l.WorldName == CurrentWorld).SkipWhile(l => l.FullName != CurrentName).FirstOrDefault();
		}
	}

    /// <summary>
    /// Returning to the menu scene unpauses and destroys this object. Any other scene refetches the
    /// camera and player.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        if (SceneManager.GetActiveScene().path.Contains("NewMenu/NewMenu"))
        {
            Player.Paused = false;
            Destroy(gameObject);
        }
        else
        {
            Init();
       }
    }

    public void Init()
    {
        cam = CameraMan.Get();
        player = Player.Get();        
        levelLoad = null;
    }

    /// <summary>
    /// The level after Current in this world, or null when Current is last or null.
    /// </summary>
    public LevelConvo GetNext()
    {
        return Levels.Where(l => l.WorldName == CurrentWorld).SkipWhile(l => l != Current).Skip(1).FirstOrDefault();
    }

    /// <summary>
    /// True only when each of the first 40 levels holds all of its coins, using the non-nightmare
    /// count.
    /// </summary>
    public bool Complete()
    {
        foreach(var l in Levels.Take(40))
        {
            if (GameState.Instance.CoinCount(l, false) < l.TotalCoins)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Called after a level ends. t is the next level's index in its world, or Levels.Length when
    /// there is none. Levels at index 40 and above are allowed only in Nightmare mode, or in Normal
    /// mode once Complete is true. An unlocked level at an act boundary gets a card first:
    /// finishing index 9 gives t = 10, and 10 % 10 == 0. A locked level pauses the player. No next
    /// level leads to the end screen or the credits.
    /// </summary>
    public void Next()
    {
        if (levelLoad != null)
        {
            return;
        }
        var current = Current;
        var next = GetNext();
        if (OmegaOverride)
        {
          next = Levels[40];
          OmegaOverride = false;
        }
        // OmegaOverride has already replaced next with Levels[40] for this one call.
        int t = next != null ? IndexOf(next) : Levels.Length;
        var complete = Complete();
        if (next != null && (t < 40 || MenuCam.Mode == GameMode.Nightmare || (MenuCam.Mode == GameMode.Normal && complete)))
        {
            if (t < Unlocked())
            {
                if (t % actCount == 0 && MenuCam.Mode == GameMode.Normal && t < 40)
                {
                    State = TalkyState.ActScreen;
                }
                else
                {
                    Load(next);
                }
            }
            else
            {
                BasicLevelSelect.Continuing = false;
                player.Pause();
            }
        }
        else
        {
            State = CreditsOverride ? TalkyState.Credits : TalkyState.EndWorld;
            CreditsOverride = false;
        }
    }

    /// <summary>
    /// Position of convo among the levels of its own world, matched by FullName; -1 if it is
    /// absent.
    /// </summary>
    public int IndexOf(LevelConvo convo)
    {
        return Levels.Where(l => l.WorldName == convo.WorldName).Select(l => l.FullName).ToList().IndexOf(convo.FullName);
    }

    /// <summary>
    /// Checks each full block of actCount levels. A block with at least actCount - skippable beaten
    /// levels unlocks the block after it, and the last qualifying block sets the result. For
    /// example, with 8 beaten in block 0 and 5 in block 1, final = 2 and 20 levels are unlocked;
    /// none qualifying gives 10. A partial trailing block is never counted.
    /// </summary>
    public int Unlocked()
    {
        var c = Levels.Where(l => l.WorldName == CurrentWorld).Select(c2 => GameState.Instance.Beaten(c2, MenuCam.Mode == GameMode.Nightmare)).ToArray();
        int final = 1;
        for (int i = 0; i < c.Length / actCount; i++)
        {
            if (c.Skip(i * actCount).Take(actCount).Where(b => b).Count() >= actCount - skippable)
            {
                final = i + 2;
            }
        }
        int unlocked = final * actCount;
        // In preview mode, worlds other than Funtown are capped at 20 levels.
        return MenuCam.Preview && WorldName != "Funtown" ? Mathf.Min(unlocked, 20) : unlocked;
    }

    /// <summary>
    /// Activation is held back until the LoadingMenu branch has faded for one second.
    /// </summary>
    public void LoadMenu()
    {
        levelLoad = SceneManager.LoadSceneAsync("NewMenu/NewMenu");
        levelLoad.allowSceneActivation = false;
        State = TalkyState.LoadingMenu;
        loadT = 0;
    }

    /// <summary>
    /// Starts the scene load held back, records it as the current level in the save unless in Trial
    /// mode, and starts its dialogue. The Playing branch releases the activation.
    /// </summary>
    public void Load(LevelConvo next)
    {
        Debug.Log("Got here with " + next.FullName);
        BasicLevelSelect.Continuing = true;
        LevelMultiplier = Levels.Where(l => l.WorldName == CurrentWorld).TakeWhile(l => l != next).Count() + 1;
        levelLoad = SceneManager.LoadSceneAsync(next.FullName);
        levelLoad.allowSceneActivation = false;
        if (MenuCam.Mode != GameMode.Trial)
        {
            GameState.Instance.SetCurrent(next, MenuCam.Mode == GameMode.Nightmare);
        }
        Play(next);
    }

    public void Play(LevelConvo convo)
    {
        // Scales the cached size by the aspect ratio over 4:3; at 16:9 a base size of 30 becomes
        // 40.
        this.text.fontSize = Mathf.FloorToInt(fontsize / 1.3333334f * ((float)Screen.width / Screen.height));
        var nightmare = MenuCam.Mode == GameMode.Nightmare;
        State = TalkyState.Playing;
        var clip = nightmare ? convo.NitemareAnimation : convo.Animation;
        float start = nightmare ? convo.NitemareVoiceStart : convo.VoiceStart;
        var c = nightmare ? DeathCharacter : convo.Character;
        Character = c.GetComponent<Image>();
        // The first Play after startup skips the character's own sound; later calls play it
        // outside Trial mode.
        if (!startup)
        { 
            if (MenuCam.Mode != GameMode.Trial)
            {
                c.GetComponent<AudioSource>().Play();
            }
        }
        else
        {
            startup = false;
        }
        this.text.color = c.Text;
        this.LevelName.color = c.LevelNameColor;
        // Shows the one-based position and the name, for example "3. " followed by the
        // description.
        this.LevelName.text = (Levels.Where(c2 => c2.WorldName == CurrentWorld).TakeWhile(c2 => c2 != convo).Count() + 1) + ". " + convo.LevelDescription;
        Base = c.Background;

        talk = nightmare ? convo.NitemareText : convo.Text;
        Length = 5;
        // Resetting both values restarts the Playing timeline from its opening fade.
        currentTime = 0;
        voice.clip = c.voice;
        voice.time = start;
        // The voice loops from its start offset until the dialogue reaches Length.
        voice.loop = true;
        if (MenuCam.Mode != GameMode.Trial)
        {
            voice.Play();
        }
        this.clip = clip;
        input = 0;
    }

    public void SetTallyVis(float a)
    {
        player.score.hud.alpha = a;
	}

    private float fadeintime = 0.2f;

    TalkyState state;

    public string WorldTitle
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get("MainMenu/" + WorldName);
        }
    }

    /// <summary>
    /// Sums the coins over the first 40 levels of every world and returns each world whose
    /// CoinThreshold is at or below that total. Two worlds sharing a WorldName would make
    /// ToDictionary throw.
    /// </summary>
    public static string[] UnlockedWorlds()
    {
        if (LevelNames == null)
        {
            LevelNames = Talkies.SelectMany(t => t.Levels.Take(40)).Select(c => c.FullName).ToArray();
        }
        if (Thresholds == null)
        {
            Thresholds = Talkies.ToDictionary(c => c.WorldName, c => c.CoinThreshold);
        }
        if (WorldTitles == null)
        {
            WorldTitles = Talkies.ToDictionary(c => c.WorldName, c => c.WorldTitle);
        }

        var count = LevelNames.Select(c => GameState.Instance.CoinCount(c)).Sum();
        return Thresholds.Where(kp => kp.Value <= count).Select(t => t.Key).ToArray();
    }
    bool startup = true;
    public string Message { get; set; }

    public enum TalkyState
    {
        None,
        LoadingMenu,
        StartWorld,
        ActScreen,
        EndWorld,
        Playing,
        Credits
    }

    public static bool blackened;

    /// <summary>
    /// Every assignment resets the shared visuals. Act-card graphics are enabled only for
    /// StartWorld and ActScreen, and turned clear so AnimateAct fades them in. Characters and
    /// Hiders are hidden, and exit, loadT and exiting are cleared. The card states also start the
    /// wind.
    /// </summary>
    public TalkyState State
    {
        get { return state; }
        set {
            state = value;
            foreach (var h in actStuff)
            {
                h.enabled = State == TalkyState.StartWorld || State == TalkyState.ActScreen;
                h.color = Color.clear;
            }
            foreach (var h in GetComponentsInChildren<Character>().Select(c => c.GetComponent<Image>()))
            {
                h.enabled = false;
            }
            foreach (var h in Hiders)
            {
                h.enabled = false;
            }
            EndScreen.enabled = state == TalkyState.EndWorld || state == TalkyState.Credits;
            if (state == TalkyState.EndWorld || state == TalkyState.Credits)
            {
                // Index 39 picks the EndText key and any other index picks OmegaEndText, both
                // under the world's name.
                EndScreen.GetComponent<Text>().text = MenuCam.Mode == GameMode.Trial ? I2.Loc.ScriptLocalization.Misc.TrialEndingCard : I2.Loc.ScriptLocalization.Get(Current.WorldName + (IndexOf(Current) == 39 ? "NormalText/EndText" : "NormalText/OmegaEndText"));
            }
            exit = 0;
            loadT = 0;
            exiting = false;
            if (state == TalkyState.EndWorld || state == TalkyState.ActScreen || state == TalkyState.StartWorld || state == TalkyState.Credits)
            {
                if (!MenuCam.TrailerMode)
                {
                    wind.Play();
                }
            }

            if (State == TalkyState.StartWorld || State == TalkyState.ActScreen)
            {
                // Picks the act text by (index+1)/actCount. The first level of the world gives 0,
                // and the level just before each tenth gives the next act. Texts needs an entry for
                // each act reached.
                var index = (IndexOf(Current) + 1) / actCount;
                actStuff[2].GetComponent<Text>().text = Texts[index].L1;
                actStuff[3].GetComponent<Text>().text = Texts[index].L2;
                actStuff[4].GetComponent<Text>().text = Texts[index].L3;
                if (MenuCam.Mode == GameMode.Trial)
                {
                    // Trial mode uses titles 4 and 5. Otherwise entry 6 is the top title and the
                    // act index picks the bottom one.
                    actStuff[1].GetComponent<Image>().sprite = actTitles[4];
                    actStuff[0].GetComponent<Image>().sprite = actTitles[5];
                } else
                {
                    actStuff[0].GetComponent<Image>().sprite = actTitles[6];
                    actStuff[1].GetComponent<Image>().sprite = actTitles[index];
                }
                
            }

            if (state == TalkyState.EndWorld || state == TalkyState.Credits)
            {
                // Leaving a world stores its first level as the current level.
                GameState.Instance.SetCurrent(Levels.Where(l => l.WorldName == CurrentWorld).First(), MenuCam.Mode == GameMode.Nightmare);
            }
        }
        
    }
    public Image Credits;
    public AudioSource CreditTrack;

    /// <summary>
    /// screenfade rises at twice loadT, and at 1 the camera flies away. Child i starts at max(i -
    /// 0.8, 0) / 2 + 1, so children 0 to 4 start at 1, 1.1, 1.6, 2.1 and 2.6. Each ramps up over
    /// fadeintime and drops to clear within 0.25 once loadT passes endTime.
    /// </summary>
    public void AnimateAct(float loadT)
	{
		screenfade = Mathf.Max(Mathf.Clamp01(loadT) * 2, screenfade);
		if (screenfade >= 1)
        {
            SmoothCam.flyaway = true;
        }
        for (var i = 0; i < actStuff.Count; i++)
		{
			float offset = Mathf.Max(i - 0.8f, 0) / 2 + 1;
            float endAnim = Mathf.Clamp01(loadT - endTime);
            float t = Mathf.Clamp01((loadT - offset) / fadeintime) - endAnim * 4;
			actStuff[i].color = ActText[Mathf.FloorToInt(Mathf.Clamp(t, 0, 0.99f) * ActText.Length)];
		}
	}

	/// <summary>
	/// The point where the card starts leaving: 2.6 plus the card's fade-in time, so 2.8 with a
	/// fade-in of 0.2.
	/// </summary>
	float endTime
	{
		get
		{
            return 2.4f + 0.2f + fadeintime;
		}
	}

	// Update is called once per frame

	void Update()
    {
        // The shared screen values are rebuilt from zero each frame by the active branch.
        screenwhite = 0;
        screenfade = 0;
        SmoothCam.flyaway = false;
        // Outside the card and end states the wind fades out over five seconds and then stops.
        if (wind.isPlaying && State != TalkyState.EndWorld && State != TalkyState.StartWorld && State != TalkyState.Credits)
        {
            wind.volume = Mathf.Clamp01(wind.volume - Player.DeltaTime / 5);
            if (wind.volume == 0)
            {
                wind.Stop();
            }
        }
        if (State == TalkyState.StartWorld)
        {
            player.hvel = 0;
            // loadT advances by a third of a unit per second. Until exiting, it is held at endTime
            // so the card stays up.
            loadT += Player.NormalDeltaTime / 3f;
            if (!exiting)
			loadT = Mathf.Clamp(loadT, 0, endTime);
            SetTallyVis(0);
            AnimateAct(loadT);
            SmoothCam.flyaway = true;
            screenwhite = screenfade < 1 ? 1 : 0;
            blackened = screenfade < 1;
            var pressed = Runput.ANY;
            
            if (!exiting)
            {
                // Trial mode advances on its own, without input.
                if (pressed || MenuCam.Mode == GameMode.Trial)
                {
                    if (loadT >= endTime)
                    {
                        exiting = true;
                        actScreen.ActCardExit.Play();
                    }
                    else if (loadT > 1f && pressed)
                    {
                        // A press jumps loadT to the next child's start time: 1.3 gives (ceil(1.4)
                        // - 0.8) / 2 + 1 = 1.6, and 1.7 gives 2.1.
                        loadT = (Mathf.Ceil((loadT- 1f) * 2 + 0.8f) - 0.8f) / 2 + 1f;
                        player.levelselect.navSound.Play();
                    }
                }
            }

            if (exiting)
            {
                // extra grows from 0 after endTime. At 1, three seconds later, the dialogue
                // starts, and Play switches State to Playing.
                float extra = Mathf.Clamp01(loadT - endTime);
                screenfade -= extra;
                if (extra >= 1)
                {
                    blackened = true;
                    Play(Current);
                    if (!MenuCam.TrailerMode)
                    {
                        music.Play();
                    }
                }
            }
        }
        else if (State == TalkyState.ActScreen)
        {
            loadT += Player.NormalDeltaTime / 3f;
            if (!exiting)
                loadT = Mathf.Clamp(loadT, 0, endTime);
            SetTallyVis(1 - Mathf.Clamp01(loadT / 0.5f));
            AnimateAct(loadT);
            if (Runput.ANY && !exiting)
            {
                if (loadT >= endTime)
                {
                    exiting = true;
                    actScreen.ActCardExit.Play();
                }
                else if (loadT > 1f)
                {
                    // Same jump to the next child's start time, plus a third of transition.
                    loadT = (Mathf.Ceil((loadT - 1f) * 2 + 0.8f) - 0.8f) / 2 + 1f + transition / 3;
                    player.levelselect.navSound.Play();
                }
            }

            if (exiting)
            {
                float extra = Mathf.Clamp01(loadT - endTime);
                screenfade -= extra;
                if (extra >= 1)
                {
                    blackened = true;
                    // Next set ActScreen for a level at an act boundary, so the card ends by
                    // loading that level.
                    Load(GetNext());
                }
            }
        }
        else if (State == TalkyState.EndWorld)
        {
            loadT += Player.NormalDeltaTime / 3f;
            wind.volume = Mathf.Clamp01(loadT) - Mathf.Clamp01(exit);

            var fade = Mathf.Clamp01(loadT);
            SetTallyVis(1 - Mathf.Clamp01(loadT * 2));

            var card = Mathf.Clamp01((loadT - 0.5f) * 2);
            // 1 - 82^x, with x running from 0 to 1: x = 0 gives 0 dB, x = 0.5 gives about -8 dB,
            // and x = 1 gives -81 dB.
            float v2 = -Mathf.Exp(Mathf.Lerp(Mathf.Log(1), Mathf.Log(82), Mathf.Clamp01(loadT))) + 1;
            mixer.SetFloat("GameVolume", v2);
            screenfade = Mathf.Max(fade, screenfade);
            var c2 = EndScreen.color;
            c2.a = (card) * (1 - exit);
            EndScreen.color = c2;
            // Input counts only after the first three seconds. The menu load then waits until exit
            // reaches 1, two seconds later.
            if (loadT > 1 && Runput.ANY && !exiting)
            {
                exiting = true;
                levelLoad = SceneManager.LoadSceneAsync("NewMenu/NewMenu");
                levelLoad.allowSceneActivation = false;
            }
            if (exiting)
            {
                exit = Mathf.Clamp01(exit + Player.NormalDeltaTime / 2f);
                if (exit == 1)
                {
                    levelLoad.allowSceneActivation = true;
                }
            }
        }
        else if (State == TalkyState.Credits)
        {
            float end = 20.436333f;
            loadT += Player.NormalDeltaTime / 3f;
            // loadT is held at 1 until a press starts the roll. waves then fades the wind and the
            // end card out over the next three seconds.
            if (!crediting)
                loadT = Mathf.Clamp01(loadT);

            var waves = Mathf.Clamp01(loadT - 1f);

            wind.volume = Mathf.Clamp01(loadT) - waves;
            CreditTrack.volume = Mathf.Clamp01(1 - exit);

            var fade = Mathf.Clamp01(loadT);
            SetTallyVis(1 - Mathf.Clamp01(loadT * 2));

            var card = Mathf.Clamp01((loadT - 0.5f) * 2);
            float v2 = -Mathf.Exp(Mathf.Lerp(Mathf.Log(1), Mathf.Log(82), Mathf.Clamp01(loadT))) + 1;
            mixer.SetFloat("GameVolume", v2);
            screenfade = Mathf.Max(fade, screenfade);
            var c2 = EndScreen.color;
            c2.a = (card) * (1-waves);
            EndScreen.color = c2;

            // Runs from 0 at loadT = 2.667 to 1 at loadT = end + 1, the same point where the menu
            // load begins.
            float rollup = Mathf.Clamp01((loadT - 1.66666666666f - 1f) / (end - 1.66666666666f));

            // credits roll: anchors change over 1.66666666666f to end
            Credits.rectTransform.pivot = new Vector2(0.5f, (1f - rollup));
            // With the pivot at 1 - rollup, the image sits just below the screen at rollup 0 and
            // just above it at rollup 1.
            Credits.rectTransform.anchorMin = new Vector2(0.125f, rollup);
            Credits.rectTransform.anchorMax = new Vector2(0.875f, rollup);

            if (loadT >= 1f && Runput.ANY && !crediting)
            {
                crediting = true;
                Credits.GetComponent<Image>().enabled = true;
                music.Stop();
                CreditTrack.Play();
            }

            if (loadT > end + 1f && !exiting)
            {
                exiting = true;
                levelLoad = SceneManager.LoadSceneAsync("NewMenu/NewMenu");
                levelLoad.allowSceneActivation = false;
            }
            if (exiting)
            {
                exit = Mathf.Clamp01(exit + Player.NormalDeltaTime / 2f);
                if (exit == 1)
                {
                    levelLoad.allowSceneActivation = true;
                }
            }
        }
        else if (State == TalkyState.LoadingMenu)
        {
            // Fades the screen and pulls GameVolume down to -100 over one second, then lets the
            // menu scene activate.
            loadT += Player.NormalDeltaTime;
            float v = Mathf.Clamp01(loadT);
            mixer.SetFloat("GameVolume", Mathf.Lerp(0, -100, v));
            screenfade = Mathf.Max(v, screenfade);
            if (v == 1)
            {
                levelLoad.allowSceneActivation = true;
            }
        }
		else if (player != null && State == TalkyState.Playing)
        {
                // A skip is taken only between the two transitions, and only once the held load
                // has reached Unity's 0.9 ready point. It jumps to the closing fade, starts the
                // music and stops the wind.
                if (input == 2 && currentTime < Length - transition && currentTime > transition)
            {
                if (levelLoad == null || levelLoad.progress >= 0.9f)
                {
                        currentTime = Length - transition;
                        if (!music.isPlaying)
                        {
                            mixer.SetFloat("GameVolume", 0);
                            if (!MenuCam.TrailerMode)
                            {
                                music.Play();
                            }
                        }
                        if (wind.isPlaying)
                        {
                            wind.Stop();
                        }
                 
                }
            }
			if (Runput.ANY && currentTime > transition)
            {
				if (input == 1)
				{
					input = 2;
				}
			}
			if (!Runput.ANY && input < 2)
			{
				input = 1;
			}
            // Releases the held level load once the closing fade has begun.
            if (levelLoad != null && currentTime > Length - transition && !levelLoad.allowSceneActivation)
            {
                levelLoad.allowSceneActivation = true;
            }
			// Trial mode acts as if skip were pressed, so its dialogue runs straight through.
			if (MenuCam.Mode == GameMode.Trial)
			{
				input = 2;
			}
			if (input == 2)
            {
				currentTime = Mathf.Min(currentTime + Player.DeltaTime, Length);
            } else
			{
				// Without a skip the timer stops short of the closing fade, so the dialogue waits
				// for input: with Length 5 and transition 0.5 it holds at 4.4.
				currentTime = Mathf.Min(currentTime + Player.DeltaTime, Length - (transition + 0.1f));
			}
			if (currentTime > transition)
			{
				blackened = false;
			}
			// A trapezoid that ramps from 0 to 1 over the first transition, stays at 1, and falls
			// to 0 at Length. With Length 5 and transition 0.5, a time of 0.25 or 4.75 gives 0.5.
			float v = Mathf.Clamp01(currentTime / transition) - Mathf.Clamp01((currentTime - (Length - transition))/transition);
			foreach (var h in Hiders)
			{
				h.enabled = v > 0;
			}
			player.hvel = currentTime > transition && currentTime <= Length - transition ? 0 : 17;
			// Characters revealed so far: with 100 characters and textTime 0.5, a time of 0.75
			// gives 50.
			int len = (int)(Mathf.Clamp01((currentTime - transition) / textTime) * talk.Length);
			var col = LevelName.color;
			col.a = 1 - Mathf.Pow((1 - v), 2);
			LevelName.color = col;
            if (MenuCam.Mode != GameMode.Trial)
            {
                char[] c = talk.ToCharArray();
                if (clip != null)
                {
                    clip.SampleAnimation(Character.gameObject, Time.time % clip.length);
                }
                // Unrevealed characters become spaces and the cursor position becomes '_'.
                // Newlines are kept, so the layout never shifts while typing.
                for (int i = 0; i < c.Length; i++)
                {
                    if (c[i] != '\n')
                    {
                        if (i > len)
                        {
                            c[i] = ' ';
                        } else if (i == len)
                        {
                            c[i] = '_';
                        }
                    }
                }
                text.text = new string(c);
                text.enabled = v > 0;
            }
			SetTallyVis(blackened ? 0 : 1 - v);
			Animate(v);
            mixer.SetFloat("GameVolume", Mathf.Lerp(0, ReducedVolume, v));
    		// End of the dialogue: the voice stops and State returns to None, which hides the
    		// dialogue graphics.
    		if (currentTime >= Length)
    		{
    			voice.Stop();
    			Character = null;
                State = TalkyState.None;
    			blackened = false;
    		}
		} else
        {
            // Outside every other state, the HUD is shown unless the game is paused.
            SetTallyVis(Player.Paused ? 0 : 1);
        }
	}


}
