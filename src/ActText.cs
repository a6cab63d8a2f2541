/*
 * Holds three lines of act-card text plus nightmare alternatives, returns whichever set suits the
 * current game mode, and builds lookup keys for the lines.
 */
using System;
using UnityEngine;

[Serializable]
public class ActText
{
	public string Line1;
	public string Line2;
	public string Line3;
	public GameObject Palette;
	public string Nightmare1;
	public string Nightmare2;
	public string Nightmare3;

	public string Loc(string WorldName, int act, int line)
	{
        return "ActCards/" + WorldName + "Act" + (act + 1) + "Line" + (line + 1);
	}

	/// <summary>
	/// The nightmare text is returned only when MenuCam.Mode equals Nightmare; every other mode
	/// gets Line1, and L2 and L3 follow the same rule.
	/// </summary>
	public string L1
	{
		get
		{
			return (MenuCam.Mode != GameMode.Nightmare) ? Line1 : Nightmare1;
		}
	}

	public string L2
	{
		get
		{
			return (MenuCam.Mode != GameMode.Nightmare) ? Line2 : Nightmare2;
		}
	}

	public string L3
	{
		get
		{
			return (MenuCam.Mode != GameMode.Nightmare) ? Line3 : Nightmare3;
		}
	}
}
