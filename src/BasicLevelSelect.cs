/*
 * Builds and runs the pause menu's level list for the current world. Start stores the player and
 * this instance, then calls Init; BuildMenu arms a counter, and each Update that sees it rebuilds
 * the rows: an empty spacer and an act caption per act, then one row per level, all cloned from
 * the two template objects. UpdateItems colors those rows from unlock, selection and coin state,
 * using IsIndex, ToIndex and FromIndex to convert between row positions and level numbers. Load
 * resumes play, refuses a locked level or loads the chosen one, and Menu leaves for the main menu.
 * Subclasses fill in Init, CreateMenu, UpdateMenu and LayoutMenu.
 */
using System.Linq;

using System.Collections.Generic;
using InControl;
using I2.Loc;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Analytics;

public class BasicLevelSelect : MonoBehaviour {

	/// <summary>
	/// Static, so it outlives any one menu; while true, choosing the level already being played in
	/// Load only unpauses instead of reloading.
	/// </summary>
	public static bool Continuing = true;

	protected Player player;
	public AudioSource selectSound;
	public AudioSource navSound;
	public AudioSource lockedSound;
	public List<Button> buttons;
	public Color Basic;
	public Color Highlighted;
	public Color Touched;
	public Color Locked;
	public Color Atomiks;
	public AudioMixer menumix;

	public Graphic selecttop;
	public Graphic selectbottom;
	
	public Text LevelText;
	public Text ExitText;
	
	/// <summary>
	/// Set to whichever instance ran Start last.
	/// </summary>
	public static BasicLevelSelect PauseMenu;
	
	public GameObject prototype;
	public GameObject titleType;

	public ScrollRect rect;
	public ScrollRect settings;
	
	public VerticalLayoutGroup slayout;
	
	/// <summary>
	/// Top and bottom inset of the list layout; Update adds it twice to TextHeight to get the
	/// 60-unit row height used for the extra centering padding.
	/// </summary>
	protected int Padding = 15;
	protected int TextHeight = 30;
	
	protected float menuheight;
	protected float fullheight;
	
	protected List<GameObject> items = new List<GameObject>();
	protected int index;
	protected bool loadMenu;
	protected int currentLevel;
	public List<MonoBehaviour> panels;
	public Text Message;
	public Text AtomikCount;
	public Text DeathCount;

	/// <summary>
	/// Act captions, picked by level number divided by Talky.actCount.
	/// </summary>
	protected string[] acts = new string[] { "I", "II", "III", "IV", "§" };

	protected bool[] completed;
	protected bool[] beaten;
	protected LevelConvo[] levels;
	protected int num;
	protected int openLevels;
	/// <summary>
	/// Number of Update calls still due to rebuild the list; each rebuild decrements it, so
	/// starting at 2 (and BuildMenu resetting it to 2) gives two rebuilds in a row.
	/// </summary>
	protected int rebuild = 2;
	private float vel;
	public Font fontoverride;
	public static Dictionary<string,string> glyphs;

	void Start () {
		player = Player.Get();
		PauseMenu = this;
		Init();
	}

	public virtual void Init() {
	}

	public void BuildMenu() {
		rebuild = 2;
	}

