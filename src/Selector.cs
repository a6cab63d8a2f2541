/*
 * Play keeps this object alive across scene loads, waits 0.2 s, plays its AudioSource, then
 * destroys the GameObject after the clip's length has passed.
 */
using UnityEngine;
 
 
public class Selector : MonoBehaviour
{
    void Start()
    {
    }
    
    public void Play()
    {
        DontDestroyOnLoad(this);
        StartCoroutine(WaitPlay());
    }
    
    System.Collections.IEnumerator WaitPlay()
    {
		yield return new WaitForSeconds(0.2f);
        var src = GetComponent<AudioSource>();
        src.Play();
        // This needs a clip assigned to the AudioSource; the wait is the clip length and does not
        // account for pitch.
        yield return new WaitForSeconds(src.clip.length);
        Destroy(gameObject);
    }
	
    void Update()
    {
    }
}
