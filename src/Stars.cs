/*
 * Builds, once the player has checkpoints, a single mesh of 200 star quads centered between the
 * first and last checkpoints. Each star gets a random depth, an offset and one of nine sprite
 * cells. The random sequence is seeded from the scene name, so each scene gets the same layout.
 * Update pins the mesh there, or moves it 256 units below the first checkpoint while
 * SmoothCam.flyaway is set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class Stars : MonoBehaviour
{
    public Material mat;
    Player player;

    int StarCount = 200;
    float size = 500;
    Vector3 pos;
    bool generated = false;
    float closest = 200f;
    int sprites = 3;

    // Use this for initialization
    void Start()
    {
        player = Player.Get();
    }

    public void Update()
    {
        if (!generated && player.checkpoints.Count > 0)
        {
            generated = true;
            Generate();
        }
        if (SmoothCam.flyaway)
        {
            transform.position = player.checkpoints[0].transform.position + Vector3.down * 256f;
        }
        else
        {
            transform.position = pos;
        }
    }

    public void Generate()
    {
        List<POI> checkpoints = player.checkpoints;
        transform.position = pos = (checkpoints[0].transform.position + checkpoints[checkpoints.Count - 1].transform.position) / 2;
        Mesh mesh = new Mesh();
        Vector2[] uv2 = new Vector2[StarCount * 4];
        Vector2[] uv = new Vector2[StarCount * 4];
        Vector3[] verticies = new Vector3[StarCount * 4];
        int[] triangles = new int[StarCount * 6];
        int rnd = Random.seed;
        // The previous seed is saved and restored after generation, so other users of Random are
        // not left on the scene seed.
        Random.seed = SceneManager.GetActiveScene().name.GetHashCode();
        for (int i = 0; i < StarCount; i++)
        {
            int offs = 4 * i;
            float depth = Random.Range(closest, size);

            // The spread grows with depth so far stars still fill the view. At depth 500 the x
            // offset is within ±625, and y within a third of that.
            float mag1 = Random.Range(-size / 400 * depth, size / 400 * depth);
            float mag2 = Random.Range(-size / 400 * depth / 3f, size / 400 * depth / 3f);
            // Random.value × 9 is clamped to 8.5 and floored, which gives a cell from 0 to 8. For
            // example, 7 gives column 1 and row 2, a UV origin of (1/3, 2/3).
            int sp = Mathf.FloorToInt(Mathf.Clamp(Random.value * sprites * sprites, 0f, 8.5f));
            float sprUV = (float)(sp % sprites) / sprites;
            float sprUV2 = (float)(sp / sprites) / sprites;

            for (int j = 0; j < 2; j++)
            {
                for (int k = 0; k < 2; k++)
                {
                    int index = offs + j * 2 + k;
                    // The quad is one unit square. uv2 holds its 0/1 corner, and uv holds the
                    // matching corner of the sprite cell.
                    verticies[index] = new Vector3(mag1 + j, mag2 + k, depth);
                    uv2[index] = new Vector2(j, k);
                    uv[index] = new Vector2(sprUV + j * (1f / sprites), sprUV2 + k * (1f / sprites));
                }
            }
            int tri = 6 * i;

            // Two triangles, 0-1-2 and 3-2-1, cover the quad.
            triangles[tri + 0] = offs + 0;
            triangles[tri + 1] = offs + 1;
            triangles[tri + 2] = offs + 2;

            triangles[tri + 3] = offs + 3;
            triangles[tri + 4] = offs + 2;
            triangles[tri + 5] = offs + 1;
        }
        mesh.vertices = verticies;
        mesh.triangles = triangles;
        mesh.uv2 = uv2;
        mesh.uv = uv;
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        gameObject.AddComponent<MeshRenderer>().material = mat;
        Random.seed = rnd;
    }
}
