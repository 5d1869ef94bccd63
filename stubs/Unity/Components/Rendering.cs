// Stand-in for UnityEngine rendering types (Unity engine): Renderer, Material, Shader, Texture, Sprite, Camera,
// UnityEngine.Rendering.CommandBuffer. They keep the values set on them; nothing is drawn. Camera projections are computed.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        Shader(string name) { this.name = name; }
        /// <summary>One shader object per name (no shader files exist to load, so every name is found).</summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s) || s == null) shaders[name] = s = new Shader(name);
            return s;
        }
        public static int PropertyToID(string name)
        {
            lock (ids) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
        }
    }

    /// <summary>Named shader properties kept in dictionaries, keyed by Shader.PropertyToID.</summary>
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        T Get<T>(int id) => values.TryGetValue(id, out object v) && v is T t ? t : default;
        public void SetColor(string name, Color v) => values[Shader.PropertyToID(name)] = v;
        public void SetFloat(string name, float v) => values[Shader.PropertyToID(name)] = v;
        public void SetTexture(string name, Texture v) => values[Shader.PropertyToID(name)] = v;
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
    }

    public class Material : Object
    {
        readonly MaterialPropertyBlock props = new MaterialPropertyBlock();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var kv in source.props.values) props.values[kv.Key] = kv.Value;
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color v) => props.SetColor(name, v);
        public Color GetColor(string name) => HasProperty(name) ? props.GetColor(name) : Color.white;
        /// <summary>
        /// Here a name counts only once this material holds a value for it, through SetColor, color
        /// or the copy constructor; Unity answers from the properties the shader declares. So
        /// GetColor on a name never set gives white, whatever the shader.
        /// </summary>
        public bool HasProperty(string name) => props.values.ContainsKey(Shader.PropertyToID(name));
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format;
        /// <summary>
        /// mipChain and linear are ignored: the texture always holds a single level of Color
        /// values, whatever the format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear = false)
        {
            this.width = width; this.height = height; this.format = format;
            pixels = new Color[width * height];
        }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge; Unity clamps or repeats them
        /// according to the texture's wrap mode, which this stub does not have.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        /// <summary>Bilinear sample at normalized (u, v), clamped at the edges.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }
        /// <summary>Copies from the screen, which shows nothing: the copied area becomes the screen's clear colour (black).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
        }
        /// <summary>
        /// The body is empty because there is no GPU copy to upload to. SetPixel changes are
        /// already visible to GetPixel and to the encoders.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public byte[] EncodeToPNG() => ImageEncoding.Png(width, height, GetPixel);
        public byte[] EncodeToJPG(int quality = 75) => ImageEncoding.Jpeg(width, height, GetPixel, quality);
    }

    public class RenderTexture : Texture
    {
        bool created;
        public bool autoGenerateMips = true;
        public int depth;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        /// <summary>
        /// Create only sets the flag; no storage is allocated, unlike Unity, which allocates the
        /// texture on the graphics device.
        /// </summary>
        public bool Create() => created = true;
        public bool IsCreated() => created;
        public void Release() => created = false;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        /// <summary>
        /// pixelsPerUnit is ignored and not kept, whereas Unity's Sprite stores it and exposes it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        // Runtime state, not copied by Instantiate (as in Unity): the copy makes its own material instances.
        [NonSerialized] Material[] instances;
        [NonSerialized] MaterialPropertyBlock block;
        bool _enabled = true;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])value.Clone(); instances = null; } }
        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set { var m = shared.Length == 0 ? new Material[1] : (Material[])shared.Clone(); m[0] = value; shared = m; instances = null; } }
        /// <summary>Like Unity, reading materials gives this renderer its own copies of the shared materials.</summary>
        public Material[] materials
        {
            get
            {
                if (instances == null)
                {
                    instances = new Material[shared.Length];
                    for (int i = 0; i < shared.Length; i++) instances[i] = shared[i] == null ? null : new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                    shared = (Material[])instances.Clone();
                }
                return (Material[])instances.Clone();
            }
            set { shared = (Material[])value.Clone(); instances = (Material[])value.Clone(); }
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties == null ? null : new MaterialPropertyBlock();
            if (block != null) foreach (var kv in properties.values) block.values[kv.Key] = kv.Value;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public float startWidth = 1, endWidth = 1;
        public Color startColor = Color.white, endColor = Color.white;
        public int numCapVertices;
        public Gradient colorGradient = new Gradient();
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        /// <summary>
        /// Here the line is resized to the array's length; Unity leaves positionCount as it is and
        /// expects it to be set before SetPositions.
        /// </summary>
        public void SetPositions(Vector3[] positions) { positionCount = positions.Length; Array.Copy(positions, points, positions.Length); }
    }


    /// <summary>Camera: keeps its settings; the projections between world, screen and viewport are computed from
    /// its transform, field of view (or orthographic size) and the Screen size.</summary>
    public class Camera : Behaviour
    {
        [NonSerialized] readonly Dictionary<CameraEvent, List<CommandBuffer>> buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
        public float fieldOfView = 60, nearClipPlane = 0.3f, orthographicSize = 5;
        public bool orthographic;

        public static Camera main
        {
            get
            {
                // If no enabled camera carries the MainCamera tag, this falls back to the first
                // enabled camera found; Unity returns null in that case.
                Camera first = null;
                foreach (var c in FindObjectsOfType<Camera>())
                {
                    if (!c.enabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }
        public static Camera[] allCameras => Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled);

        /// <summary>
        /// The size is always the Screen size: there is no viewport rect or target texture that
        /// could make it smaller, as there is in Unity.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight;
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!buffers.TryGetValue(evt, out var list)) buffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { if (buffers.TryGetValue(evt, out var list)) list.Remove(buffer); }

        // Half height of the view at distance z in front of the camera.
        float HalfHeight(float z) => orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float h = HalfHeight(local.z);
            if (h == 0) h = 1e-6f;
            return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            float h = HalfHeight(viewport.z);
            var local = new Vector3((viewport.x - 0.5f) * 2 * h * aspect, (viewport.y - 0.5f) * 2 * h, viewport.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var v = WorldToViewportPoint(world);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 screen) => new Vector3(screen.x / pixelWidth, screen.y / pixelHeight, screen.z);
        public Ray ViewportPointToRay(Vector3 viewport)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane + 1));
            return new Ray(near, (far - near).normalized);
        }
        public Ray ScreenPointToRay(Vector3 screen) => ViewportPointToRay(ScreenToViewportPoint(screen));
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeForwardOpaque = 4, AfterForwardOpaque, BeforeImageEffects = 12, AfterImageEffects, AfterEverything = 14 }
    public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2 }

    public struct RenderTargetIdentifier
    {
        public readonly BuiltinRenderTextureType type;
        public readonly int nameID;
        public readonly Texture texture;
        public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; nameID = -1; texture = null; }
        public RenderTargetIdentifier(int nameID) { type = BuiltinRenderTextureType.None; this.nameID = nameID; texture = null; }
        public RenderTargetIdentifier(Texture tex) { type = BuiltinRenderTextureType.None; nameID = -1; texture = tex; }
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }

    /// <summary>A list of recorded rendering commands (by name); nothing executes them.</summary>
    public class CommandBuffer
    {
        public string name = "";
        public readonly List<string> commands = new List<string>();
        readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        public void Clear() { commands.Clear(); globals.Clear(); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point) => commands.Add($"GetTemporaryRT {nameID} {width}x{height}");
        public void ReleaseTemporaryRT(int nameID) => commands.Add($"ReleaseTemporaryRT {nameID}");
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => commands.Add("Blit");
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) => commands.Add("Blit " + mat?.name);
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) => commands.Add("Blit " + mat?.name + " " + pass);
        public void SetGlobalFloat(string name, float value) { globals[Shader.PropertyToID(name)] = value; commands.Add("SetGlobalFloat " + name); }
        public void SetGlobalVector(string name, Vector4 value) { globals[Shader.PropertyToID(name)] = value; commands.Add("SetGlobalVector " + name); }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { globals[Shader.PropertyToID(name)] = value; commands.Add("SetGlobalTexture " + name); }
    }
}
