using UnityEngine;
public enum WinShift
{
	/// <summary>
	/// Shift direction values.
	/// </summary>
	LeftShift, RightShift, None
}
