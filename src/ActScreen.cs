/*
 * Inspector-set data only: a fade-in time, fader colours, title sprites and an exit audio source.
 */
using UnityEngine;
 
 
public class ActScreen : MonoBehaviour
{
	public float FadeInTime;
    public Color[] faders;
    public Sprite[] bottomTitles;
    public AudioSource ActCardExit;
}
