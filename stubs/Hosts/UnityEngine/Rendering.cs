// Stand-in for Unity's renderer: cameras, textures, materials, shaders, meshes, lights, colliders and
// Physics.Raycast, audio and the navmesh obstacle. A picture is a line of text: a camera renders
// "view from (x, y, z), frame N" into its target texture, with the post effects and lights that
// reach it, and a Texture2D shows "still image WxH".
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum MaterialGlobalIlluminationFlags { None, RealtimeEmissive }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum AudioRolloffMode { Logarithmic, Linear }

    public class Texture : Object
    {
        internal string picture;
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color32[] _pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
            picture = $"still image {width}x{height}";
        }
        public void SetPixel(int x, int y, Color c) => _pixels[y * width + x] = c;
        public void SetPixels32(Il2CppStructArray<Color32> colors)
        {
            for (int i = 0; i < _pixels.Length && i < colors.Length; i++) _pixels[i] = colors[i];
        }
        /// <summary>
        /// Does nothing, so the picture stays "still image WxH" whatever pixels were set, unlike
        /// Unity, which uploads the pixels to the texture.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            picture = "blank";
        }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool Create() => true;
        public void Release() => picture = "blank";
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Ignores the texture, rect and pivot and returns an empty Sprite, unlike Unity, which
        /// builds the sprite from that part of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();
        internal string[] Properties;

        // The game's render pipeline has these; any other name is not found.
        public static Shader Find(string name)
        {
            if (Known.TryGetValue(name, out var s)) return s;
            string[] props = name switch
            {
                "Universal Render Pipeline/Lit" or "Universal Render Pipeline/Simple Lit"
                    => new[] { "_BaseColor", "_BaseMap", "_Metallic", "_Smoothness", "_EmissionColor" },
                "Universal Render Pipeline/Unlit" => new[] { "_BaseColor", "_BaseMap" },
                _ => null,
            };
            if (props == null) return null;
            return Known[name] = new Shader { name = name, Properties = props };
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            // Keywords and globalIlluminationFlags are not copied, unlike Unity, whose copy
            // constructor takes every property and keyword of the source.
            _values = new Dictionary<string, object>(source._values);
        }

        public Shader shader { get; set; }
        /// <summary>
        /// color and mainTexture are plain fields, not tied to SetColor or SetTexture, unlike
        /// Unity, where they read and write the shader's main colour and texture properties such as
        /// _BaseColor.
        /// </summary>
        public Color color { get; set; }
        public Texture mainTexture { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
        public bool HasProperty(string name) => shader != null && shader.Properties.Contains(name);
        public void SetTexture(string name, Texture t) => _values[name] = t;
        public void SetColor(string name, Color c) => _values[name] = c;
        public void SetFloat(string name, float f) => _values[name] = f;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    }

    public class Mesh : Object
    {
        public bool isReadable { get; set; } = true;
        public Rendering.IndexFormat indexFormat { get; set; }
        /// <summary>
        /// Leaves the mesh unchanged, unlike Unity, which fills it from the combine instances.
        /// </summary>
        public void CombineMeshes(Il2CppStructArray<CombineInstance> combine, bool mergeSubMeshes, bool useMatrices) { }
        public void RecalculateBounds() { }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        // The player's camera.
        private static Camera _main;
        public static Camera main { get => _main == null ? null : _main; internal set => _main = value; }
        public static Camera[] allCameras => Live.OfType<Camera>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToArray();

        public void Render()
        {
            if (targetTexture == null) return;
            var at = transform.position;
            var picture = $"view from {at}, frame {Time.frameCount}";
            var graded = Rendering.Volume.EffectsFor(this);
            if (graded.Count > 0) picture += ", graded " + string.Join(" + ", graded);
            // Every light type, directional included, counts only within its range of the camera's
            // position, unlike Unity, where a directional light has no range.
            var lamps = Live.OfType<Light>().Where(l => l.enabled && l.gameObject.activeInHierarchy
                && Vector3.Distance(l.transform.position, at) <= l.range).Select(l => l.name).ToList();
            if (lamps.Count > 0) picture += ", lit by " + string.Join(" + ", lamps);
            targetTexture.picture = picture;
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public LightShadows shadows { get; set; }
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; }
    }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        // Layers 8 and up are free for a game's own use; these are Unity's built-in ones.
        public static string LayerToName(int layer) => layer switch
        {
            0 => "Default", 1 => "TransparentFX", 2 => "Ignore Raycast", 4 => "Water", 5 => "UI", _ => "",
        };
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        // The nearest enabled box collider along the ray, each box turned and scaled with its object.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            var dir = direction.normalized;
            float best = maxDistance;
            // Only BoxColliders can be hit and no layer is skipped, unlike Unity, which tests
            // every collider type and by default skips the Ignore Raycast layer.
            foreach (var box in Object.Live.OfType<BoxCollider>())
            {
                if (!box.enabled || !box.gameObject.activeInHierarchy) continue;
                var toLocal = box.transform.worldToLocalMatrix;
                var o = toLocal.MultiplyPoint3x4(origin) - box.center;
                var d = toLocal.MultiplyVector(dir);
                var half = box.size * 0.5f;
                if (!Slabs(new[] { o.x, o.y, o.z }, new[] { d.x, d.y, d.z }, new[] { half.x, half.y, half.z }, out var t, out var axis, out var sign)) continue;
                if (t < 0f || t > best) continue;
                best = t;
                var n = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
                hit = new RaycastHit
                {
                    point = origin + dir * t,
                    normal = box.transform.localToWorldMatrix.MultiplyVector(n).normalized,
                    distance = t,
                    collider = box,
                };
            }
            return hit.collider != null;
        }

        // Where a ray from o along d enters the box -half..half, and through which face.
        private static bool Slabs(float[] o, float[] d, float[] half, out float tEnter, out int axis, out float sign)
        {
            tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            axis = 0;
            sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (System.MathF.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < -half[i] || o[i] > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                float near = System.MathF.Min(t1, t2), far = System.MathF.Max(t1, t2);
                if (near > tEnter) { tEnter = near; axis = i; sign = d[i] > 0f ? -1f : 1f; }
                if (far < tExit) tExit = far;
            }
            return tEnter <= tExit && tExit >= 0f;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; }
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; }
        public float maxDistance { get; set; }
        public float volume { get; set; }
    }
}

namespace UnityEngine.AI
{
    public enum NavMeshObstacleShape { Capsule, Box }

    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public bool carving { get; set; }
    }
}