	/// <summary>
	/// Colors each row: rows before the unlocked limit get Basic or Highlighted, later rows and
	/// every row in Trial mode get Locked. The progress animator's Frame is set only when visible
	/// is true.
	/// </summary>
	public void UpdateItems(bool visible) {
		bool nightmare = MenuCam.Mode == GameMode.Nightmare;
		for (int j = 0; j < items.Count; j++) {
			float coinamt = 0;
			if (IsIndex(j)) {
				// Coin share rounded down to quarters, e.g. 5 of 8 coins gives floor(2.5)/4 = 0.5.
				coinamt = Mathf.Floor((float)GameState.Instance.CoinCount(levels[ToIndex(j)],nightmare)/levels[ToIndex(j)].Coins*4)/4;
			}
			// FromIndex(openLevels) is the row just past the last unlocked level plus its act
			// header, so j+1 below it means the row is unlocked.
			if (j+1 < FromIndex(openLevels) && MenuCam.Mode != GameMode.Trial) {
				if (IsIndex(j)) {

					int actual = ToIndex(j);
					LevelItem item = items[j].GetComponent<LevelItem>();
					Image img = item.current;
					Color c = actual == index? Highlighted : Basic;
					item.levelname.color = c;
					img.color = c;
					item.current.enabled = actual == currentLevel;
					if (visible)
						item.progress.GetComponent<Animator>().SetFloat("Frame",Mathf.Clamp(((beaten[actual]?1f+coinamt*10f:0f) + (actual == index ? 12 : 0)+0.5f),0f,24.5f)/((24*1)+1));
					item.progress.enabled = visible;
				}
				else {
					items[j].GetComponentInChildren<Text>().color = Basic;
				}
			}
			else {
				if (IsIndex(j)) {
					int actual = ToIndex(j);
					LevelItem item = items[j].GetComponent<LevelItem>();
					Image img = item.current;
					Color c = actual == index && MenuCam.Mode == GameMode.Trial? Highlighted : Locked;
					item.levelname.color = c;
					img.color = c;
					item.current.enabled = actual == currentLevel;
					// Locked rows always show the last frame, 24.5/25.
					item.progress.GetComponent<Animator>().SetFloat("Frame",24.5f/((24*1)+1));
					item.progress.enabled = visible && !(MenuCam.Mode == GameMode.Trial);
				}
				else {
					items[j].GetComponentInChildren<Text>().color = Locked;
				}
			}
		}
	}
	public static string Highlight(string input) {
		return "<color=#7dffa8ff>"+input+"</color>";
	}
	
	public void ClearMenu() {
		// Destroys every child under the templates' parent except the two templates themselves,
		// which stay inactive and are cloned again on the next rebuild.
		foreach (GameObject obj in prototype.transform.parent.Cast<Transform>().Select(t=>t.gameObject)) {
			if (obj == prototype || obj == titleType)
				continue;
			Destroy(obj);
		}
		items.Clear();
	}
	protected virtual void CreateMenu() {}
	protected virtual void UpdateMenu() {}
	protected virtual void LayoutMenu() {}
	
