// Generated from the game's localization terms: one property per term, named <Class>/<Name>.
namespace I2.Loc
{
	/// <summary>
	/// Holds no state: every getter below calls Get again on each read. A text replaced later, for
	/// instance by a CSV added through LocalizationManager.AddSource, therefore shows on the next
	/// access. Each key is the nested class name, a slash and the term name, written out as a
	/// literal.
	/// </summary>
	public static class ScriptLocalization
	{
		/// <summary>
		/// Hands the key to LocalizationManager.GetTermTranslation unchanged. With the
		/// LocalizationManager shown, the match is ordinal and case-sensitive against the first CSV
		/// column, and the text comes from the English column. An unknown or null key returns null
		/// rather than the key itself, so a caller must allow for null.
		/// </summary>
		public static string Get(string Term)
		{
			return LocalizationManager.GetTermTranslation(Term);
		}

		/// <summary>
		/// The Misc getters build no text themselves: each returns the stored translation exactly
		/// as loaded, so any formatting a term's text needs is left to the caller.
		/// </summary>
		public static class Misc
		{
			/// <summary>
			/// The literal, not the property name, decides the lookup. Renaming HighScore keeps
			/// "Misc/HighScore" working, but changing the literal without a matching row in
			/// Terms.csv makes the getter return null.
			/// </summary>
			public static string HighScore { get { return Get("Misc/HighScore"); } }
			public static string Left { get { return Get("Misc/Left"); } }
			public static string LevelComplete { get { return Get("Misc/LevelComplete"); } }
			public static string LevelScore { get { return Get("Misc/LevelScore"); } }
			public static string MarathonEnd { get { return Get("Misc/MarathonEnd"); } }
			public static string MarathonUnlocked { get { return Get("Misc/MarathonUnlocked"); } }
			public static string NewHighScore { get { return Get("Misc/NewHighScore"); } }
			public static string NewModeUnlocked { get { return Get("Misc/NewModeUnlocked"); } }
			public static string NewWorldUnlocked { get { return Get("Misc/NewWorldUnlocked"); } }
			public static string NitemareUnlock { get { return Get("Misc/NitemareUnlock"); } }
			public static string OmegaLevelUnlockText { get { return Get("Misc/OmegaLevelUnlockText"); } }
			public static string OmegaLevelUnlocked { get { return Get("Misc/OmegaLevelUnlocked"); } }
			public static string Right { get { return Get("Misc/Right"); } }
			public static string TotalScore { get { return Get("Misc/TotalScore"); } }
			public static string TrialAtomiks { get { return Get("Misc/TrialAtomiks"); } }
			public static string TrialDeaths { get { return Get("Misc/TrialDeaths"); } }
			public static string TrialEndingCard { get { return Get("Misc/TrialEndingCard"); } }
			public static string TrialLine1 { get { return Get("Misc/TrialLine1"); } }
			public static string TrialLine2 { get { return Get("Misc/TrialLine2"); } }
			public static string TrialLine3 { get { return Get("Misc/TrialLine3"); } }
			public static string TrialTotalAtomiks { get { return Get("Misc/TrialTotalAtomiks"); } }
			public static string TrialTotalDeaths { get { return Get("Misc/TrialTotalDeaths"); } }
			public static string ViaMenu { get { return Get("Misc/ViaMenu"); } }
			public static string WorldUnlock { get { return Get("Misc/WorldUnlock"); } }
		}

		/// <summary>
		/// MainMenu keys start with "MainMenu/". Two getters with the same literal would share one
		/// text, because the dictionary holds one value per key and a CSV loaded later overrides an
		/// earlier one.
		/// </summary>
		public static class MainMenu
		{
			public static string AtomiksNeeded { get { return Get("MainMenu/AtomiksNeeded"); } }
			public static string Loading { get { return Get("MainMenu/Loading"); } }
			public static string MarathonMode { get { return Get("MainMenu/MarathonMode"); } }
			public static string MarathonModeOffline { get { return Get("MainMenu/MarathonModeOffline"); } }
			public static string MarathonTopFriends { get { return Get("MainMenu/MarathonTopFriends"); } }
			public static string MarathonTopGlobal { get { return Get("MainMenu/MarathonTopGlobal"); } }
			public static string NitemareMode { get { return Get("MainMenu/NitemareMode"); } }
			public static string Quit { get { return Get("MainMenu/Quit"); } }
			public static string ScavengerMode { get { return Get("MainMenu/ScavengerMode"); } }
			public static string Start { get { return Get("MainMenu/Start"); } }
			public static string TotalAtomiks { get { return Get("MainMenu/TotalAtomiks"); } }
			public static string WorldUnlocked { get { return Get("MainMenu/WorldUnlocked"); } }
		}

