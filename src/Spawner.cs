/*
 * Copies a prototype, looked up by name in AllObjects.instances, to its own position, filtered by
 * game mode.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public string runjectName;
    Runject runject;

    public bool Nightmare;
    public bool Baby;

    public void Spawn()
    {
        // Nightmare spawners act only in Nightmare mode; Baby spawners only outside it.
        if (!Nightmare || MenuCam.Mode == GameMode.Nightmare)
        {
            if (!Baby || MenuCam.Mode != GameMode.Nightmare)
            {
                if (runject == null)
                {
                    runject = AllObjects.instances[runjectName].GetComponent<Runject>();
                }
                GameObject t = runject.Copy();
                t.transform.position = transform.position;
            }
        }
    }
}
