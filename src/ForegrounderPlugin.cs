/*
 * Declares a Unity component that holds a single boolean flag, which starts true.
 */
using UnityEngine;

public class ForegrounderPlugin : MonoBehaviour {
	private bool first = true;
}
