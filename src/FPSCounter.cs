using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    Text text;

    /// <summary>
    /// Starts at 60 so the smoothed readout begins near a typical rate.
    /// </summary>
    float fps = 60f;

    // Use this for initialization
    void Start()
    {
        text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // Paused or zero-length frames are skipped, so the readout holds its last value.
        if (Time.timeScale > 0 && Time.deltaTime != 0)
        {
            // Lerp(a, b, 0.98) = 0.02a + 0.98b, so each new sample contributes 2%.
            fps = Mathf.Lerp(1f / Mathf.Max(Time.deltaTime, 0.0001f), fps, .98f);
            text.text = "FPS: " + fps;
        }
    }
}
