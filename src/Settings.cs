/*
 * Stores player options in PlayerPrefs, writing a default the first time a key is read, and pushes
 * them to the engine in Apply. Windowed alone reads and sets Screen.fullScreen directly.
 */
using UnityEngine;

public static class Settings
{
		private const string SOUNDVOL = "SoundVol";
		private const string MUSICVOL = "MusicVol";
		private const string WINDOWED = "Windowed";
		private const string VSYNC = "VSync";
		private const string VSYNC_OVERRIDE = "VSyncOverride";
		private const string DISPLAY = "Display";
		private const string WINDOW_WIDTH= "FullscreenWindowWidth";
		private const string WINDOW_HEIGHT= "FullscreenWindowHeight";
		private static int windowed;		
			
		#region Getters and Setters
		public static int SoundVol {
				get {
						if (!PlayerPrefs.HasKey (SOUNDVOL)) {
								// Defaults to step 4, the top of the 0..4 range the menu cycles
								// through.
								PlayerPrefs.SetInt (SOUNDVOL, 4);							
						}
						return PlayerPrefs.GetInt (SOUNDVOL);
				}
				set { 
						PlayerPrefs.SetInt (SOUNDVOL, value);
				}
		}

        public static float Sound
        {
            get
            {
                // Turns steps 0..4 into levels spaced evenly on a log scale. Step 4 gives -1 + 1 =
                // 0, step 0 gives -82 + 1 = -81, and step 2 gives -√82 + 1 ≈ -8.06. Steps above 4
                // clamp to 0.
                return -Mathf.Exp(Mathf.Lerp(Mathf.Log(82), Mathf.Log(1), Mathf.Clamp01(SoundVol / 4f))) + 1f;
            }
        }
	
	
	
		public static int MusicVol {
				get {
						if (!PlayerPrefs.HasKey (MUSICVOL)) {
								PlayerPrefs.SetInt (MUSICVOL, 4);
						}
						return PlayerPrefs.GetInt (MUSICVOL);
				}
				set { 
						PlayerPrefs.SetInt (MUSICVOL, value);
				}
		}

        public static float Music
        {
            get
            {
                return -Mathf.Exp(Mathf.Lerp(Mathf.Log(82), Mathf.Log(1), Mathf.Clamp01(MusicVol / 4f))) + 1f;
            }
        }

		public static bool Windowed {
				get {
						return !Screen.fullScreen;
				}
				set { 
						Screen.fullScreen = !value;
				}
		}
		
		public static int VSync {
				get {
			
						if (!PlayerPrefs.HasKey (VSYNC)) {
								// VSync defaults to on (1).
								PlayerPrefs.SetInt (VSYNC, 1);
						}
						return PlayerPrefs.GetInt (VSYNC);
				}
				set { 
			
						PlayerPrefs.SetInt (VSYNC, value);
				}
		}
	
		public static bool VSyncOverride {
				get {
						if (!PlayerPrefs.HasKey (VSYNC_OVERRIDE)) {
								PlayerPrefs.SetInt (VSYNC_OVERRIDE, 0);
						}
						return PlayerPrefs.GetInt (VSYNC_OVERRIDE) != 0;
				}
				set { 
						PlayerPrefs.SetInt (VSYNC_OVERRIDE, value ? 1 : 0);
				}
		}
	
		public static int DisplayNum {
				get {
						if (!PlayerPrefs.HasKey (DISPLAY)) {
								PlayerPrefs.SetInt (DISPLAY, 0);
						}
						return PlayerPrefs.GetInt (DISPLAY);
				}
				set { 
						PlayerPrefs.SetInt (DISPLAY, value);
				}
		}

		public static int WindowWidth {
				get {
			
						// Falls back to the current screen width until Init stores a size.
						return PlayerPrefs.HasKey(WINDOW_WIDTH) ? PlayerPrefs.GetInt(WINDOW_WIDTH) : Screen.width;
				}
		}

		public static int WindowHeight {
				get {
						return PlayerPrefs.HasKey(WINDOW_HEIGHT) ? PlayerPrefs.GetInt(WINDOW_HEIGHT) : Screen.height;
				}
		}
	
		#endregion
	
		public static void Apply ()
		{
				// Assigns vSyncCount only when it differs from the stored value.
				if (QualitySettings.vSyncCount != VSync) {
						QualitySettings.vSyncCount = VSync;
				}
				
				// Caps the frame rate at 60 on every Apply.
				Application.targetFrameRate = 60;
				windowed = 0;
				

		}
		
		public static void Init()
		{
				if (!PlayerPrefs.HasKey(WINDOW_WIDTH)) {
						// Records the desktop resolution only once; later calls keep the stored
						// size.
						PlayerPrefs.SetInt(WINDOW_WIDTH, Screen.currentResolution.width);
				}
				
				if (!PlayerPrefs.HasKey(WINDOW_HEIGHT)) {
						PlayerPrefs.SetInt(WINDOW_HEIGHT, Screen.currentResolution.height);
				}
		}
}
