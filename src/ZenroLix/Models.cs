/*
 * Builds and caches the shared materials, textures and primitive-based models for cameras,
 * monitors and TVs. Materials are created on first request and kept in one string-keyed
 * dictionary, so every model asking for the same key gets the same instance. The screen material
 * is shared by every monitor and TV, so one SetScreenTexture call changes all of them at once.
 * Model builders create their parts under a hidden, inactive root, strip each primitive's own
 * collider and add one box collider on the model root. Helpers add lights, 3D audio, nav obstacles
 * and mesh colliders, and Combine merges same-material child meshes into one renderer per
 * material.
 */
using System;
using System.Collections.Generic;
using ElleFen;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace ZenroLix;

internal static class Models
{
    /// <summary>
    /// ScreenMaterial (key "screen") and Mat share this cache, so Mat called with the key "screen"
    /// would return the screen material.
    /// </summary>
    private static readonly Dictionary<string, Material> Mats = new();

    // Single material shared by every screen.
    public static Material ScreenMaterial
    {
        get
        {
            // A cached material that Unity has destroyed compares equal to null, so it is rebuilt
            // rather than returned.
            if (Mats.TryGetValue("screen", out var m) && m != null)
            {
                return m;
            }
            // Shader fallback order is URP Unlit, then the built-in Unlit/Texture, then whatever
            // LitShader finds. A white base colour leaves the screen texture untinted.
            m = new Material(Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Texture") ?? LitShader()) { name = "SC_screen", color = Color.white };
            if (m.HasProperty("_BaseColor"))
            {
                m.SetColor("_BaseColor", Color.white);
            }

            // Keeps the material from being freed by an unused-asset sweep while no screen
            // references it.
            m.hideFlags = HideFlags.DontUnloadUnusedAsset;
            // The material must be stored before SetScreenTexture runs, because that method reads
            // ScreenMaterial again; storing first turns that read into a cache hit instead of
            // endless recursion.
            Mats["screen"] = m;
            SetScreenTexture(NoSignalTexture);
            return m;
        }
    }

    // "No signal" frame: blue-ish snow, generated once and shared.
    private static Texture2D _noSignal;
    public static Texture2D NoSignalTexture
    {
        get
        {
            if (_noSignal != null)
            {
                return _noSignal;
            }
            // 64x36 keeps a 16:9 shape, and the fixed seed 7 gives the same snow pattern on every
            // run.
            _noSignal = new Texture2D(64, 36, TextureFormat.RGBA32, false);
            var rnd = new System.Random(7);
            for (var x = 0; x < 64; x++)
            {
                for (var y = 0; y < 36; y++)
                {
                    // Grey level lies in [0.08, 0.20) and blue gets 30% more; e.g. v = 0.1 gives
                    // (0.1, 0.1, 0.13), which tints the noise blue.
                    var v = 0.08f + (float)rnd.NextDouble() * 0.12f;
                    _noSignal.SetPixel(x, y, new Color(v, v, v * 1.3f, 1f));
                }
            }

            // Without Apply the SetPixel writes would not reach the GPU and would not appear when
            // rendered.
            _noSignal.Apply();
            _noSignal.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return _noSignal;
        }
    }

    // Hidden container for templates.
    private static GameObject _root;
    public static Transform Root
    {
        get
        {
            // Created once on first use. Because it is inactive, every template parented under it
            // stays hidden, and DontDestroyOnLoad keeps the templates across scene loads.
            if (_root == null)
            {
                _root = new GameObject(Kit.Prefix + "Templates");
                _root.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(_root);
            }

            return _root.transform;
        }
    }

    /// <summary>
    /// Named shortcuts into Mat giving colour, metallic and smoothness; the LED and lens also pass
    /// an emission colour with channels above 1, which makes them glow brighter than their base
    /// colour.
    /// </summary>
    internal static Material Concrete => Mat("concrete", new Color(0.58f, 0.58f, 0.56f), 0f, 0.12f);
    internal static Material Mortar => Mat("mortar", new Color(0.42f, 0.42f, 0.41f), 0f, 0.05f);
    internal static Material SteelDark => Mat("steel_dark", new Color(0.2f, 0.21f, 0.23f), 0.8f, 0.45f);
    internal static Material SteelLight => Mat("steel_light", new Color(0.55f, 0.57f, 0.6f), 0.85f, 0.55f);
    internal static Material Housing => Mat("housing", new Color(0.86f, 0.86f, 0.84f), 0.1f, 0.5f);
    internal static Material BlackPlastic => Mat("black", new Color(0.05f, 0.05f, 0.06f), 0.2f, 0.6f);
    internal static Material LedRed => Mat("led_red", new Color(1f, 0.1f, 0.1f), 0f, 0.8f, new Color(4f, 0.2f, 0.2f));
    internal static Material LensWarm => Mat("lens_warm", new Color(1f, 0.96f, 0.85f), 0f, 0.9f, new Color(3f, 2.8f, 2.3f));
    internal static Material Chain => Mat("chain", new Color(0.52f, 0.54f, 0.57f), 0.7f, 0.4f);
    internal static Material Burlap => Mat("burlap", new Color(0.62f, 0.55f, 0.4f), 0f, 0.05f);
    internal static Material Hazard => Mat("hazard", new Color(0.95f, 0.75f, 0.1f), 0f, 0.3f);

    public static void SetScreenTexture(Texture tex)
    {
        var m = ScreenMaterial;
        // Returning early on the same texture means repeated calls set nothing.
        if (m.mainTexture == tex)
        {
            return;
        }

        m.mainTexture = tex;
        // URP Unlit/Lit materials keep their own _BaseMap, which mainTexture may not reach.
        if (m.HasProperty("_BaseMap"))
        {
            m.SetTexture("_BaseMap", tex);
        }
    }

    private static Shader _litShader;

    /// <summary>
    /// Finds a lit shader once and caches it: URP Lit, then URP Simple Lit, then the shader of the
    /// first loaded material whose shader name contains "Lit", and finally the built-in Standard
    /// shader. The result can still be null if none of these exist.
    /// </summary>
    private static Shader LitShader()
    {
        if (_litShader != null)
        {
            return _litShader;
        }
        _litShader = Shader.Find("Universal Render Pipeline/Lit");
        if (_litShader == null)
        {
            _litShader = Shader.Find("Universal Render Pipeline/Simple Lit");
        }

        if (_litShader == null)
        {
            // FindObjectsOfTypeAll also sees loaded materials that are not in any scene, so this
            // can borrow a shader already in memory when Shader.Find cannot locate one by name.
            foreach (var m in Resources.FindObjectsOfTypeAll<Material>())
            {
                if (m != null && m.shader != null && m.shader.name.Contains("Lit"))
                {
                    _litShader = m.shader;
                    break;
                }
            }
        }

        if (_litShader == null)
        {
            _litShader = Shader.Find("Standard");
        }
        return _litShader;
    }

    /// <summary>
    /// When the key is already cached, the other arguments are ignored, so the first call for a key
    /// fixes its colour and surface values. Otherwise it builds a lit material and sets each
    /// property only if the chosen shader has it.
    /// </summary>
    public static Material Mat(string key, Color color, float metallic = 0f, float smoothness = 0.3f, Color? emission = null)
    {
        if (Mats.TryGetValue(key, out var m) && m != null)
        {
            return m;
        }

        m = new Material(LitShader()) { name = Kit.Prefix + key, color = color };
        if (m.HasProperty("_BaseColor"))
        {
            m.SetColor("_BaseColor", color);
        }

        if (m.HasProperty("_Metallic"))
        {
            m.SetFloat("_Metallic", metallic);
        }

        if (m.HasProperty("_Smoothness"))
        {
            m.SetFloat("_Smoothness", smoothness);
        }

        // _Smoothness is the URP name and _Glossiness the built-in Standard name for the same
        // value, so whichever shader LitShader picked receives it.
        if (m.HasProperty("_Glossiness"))
        {
            m.SetFloat("_Glossiness", smoothness);
        }

        if (emission.HasValue)
        {
            // The _EMISSION keyword switches on the emissive shader variant; RealtimeEmissive lets
            // the glow contribute to realtime global illumination.
            m.EnableKeyword("_EMISSION");
            if (m.HasProperty("_EmissionColor"))
            {
                m.SetColor("_EmissionColor", emission.Value);
            }

            m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
        }

        m.hideFlags = HideFlags.DontUnloadUnusedAsset;
        Mats[key] = m;
        return m;
    }

    internal static GameObject NewRoot(string name)
    {
        // Anything built from this sits under the inactive Root, so it is not shown until it is
        // moved out from there.
        var go = new GameObject(name);
        go.transform.SetParent(Root, false);
        return go;
    }

    /// <summary>
    /// Places a Unity primitive in parent's local space, with no rotation when euler is null. Its
    /// built-in collider is removed unless keepCollider is true; DestroyImmediate removes it at
    /// once rather than at the end of the frame, so it is already gone when the caller continues.
    /// </summary>
    internal static GameObject Prim(PrimitiveType type, Transform parent, Vector3 pos, Vector3 scale, Material mat, Vector3? euler = null, bool keepCollider = false)
    {
        var go = GameObject.CreatePrimitive(type);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = pos;
        go.transform.localRotation = euler.HasValue ? Quaternion.Euler(euler.Value) : Quaternion.identity;
        go.transform.localScale = scale;
        var r = go.GetComponent<MeshRenderer>();
        if (r != null)
        {
            r.sharedMaterial = mat;
        }

        if (!keepCollider)
        {
            var c = go.GetComponent<Collider>();
            if (c != null)
            {
                UnityEngine.Object.DestroyImmediate(c);
            }
        }

        return go;
    }

    internal static GameObject Box(Transform p, Vector3 pos, Vector3 size, Material m, Vector3? euler = null)
        => Prim(PrimitiveType.Cube, p, pos, size, m, euler);

    /// <summary>
    /// Unity's cylinder primitive is 2 units tall and 1 unit wide, so the scale is radius*2 across
    /// and height*0.5 along Y; e.g. radius 0.035 and height 0.02 give (0.07, 0.01, 0.07).
    /// </summary>
    internal static GameObject Rod(Transform p, Vector3 pos, float radius, float height, Material m, Vector3? euler = null)
        => Prim(PrimitiveType.Cylinder, p, pos, new Vector3(radius * 2f, height * 0.5f, radius * 2f), m, euler);

    internal static void AddBoxCollider(GameObject go, Vector3 center, Vector3 size)
    {
        var bc = go.AddComponent<BoxCollider>();
        bc.center = center;
        bc.size = size;
    }

    internal static void NavBlock(GameObject go, Vector3 center, Vector3 size)
    {
        AddNavObstacle(go, center, size);
    }

    /// <summary>
    /// Adds a carving box obstacle that cuts its footprint out of the navmesh. Any exception is
    /// discarded, so the build continues, possibly without a working obstacle.
    /// </summary>
    private static void AddNavObstacle(GameObject go, Vector3 center, Vector3 size)
    {
        try
        {
            var nav = go.AddComponent<UnityEngine.AI.NavMeshObstacle>();
            nav.shape = UnityEngine.AI.NavMeshObstacleShape.Box;
            nav.center = center;
            nav.size = size;
            nav.carving = true;
        }
        catch
        {
        }
    }

    // Merges child meshes sharing a material into one mesh each. Nothing is merged when
    // any child mesh is not readable.
    public static void Combine(Transform root)
    {
        // Filters are grouped by material instance id, and mats keeps the material for each id so
        // the merged renderer can use it.
        var groups = new Dictionary<int, List<MeshFilter>>();
        var mats = new Dictionary<int, Material>();
        foreach (var mf in root.GetComponentsInChildren<MeshFilter>(true))
        {
            // The root's own mesh is left alone because the root becomes the parent of the result.
            if (mf.transform == root || mf.sharedMesh == null)
            {
                continue;
            }
            // Returning here, before any mesh is built or destroyed, leaves the hierarchy
            // untouched, since CombineMeshes needs readable vertex data.
            if (!mf.sharedMesh.isReadable)
            {
                return;
            }
            var r = mf.GetComponent<MeshRenderer>();
            if (r == null || r.sharedMaterial == null)
            {
                continue;
            }
            var key = r.sharedMaterial.GetInstanceID();
            if (!groups.TryGetValue(key, out var list))
            {
                list = groups[key] = new List<MeshFilter>();
                mats[key] = r.sharedMaterial;
            }
            list.Add(mf);
        }
        // Each child's matrix is localToWorld followed by world-to-root, which puts its vertices
        // in root space. The merged object is parented to root at the identity local transform, so
        // the geometry lands exactly where the children were.
        var worldToRoot = root.worldToLocalMatrix;
        foreach (var kv in groups)
        {
            // A lone mesh gains nothing from merging, so it is kept as is.
            if (kv.Value.Count < 2)
            {
                continue;
            }
            var combine = new Il2CppStructArray<CombineInstance>(kv.Value.Count);
            for (var i = 0; i < kv.Value.Count; i++)
            {
                combine[i] = new CombineInstance
                {
                    mesh = kv.Value[i].sharedMesh,
                    transform = worldToRoot * kv.Value[i].transform.localToWorldMatrix
                };
            }
            var m = new Mesh { name = "HTF_Combined" };
            // 32-bit indices let the merged mesh exceed 65,535 vertices, the 16-bit limit.
            m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            // mergeSubMeshes true yields one submesh for the single material; useMatrices true
            // applies the transforms set above.
            m.CombineMeshes(combine, true, true);
            m.RecalculateBounds();
            m.hideFlags = HideFlags.DontUnloadUnusedAsset;
            var co = new GameObject("Combined_" + mats[kv.Key].name);
            co.transform.SetParent(root, false);
            co.AddComponent<MeshFilter>().sharedMesh = m;
            co.AddComponent<MeshRenderer>().sharedMaterial = mats[kv.Key];
            // The originals are removed at once so they do not render on top of the merged copy.
            foreach (var mf in kv.Value)
            {
                UnityEngine.Object.DestroyImmediate(mf.gameObject);
            }
        }
    }

    // Adds mesh colliders to children whose names start with one of the prefixes.
    internal static void MeshColliders(GameObject root, params string[] prefixes)
    {
        // Inactive children are included. The break stops a name that matches several prefixes
        // from getting more than one collider.
        foreach (var mf in root.GetComponentsInChildren<MeshFilter>(true))
        {
            foreach (var p in prefixes)
            {
                if (mf.name.StartsWith(p, StringComparison.Ordinal))
                {
                    var mc = mf.gameObject.AddComponent<MeshCollider>();
                    mc.sharedMesh = mf.sharedMesh;
                    break;
                }
            }
        }
    }

    internal static Light AddPointLight(Transform parent, string name, Vector3 local, float range, float intensity, Color color)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        var l = go.AddComponent<Light>();
        l.type = LightType.Point;
        l.range = range;
        l.intensity = intensity;
        l.color = color;
        l.shadows = LightShadows.None;
        return l;
    }

