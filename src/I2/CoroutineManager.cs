/*
 * Lets code without its own MonoBehaviour run coroutines. The first Start call creates one hidden
 * host object, which in play mode survives scene loads.
 */
using System.Collections;
using UnityEngine;

namespace I2
{
	public class CoroutineManager : MonoBehaviour
	{
		static CoroutineManager mInstance = null;

		public static Coroutine Start( IEnumerator coroutine )
		{
			if (mInstance == null)
			{
				GameObject go = new GameObject("_Coroutiner");
				go.hideFlags |= HideFlags.HideAndDontSave;
				mInstance = go.AddComponent<CoroutineManager>();
                if (Application.isPlaying)
				    DontDestroyOnLoad(go);
			}
			return mInstance.StartCoroutine(coroutine);
		}
	}
}
