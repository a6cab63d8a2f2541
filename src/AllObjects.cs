/*
 * On enable, moves each child to the origin, deactivates children that carry a Runject, and
 * registers every child by name.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class AllObjects : MonoBehaviour
{
    static public Dictionary<string, GameObject> instances;
    void OnEnable()
    {
        foreach (GameObject i in transform.Cast<Transform>().Select(t => t.gameObject))
        {
            i.transform.position = Vector3.zero;
            if (i.GetComponent<Runject>() != null)
            {
                i.SetActive(false);
            }
        }
        // ToDictionary throws if two children share a name.
        instances = transform.Cast<Transform>().Select(t => t.gameObject).ToDictionary(g => g.name);
    }
}