    internal static AudioSource AddAudio(Transform parent, string name, Vector3 local, AudioClip clip,
        bool loop, bool playOnAwake, float volume, float maxDistance)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        var a = go.AddComponent<AudioSource>();
        a.clip = clip;
        a.loop = loop;
        a.playOnAwake = playOnAwake;
        // spatialBlend 1 makes the sound fully 3D; with linear rolloff it plays at full volume
        // within 1.5 units and fades to silence at maxDistance.
        a.spatialBlend = 1f;
        a.rolloffMode = AudioRolloffMode.Linear;
        a.minDistance = 1.5f;
        a.maxDistance = maxDistance;
        a.volume = volume;
        return a;
    }

    // ---------------------------------------------------------------- security camera

    public const float WallHeight = 2.4f;
    public const float WallThick = 0.25f;

    public static GameObject SecurityCamera()
    {
        var root = NewRoot("SC_Camera");
        var t = root.transform;

        Box(t, new Vector3(0f, 0f, 0.01f), new Vector3(0.12f, 0.16f, 0.02f), Housing) // mounting plate
            .name = "WallPlate";
        Box(t, new Vector3(0f, 0f, 0.08f), new Vector3(0.04f, 0.04f, 0.12f), Housing) // swivel arm
            .name = "Arm";

        // The Head is tilted 20° downward and carries the body, hood, lens, LED and FeedPoint, so
        // all of them tilt together.
        var head = new GameObject("Head");
        head.transform.SetParent(t, false);
        head.transform.localPosition = new Vector3(0f, 0f, 0.15f);
        head.transform.localRotation = Quaternion.Euler(20f, 0f, 0f);
        var h = head.transform;
        Box(h, new Vector3(0f, 0f, 0.08f), new Vector3(0.11f, 0.10f, 0.26f), Housing) // body
            .name = "Body";
        Box(h, new Vector3(0f, 0.058f, 0.10f), new Vector3(0.13f, 0.012f, 0.30f), Housing) // hood
            .name = "Hood";
        // +Z is forward on camera bodies.
        Rod(h, new Vector3(0f, 0f, 0.215f), 0.035f, 0.020f, BlackPlastic, new Vector3(90f, 0f, 0f))
            .name = "Lens";
        Prim(PrimitiveType.Sphere, h, new Vector3(0.038f, -0.035f, 0.212f), Vector3.one * 0.016f, LedRed)
            .name = "LED";

        // FeedPoint is an empty marker in head space. The lens centre is at 0.215 and its half
        // length is 0.01, so its front face is at 0.225 and the marker sits 0.015 beyond it.
        var feed = new GameObject("FeedPoint");
        feed.transform.SetParent(h, false);
        feed.transform.localPosition = new Vector3(0f, 0f, 0.24f);
        // A single collider on the root spans z 0 to 0.32, because Prim removed every part's own
        // collider.
        AddBoxCollider(root, new Vector3(0f, 0f, 0.16f), new Vector3(0.16f, 0.20f, 0.32f));

        return root;
    }

    public static GameObject Monitor()
    {
        var root = NewRoot("SC_Monitor");
        var t = root.transform;

        Box(t, new Vector3(0f, 0f, 0.015f), new Vector3(0.2f, 0.16f, 0.03f), SteelDark)
            .name = "Bracket";
        Box(t, new Vector3(0f, 0f, 0.055f), new Vector3(0.8f, 0.48f, 0.05f), BlackPlastic)
            .name = "Bezel";
        // The bezel's front face is at 0.055 + 0.025 = 0.08, so the quad at 0.0815 sits 1.5 mm
        // ahead and does not z-fight with it. The 180° Y turn flips the quad, which faces -Z by
        // default, to face outward along +Z.
        Prim(PrimitiveType.Quad, t, new Vector3(0f, 0.01f, 0.0815f), new Vector3(0.74f, 0.4f, 1f), ScreenMaterial, new Vector3(0f, 180f, 0f))
            .name = "Screen";
        // The screen spans y -0.19 to 0.21 and the bezel reaches ±0.24, so the LED at (0.36,
        // -0.22) lands in the bezel border below the screen's right edge.
        Prim(PrimitiveType.Sphere, t, new Vector3(0.36f, -0.22f, 0.081f), Vector3.one * 0.012f, LedRed)
            .name = "PowerLED";
        AddBoxCollider(root, new Vector3(0f, 0f, 0.05f), new Vector3(0.8f, 0.48f, 0.08f));

        return root;
    }

    public static GameObject BigTV()
    {
        var root = NewRoot("SC_BigTV");
        var t = root.transform;

        Box(t, new Vector3(0f, 0f, 0.02f), new Vector3(0.4f, 0.3f, 0.04f), SteelDark)
            .name = "Bracket";
        Box(t, new Vector3(0f, 0f, 0.07f), new Vector3(1.9f, 1.1f, 0.05f), BlackPlastic)
            .name = "Bezel";
        // Same layout as the monitor: the bezel's front face is at 0.07 + 0.025 = 0.095, and the
        // screen sits 1.5 mm ahead of it.
        Prim(PrimitiveType.Quad, t, new Vector3(0f, 0f, 0.0965f), new Vector3(1.85f, 1.05f, 1f), ScreenMaterial, new Vector3(0f, 180f, 0f))
            .name = "Screen";
        Prim(PrimitiveType.Sphere, t, new Vector3(0.9f, -0.538f, 0.096f), Vector3.one * 0.012f, LedRed)
            .name = "PowerLED";
        AddBoxCollider(root, new Vector3(0f, 0f, 0.06f), new Vector3(1.9f, 1.1f, 0.1f));

        return root;
    }

    // Square icon with a darker border on a transparent background.
    public static Sprite FallbackIcon(Color color)
    {
        // Each call builds a new texture and sprite; nothing is cached.
        var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        var clear = new Color(0f, 0f, 0f, 0f);
        for (var x = 0; x < 64; x++)
        {
            for (var y = 0; y < 64; y++)
            {
                // inside covers pixels 7–56 on each axis, leaving a 7-pixel transparent margin;
                // border is the outer 4 pixels of that square (7–10 and 53–56).
                var inside = x > 6 && x < 57 && y > 6 && y < 57;
                var border = inside && (x < 11 || x > 52 || y < 11 || y > 52);
                // Multiplying a Color scales alpha too, so with an opaque colour the border gets
                // both darker RGB and alpha 0.55.
                tex.SetPixel(x, y, !inside ? clear : border ? color * 0.55f : color);
            }
        }

        tex.Apply();
        tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
        var sprite = Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return sprite;
    }
}
