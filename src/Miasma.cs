using UnityEngine;

public class Miasma : MonoBehaviour {

    CameraMan man;

	// Use this for initialization
	void Start () {
        man = Player.Get().camera;
	}
	
	// Update is called once per frame
	void Update () {
        // Tracks the camera's x only. y is pinned to lockedpoint and z is 0.
        transform.position = new Vector3(man.transform.position.x, man.lockedpoint);
	}
}
