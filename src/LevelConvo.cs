/*
 * Serializable per-level record that pairs normal and nightmare text, animation, voice start and
 * coin count, and builds path strings from WorldName and LevelName.
 */
using UnityEngine;
 
[System.Serializable]
public class LevelConvo
{
    public string LevelName;
    public string WorldName;
    /// <summary>
    /// With WorldName "W" and LevelName "L" this gives "WNames/L".
    /// </summary>
    public string NameLoc{get{return WorldName+"Names/"+LevelName;}}
    public string TextLoc(int i, bool Nightmare)
    {
        // i is zero-based: i = 0 with Nightmare false gives WorldName + "NormalText/L1".
        return WorldName + (Nightmare ? "Nightmare" : "Normal") + "Text/L"+(i+1);
    }
    public string LevelDescription;
	public Character Character;
    [TextArea]
    public string Text;
    public AnimationClip Animation;
    public float VoiceStart;
    [TextArea]
    public string NitemareText;
    public AnimationClip NitemareAnimation;
    public float NitemareVoiceStart;
    public int TotalCoins;
    public int NightmareCoins;
    
    public int Coins{get {
        // Follows the global MenuCam.Mode, not anything stored in this record.
        return (MenuCam.Mode == GameMode.Nightmare ? NightmareCoins : TotalCoins);
    }}
    public string FullName{get {
        return WorldName + "/" + LevelName;
    }}
}
