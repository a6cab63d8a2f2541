// Stand-in for Unity's rendering types, without drawing: renderers, meshes, materials, shaders, textures and
// cameras keep what is set; shader globals and keywords can be read back; camera matrices are computed for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Sprite : Object { }
    public class Font : Object { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public bool applied { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }
        /// <summary>
        /// format, mipChain and linear are ignored. Pixels stay as full Color values whatever the
        /// format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// Coordinates outside the texture read a different row or throw here. Unity's GetPixel
        /// clamps or repeats them by wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[x + y * width];
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); applied = false; }
        public void SetPixel(int x, int y, Color color) { pixels[x + y * width] = color; applied = false; }
        public void Apply() => applied = true;
    }

    public class RenderTexture : Texture
    {
        bool created;
        public int depth;
        public RenderTextureFormat format;
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool generateMips { get; set; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        public bool Create() => created = true;
        public void Release() => created = false;
        public bool IsCreated() => created;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        static readonly HashSet<string> keywords = new HashSet<string>();
        /// <summary>
        /// Any name gives a shader, made on first use. Unity's Shader.Find returns null for a name
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static void SetGlobalFloat(string name, float value) => globals[name] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
        public static void SetGlobalColor(string name, Color value) => globals[name] = value;
        public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
        public static float GetGlobalFloat(string name) => globals.TryGetValue(name, out var v) && v is float f ? f : 0;
        public static Vector4 GetGlobalVector(string name) => globals.TryGetValue(name, out var v) ? v is Color c ? (Vector4)c : v is Vector4 w ? w : default : default;
        public static Color GetGlobalColor(string name) => globals.TryGetValue(name, out var v) ? v is Vector4 w ? (Color)w : v is Color c ? c : default : default;
        public static Texture GetGlobalTexture(string name) => globals.TryGetValue(name, out var v) ? v as Texture : null;
        public static void EnableKeyword(string keyword) => keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }
        public void SetTexture(string name, Texture value) => values[name] = value;
        public Texture GetTexture(string name) => values.TryGetValue(name, out var v) ? v as Texture : null;
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0;
        public void SetColor(string name, Color value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : default;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0;
        public void SetColor(string name, Color value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : default;
        internal MaterialPropertyBlock Copy()
        {
            var b = new MaterialPropertyBlock();
            foreach (var kv in values) b.values[kv.Key] = kv.Value;
            return b;
        }
    }

    public static class SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };
        public static int NameToID(string name)
        {
            // An unknown name becomes a new layer here. Unity's sorting layers come only from
            // project settings.
            if (!names.Contains(name)) names.Add(name);
            return names.IndexOf(name);
        }
        public static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "Default";
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingLayerID, sortingOrder;
        public Material sharedMaterial;
        [NonSerialized] Material instance;
        [NonSerialized] MaterialPropertyBlock block;
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        /// <summary>Like Unity, the first read makes this renderer's own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (instance == null || instance.destroyed) sharedMaterial = instance = new Material(sharedMaterial ?? new Material(Shader.Find("Default")));
                return instance;
            }
            set => sharedMaterial = instance = value;
        }
        /// <summary>
        /// Bounds are the transform's position with its lossy scale as size. Unity's come from the
        /// extents of the mesh or sprite.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties?.Copy();
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (block != null) foreach (var kv in block.values) dest.values[kv.Key] = kv.Value;
        }
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }
    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
    }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Unity's mesh getter gives the filter its own copy of the shared mesh. Here both names
        /// refer to the same mesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public static class Graphics
    {
        public static int BlitCount { get; private set; }
        /// <summary>Nothing is drawn; the blit is only counted.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => BlitCount++;
        public static void Blit(Texture source, RenderTexture dest) => BlitCount++;
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreRender;
        public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000;
        public RenderTexture targetTexture;
        /// <summary>
        /// Falls back to any enabled camera when none is tagged MainCamera. Unity's Camera.main
        /// returns null then.
        /// </summary>
        public static Camera main =>
            Object.FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.tag == "MainCamera" ? 0 : 1).FirstOrDefault();
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelWidth / (float)pixelHeight;
        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
        /// <summary>View space looks down -z, as in Unity.</summary>
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        public Ray ViewportPointToRay(Vector3 position)
        {
            float h = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var local = new Vector3((position.x * 2 - 1) * h * aspect, (position.y * 2 - 1) * h, 1);
            return new Ray(transform.position, transform.rotation * local);
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var view = worldToCameraMatrix.MultiplyPoint(position);
            var clip = projectionMatrix.MultiplyPoint(view);
            return new Vector3((clip.x + 1) / 2, (clip.y + 1) / 2, -view.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        internal static void RenderAll()
        {
            foreach (var cam in Object.FindObjectsOfType<Camera>().Where(c => c.enabled))
            {
                try { onPreRender?.Invoke(cam); } catch (Exception e) { Host.Fail(e); }
                var src = new RenderTexture(cam.pixelWidth, cam.pixelHeight, 24);
                Host.SendToObject(cam.gameObject, "OnRenderImage", src, cam.targetTexture);
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
