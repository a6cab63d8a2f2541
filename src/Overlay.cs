using UnityEngine;

public class Overlay : MonoBehaviour {
	void Start() {
		// Rendering on the "Overlay" sorting layer keeps this renderer ordered against that layer
		// instead of the default one.
		GetComponent<Renderer>().sortingLayerName = "Overlay";
	}

	// Update is called once per frame
	void Update() {
	
	}

}