		/// <summary>
		/// These properties are only read, never set, so adding a pause-menu term takes both a
		/// getter here and a row with that exact key in the CSV.
		/// </summary>
		public static class PauseMenu
		{
			public static string AreYouSure { get { return Get("PauseMenu/AreYouSure"); } }
			public static string Atomiks { get { return Get("PauseMenu/Atomiks"); } }
			public static string ClearSave { get { return Get("PauseMenu/ClearSave"); } }
			public static string ClearSaveContext { get { return Get("PauseMenu/ClearSaveContext"); } }
			public static string ConfirmContext { get { return Get("PauseMenu/ConfirmContext"); } }
			public static string Continue { get { return Get("PauseMenu/Continue"); } }
			public static string Deaths { get { return Get("PauseMenu/Deaths"); } }
			public static string Incomplete { get { return Get("PauseMenu/Incomplete"); } }
			public static string JumpBinding { get { return Get("PauseMenu/JumpBinding"); } }
			public static string Locked { get { return Get("PauseMenu/Locked"); } }
			public static string LockedSelect { get { return Get("PauseMenu/LockedSelect"); } }
			public static string MusicVol { get { return Get("PauseMenu/MusicVol"); } }
			public static string MusicVolContext { get { return Get("PauseMenu/MusicVolContext"); } }
			public static string No { get { return Get("PauseMenu/No"); } }
			public static string NoSelectTrial { get { return Get("PauseMenu/NoSelectTrial"); } }
			public static string Off { get { return Get("PauseMenu/Off"); } }
			public static string On { get { return Get("PauseMenu/On"); } }
			public static string Play { get { return Get("PauseMenu/Play"); } }
			public static string Really { get { return Get("PauseMenu/Really"); } }
			public static string ResetKeys { get { return Get("PauseMenu/ResetKeys"); } }
			public static string ResetKeysContext { get { return Get("PauseMenu/ResetKeysContext"); } }
			public static string RestartBinding { get { return Get("PauseMenu/RestartBinding"); } }
			public static string RestartBindingContext { get { return Get("PauseMenu/RestartBindingContext"); } }
			public static string ReturnToMenu { get { return Get("PauseMenu/ReturnToMenu"); } }
			public static string Select { get { return Get("PauseMenu/Select"); } }
			public static string ShootBinding { get { return Get("PauseMenu/ShootBinding"); } }
			public static string SoundVol { get { return Get("PauseMenu/SoundVol"); } }
			public static string SoundVolContext { get { return Get("PauseMenu/SoundVolContext"); } }
			public static string UnlockEverything { get { return Get("PauseMenu/UnlockEverything"); } }
			public static string UnlockEverythingContext { get { return Get("PauseMenu/UnlockEverythingContext"); } }
			public static string VSync { get { return Get("PauseMenu/VSync"); } }
			public static string VSyncContext { get { return Get("PauseMenu/VSyncContext"); } }
			public static string Windowed { get { return Get("PauseMenu/Windowed"); } }
			public static string WindowedContext { get { return Get("PauseMenu/WindowedContext"); } }
			public static string Yes { get { return Get("PauseMenu/Yes"); } }
			/// <summary>
			/// Lowercase, unlike its neighbours, because the key is "PauseMenu/duplicatekey". The
			/// ordinal lookup would not find "PauseMenu/DuplicateKey", so keep the literal's case
			/// even if the property is renamed.
			/// </summary>
			public static string duplicatekey { get { return Get("PauseMenu/duplicatekey"); } }
		}

		/// <summary>
		/// Images getters return the term's text like the others; nothing here loads a sprite or
		/// texture from it.
		/// </summary>
		public static class Images
		{
			public static string ActCard { get { return Get("Images/ActCard"); } }
			public static string Widget { get { return Get("Images/Widget"); } }
		}
	}
}
