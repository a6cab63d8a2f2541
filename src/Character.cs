/*
 * Holds colours, a voice clip, two anchor rectangles and a transition value; Start overwrites ymin
 * and ymax with its RectTransform's vertical anchors.
 */
using UnityEngine;
 
 
public class Character : MonoBehaviour
{
    public Color Background;
    public Color Text;
    public Color LevelNameColor;
    public AudioClip voice;
    public Rect outAnchors;
    public Rect inAnchors;
    public float transition;
    public float ymin, ymax;
    
    void Start()
    {
        ymin = GetComponent<RectTransform>().anchorMin.y;
        ymax = GetComponent<RectTransform>().anchorMax.y;
    }
}
