using UnityEngine;
/// <summary>
/// Shift direction values.
/// </summary>
public enum WinShift
{
	LeftShift, RightShift, None
}