	/// <summary>
	/// Rows repeat in blocks of actCount+2: a spacer, a caption, then actCount levels. Positions 0
	/// and 1 of each block are not levels.
	/// </summary>
	protected bool IsIndex(int loc) {
		return loc % (Talky.actCount+2) != 0 && loc % (Talky.actCount+2) != 1;
	}
	protected int ToIndex(int loc) {
		// Removes the two header rows of this and each earlier block; with actCount 10, row 14
		// gives 14 - 2*2 = 10.
		return loc - ((loc / (Talky.actCount+2))+1) * 2;
	}
	protected int FromIndex(int index) {
		// Inverse of ToIndex; with actCount 10, level 10 gives 10 + 2*2 = 14.
		return index + (index / Talky.actCount+1)*2;
	}
	public void SnapIndex() {
		// The scroll position runs from 1 at the top to 0 at the bottom, so the selected row's
		// share of the last row index is subtracted from 1.
		rect.verticalNormalizedPosition = 1f-(FromIndex(index)/(float)(items.Count-1));
	}
	// Update is called once per frame
	void Update () {
		// Applied every frame so volume changes in settings take effect while the menu is open.
		menumix.SetFloat("SoundVol", Settings.Sound);
		bool nightmare = MenuCam.Mode == GameMode.Nightmare;
		if (rebuild > 0) {
			Message.text = string.Empty;
			DeathCount.text = string.Empty;
			AtomikCount.text = string.Empty;
			rebuild--;
			GetComponentInParent<Canvas>().enabled = true;
			ClearMenu();
			VerticalLayoutGroup vlayout = prototype.transform.parent.GetComponent<VerticalLayoutGroup>();
			RectOffset pad = vlayout.padding;
			pad.top = Padding;
			pad.bottom = Padding;
			vlayout.padding = pad;

			// Only levels whose world matches Talky.CurrentWorld are listed; Load filters the same
			// way, so the list position matches the level it loads.
			levels = Player.Get().talky.Levels.Where(l=>l.WorldName == Talky.CurrentWorld).ToArray();
			beaten = new bool[levels.Length];
			bool allLevel = true;
			for (int i = 0; i < levels.Length; i++) {
				LevelConvo level = levels[i];
				
				prototype.SetActive(false);
				titleType.SetActive(false);
				// allLevel covers only levels 0 to 39 at this point, so levels from 41 on are
				// listed only if all coins of the first 40 are collected in normal mode.
				if (i == 40 && !allLevel) break;
				allLevel &= GameState.Instance.CoinCount(level,false)>=level.TotalCoins;
				// Each act starts with an empty spacer row and then a caption, which is the
				// two-row header the index helpers expect.
				if ((i)%Talky.actCount == 0) {
					GameObject actItem = Instantiate(titleType);
					actItem.GetComponentInChildren<Text>().text = " ";
					actItem.transform.SetParent(titleType.transform.parent);
					(actItem.transform as RectTransform).localScale = Vector3.one;
					actItem.SetActive(true);
					items.Add(actItem);

					actItem = Instantiate(titleType);
					actItem.GetComponentInChildren<Text>().text = "- " + acts[(i)/Talky.actCount] + " -";
					actItem.transform.SetParent(titleType.transform.parent);
					(actItem.transform as RectTransform).localScale = Vector3.one;
					actItem.SetActive(true);
					items.Add(actItem);
				}
				GameObject item = Instantiate(prototype);
				string name = (i+1) + ". " + level.LevelDescription.ToUpper();
				beaten[i] = GameState.Instance.Beaten(level,nightmare);
				item.GetComponent<LevelItem>().levelname.text = name;
				item.transform.SetParent(prototype.transform.parent);
				(item.transform as RectTransform).localScale = Vector3.one;
				item.SetActive(true);
				items.Add(item);
				// The level being played becomes both the selection and the marked current row.
				if (level == player.talky.Current) {
					index = i;
					currentLevel = i;
				}
				num = i+1;
			}
			CreateMenu();
			// Read after CreateMenu and before layout; UpdateItems and Load compare against it.
			openLevels = player.talky.Unlocked();
			Canvas.ForceUpdateCanvases();
			menuheight = (vlayout.transform as RectTransform).rect.height;
			
			VerticalLayoutGroup sLayout = prototype.transform.parent.GetComponent<VerticalLayoutGroup>();
			pad = sLayout.padding;
			// Pads top and bottom by half the viewport minus half a row; a 400-high viewport gives
			// floor(200 - 30) = 170, for 185 with the base inset.
			float heightleft = Padding*2 + TextHeight ;
			RectTransform transf = prototype.transform.parent.parent.transform as RectTransform;
			int extrapadding = Mathf.FloorToInt(transf.rect.height/2 - heightleft/2);
			pad.bottom += extrapadding;
			pad.top += extrapadding;
			sLayout.padding = pad;
			
			LayoutMenu();
			Canvas.ForceUpdateCanvases();

			fullheight = (sLayout.transform as RectTransform).rect.height;
			
			SnapIndex();
			
		}
		
		Canvas c = transform.GetComponentInParent<Canvas>();
		// Loading the main menu keeps the canvas hidden; once unpaused the rows are destroyed and
		// UpdateMenu is skipped.
		bool enable = Player.Paused && !loadMenu;
		c.enabled = enable;
		if (!enable) {
			if (items.Count > 0)
				ClearMenu();
			return;
		}
		UpdateMenu();
		
	}

	

	/// <summary>
	/// Text for two actions' first bindings: A is looked up as a keyboard name, or "_" if unbound;
	/// B follows after " | " only when bound.
	/// </summary>
	public string Controls(PlayerAction A, PlayerAction B) {
		BindingSource ctrla = A.Bindings.FirstOrDefault();
		BindingSource ctrlb = B.Bindings.FirstOrDefault();
		return (ctrla == null ? "_" : Lookup(ctrla.Name, true))+(ctrlb == null ? string.Empty : " | " + Lookup(ctrlb.Name, false));
	}

	/// <summary>
	/// Returns false when any binding of A equals, by ==, a binding of any other action in others.
	/// </summary>
	public bool Valid(PlayerAction A, PlayerAction[] others) {
		foreach (BindingSource b in others.Where(o=>o != A).SelectMany(b=>b.Bindings)) {
			foreach (BindingSource bind in A.Bindings) {
				if (b == bind) return false;
			}
		}
		return true;
	}
	
