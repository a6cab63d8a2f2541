/*
 * Gathers the game's Google Play Games achievement and leaderboard identifiers as string constants
 * in one static class, so callers can name a field instead of repeating a literal. Being const,
 * each value is compiled into the code that uses it, so changing one means rebuilding those
 * callers.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;
using UnityEngine;

/// <summary>
/// Static, so it is never instantiated and only holds the constants below.
/// </summary>
public static class RGJGPlay
{
	/// <summary>
	/// Each achievement field begins with achievement_ and its value with ACHIEVEMENT_ID_; field
	/// names are kept exactly as written.
	/// </summary>
	public const string achievement_malicean_athlete = "ACHIEVEMENT_ID_MALICEAN_ATHLETE";
    public const string achievement_gaxtian_warlord = "ACHIEVEMENT_ID_GAXTIAN_WARLORD";
    public const string achievement_gaxtian_pacificst = "ACHIEVEMENT_ID_GAXTIAN_PACIFIST";
    /// <summary>
    /// Three leaderboard constants, this one and two further down, are interleaved with the
    /// achievements; their values begin with LEADERBOARD_ID_.
    /// </summary>
    public const string leaderboard_aqueous_malicious_marathon = "LEADERBOARD_ID_AQUEOUS_MALICIOUS_MARATHON";
    public const string achievement_maliciean_emissary = "ACHIEVEMENT_ID_MALICEAN_EMISSARY";
    public const string achievement_destroyer = "ACHIEVEMENT_ID_DESTROYER";
    public const string achievement_eclipsean_athlete = "ACHIEVEMENT_ID_ECLIPSEAN_ATHLETE";
    public const string achievement_delegate_of_eclipsese = "ACHIEVEMENT_ID_DELEGATE_OF_ECLIPSESE";
    public const string achievement_eclipsean_pacifist = "ACHIEVEMENT_ID_ECLIPSEAN_PACIFIST";
    public const string achievement_gaxtian_athlete = "ACHIEVEMENT_ID_GAXTIAN_ATHLETE";
    public const string achievement_malicean_warlord = "ACHIEVEMENT_ID_MALICEAN_WARLORD";
    public const string leaderboard_eclipsese_belt_marathon = "LEADERBOARD_ID_ECLIPSESE_BELT_MARATHON";
    public const string achievement_maliciean_pacifist = "ACHIEVEMENT_ID_MALICEAN_PACIFIST";
    public const string achievement_gaxtian_completionist = "ACHIEVEMENT_ID_GAXTIAN_COMPLETIONIST";
    public const string achievement_centimort = "ACHIEVEMENT_ID_CENTIMORT";
    public const string leaderboard_refinery_planet_gaxt_marathon = "LEADERBOARD_ID_REFINERY_PLANET_GAXT_MARATHON";
    public const string achievement_eclipsean_warlord = "ACHIEVEMENT_ID_ECLIPSEAN_WARLORD";
    public const string achievement_only_shoot = "ACHIEVEMENT_ID_ONLY_SHOOT";
    public const string achievement_goal = "ACHIEVEMENT_ID_GOAL";
    public const string achievement_gaxtian_ambassador = "ACHIEVEMENT_ID_GAXTIAN_AMBASSADOR";
    public const string achievement_eclipsean_completionist = "ACHIEVEMENT_ID_ECLIPSEAN_COMPLETIONIST";
    public const string achievement_ruler_of_extax = "ACHIEVEMENT_ID_RULER_OF_EXTAX";
    public const string achievement_malicean_completionist = "ACHIEVEMENT_ID_MALICEAN_COMPLETIONIST";
}
