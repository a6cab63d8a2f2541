/*
 * Base for level objects: Init registers each one in the static All set and OnDestroy removes it.
 * Copy clones a prototype as an active copy with the copy flag set.
 */
using UnityEngine;
using System.Collections.Generic;

// Static Object, but allows for more utils
public class Runject : Rollider
{
    public bool copy { get; set; }
    public static HashSet<Runject> All = new HashSet<Runject>();

    protected override void Init()
    {
        base.Init();
        All.Add(this);
    }

    void OnDestroy()
    {
        All.Remove(this);
    }

    public GameObject Copy()
    {
        GameObject t = Instantiate(gameObject);
        t.GetComponent<Runject>().copy = true;
        t.SetActive(true);
        return t;
    }
}
