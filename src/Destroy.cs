/*
 * Exposes Kill, which destroys the GameObject this component sits on.
 */
using UnityEngine;

public class Destroy : MonoBehaviour
{

    void Start()
    {

    }
    public void Kill()
    {
        Destroy(gameObject);
    }

    void Update()
    {
    }
}