	public static string Lookup(string name, bool keyboard = false) {
		// Built once and kept in a static field, so the localized Left and Right words are read at
		// the first call only.
		if (glyphs == null) {
			glyphs = new Dictionary<string, string> {
				{"rightbumper","£"},
				{"leftbumper","¤"},
				{"lefttrigger","¥"},
				{"righttrigger","¦"},
				{"start","©"},
				{"option","©"},
				{"menu","©"},
				{"back","ª"},
				{"share","ª"},
				{"view","ª"},
				{"select","ª"},
				{"b","²"},
				{"a","³"},
				{"x","´"},
				{"square","¶"},
				{"circle","¹"},
				{"cross","¸"},
				{"triangle","·"},
				{"enter_key","\u00AD"},
				{"escape_key","¬"},
				{"leftshift_key",ScriptLocalization.Misc.Left+" ®"},
				{"rightshift_key",ScriptLocalization.Misc.Right+" ®"},
				{"y","¾"}
			};
		}
		// Spaces are removed and letters lowercased, with "_key" added for keyboard names: "Left
		// Shift" becomes "leftshift_key". Unknown names are returned unchanged.
		string lookup = name.Replace(" ",string.Empty).ToLower() + (keyboard ? "_key" : string.Empty);
		return glyphs.ContainsKey(lookup) ? glyphs[lookup] : name;
	}

	public void Load() {
		// Reloads only when a different level is chosen or Continuing is false; otherwise, or in
		// Trial mode without UnlockEverything, it falls through and just unpauses.
		if (index != currentLevel || !Continuing) {
			if (MenuCam.Mode != GameMode.Trial || MenuCam.UnlockEverything) {
				if (index < openLevels || MenuCam.UnlockEverything) {
					LevelItem item = items[FromIndex(index)].GetComponent<LevelItem>();
					Image img = item.current;
					Color c = Atomiks;
					item.levelname.color = c;
					img.color = c;
					selecttop.color = selectbottom.color = Atomiks;

					Player.Paused = false;
					player.frozen = true;
					selectSound.Play();
					player.LevelEnded = false;
					if (player.talky.Current != null) {
						if (!UnityEngine.Application.isEditor || Player.TestAnalyticsInEditor)
							Analytics.CustomEvent("skip",new Dictionary<string, object> {
							{"level",player.talky.Current.FullName},
							{"attempts",player.DeathCount},
							{"duration",Time.time-player.StartTime},
							{"mode",MenuCam.Mode.ToString()}
							});
					}
					// Skip(index) picks the same world-filtered level that the list row index
					// points to.
					player.talky.Load(player.talky.Levels.Where(l=>l.WorldName == Talky.CurrentWorld).Skip(index).First());
				}
				else {
					lockedSound.Play();
					// Choosing a locked level plays the locked sound, sets this flag and keeps the
					// game paused.
					Player.lockfail = 1;
				}
				return;
			}
		}
		Player.Paused = false;
	}
	
	public void Menu() {
		selectSound.Play();
		// Keeps the pause canvas hidden in Update while the main menu loads.
		loadMenu = true;
		if (player.talky.Current != null) {
			int totalcoins = 0;
			// Total coins across the current world in the active mode, sent with the exit event.
			foreach (LevelConvo level in player.talky.Levels.Where (l => l.WorldName == Talky.CurrentWorld))
				totalcoins += GameState.Instance.CoinCount (level, MenuCam.Mode == GameMode.Nightmare);
			if (!UnityEngine.Application.isEditor || Player.TestAnalyticsInEditor) {
				Analytics.CustomEvent ("exit", new Dictionary<string, object> {
					{ "level", player.talky.Current.FullName },
					{ "attempts", player.DeathCount },
					{ "duration", Time.time - player.StartTime },
					{ "world", player.talky.Current.WorldName },
					{ "total", totalcoins },
					{ "mode", MenuCam.Mode.ToString () }
				});
			}
		}
		player.LevelEnded = false;
		player.talky.LoadMenu ();
	}
}
