// Stand-in for the Unity engine (not Unity's code): meshes that keep their data, textures that know their
// size, materials and shaders that keep their properties, cameras, lights, text, particles and audio as
// plain data. Nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Meshes, textures and materials keep the data set on them, and a few reads are worked out
    /// from that data: mesh bounds and normals from the vertices and triangles, mip levels averaged
    /// from the base pixels, and a texture's size from the header of a PNG or JPEG.
    /// </summary>
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        Vector3[] v = new Vector3[0], n = new Vector3[0];
        Vector2[] uv0 = new Vector2[0];
        List<int[]> subs = new List<int[]> { new int[0] };

        public IndexFormat indexFormat;
        public Bounds bounds;

        public Vector3[] vertices { get { return (Vector3[])v.Clone(); } set { v = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get { return (Vector3[])n.Clone(); } set { n = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uv0.Clone(); } set { uv0 = (Vector2[])value.Clone(); } }

        public int subMeshCount
        {
            get { return subs.Count; }
            set
            {
                while (subs.Count < value) subs.Add(new int[0]);
                if (subs.Count > value) subs.RemoveRange(value, subs.Count - value);
            }
        }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { n = inNormals.ToArray(); }
        /// <summary>
        /// Only channel 0 is kept, and UVs for any other channel are dropped; Unity stores each UV
        /// channel.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv0 = uvs.ToArray(); }
        /// <summary>
        /// The indices are not checked against the vertex count here; Unity refuses triangles that
        /// point past the last vertex and logs an error.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) { subs[submesh] = (int[])triangles.Clone(); }
        public void SetTriangles(List<int> triangles, int submesh) { subs[submesh] = triangles.ToArray(); }
        public int[] GetTriangles(int submesh) { return (int[])subs[submesh].Clone(); }

        public void RecalculateBounds()
        {
            bounds = v.Length == 0 ? new Bounds(Vector3.zero, Vector3.zero) : new Bounds(v[0], Vector3.zero);
            foreach (Vector3 p in v) bounds.Encapsulate(p);
        }

        // Each vertex gets the normalized sum of the normals of the faces that use it.
        public void RecalculateNormals()
        {
            n = new Vector3[v.Length];
            foreach (int[] t in subs)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 cara = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
                    for (int k = 0; k < 3; k++) n[t[i + k]] += cara;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
        }

        // Tangents only serve the renderer; the stand-in keeps none.
        public void RecalculateTangents() { }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var vs = new List<Vector3>();
            var ns = new List<Vector3>();
            var us = new List<Vector2>();
            var ts = new List<int[]>();
            foreach (CombineInstance c in combine)
            {
                int base0 = vs.Count;
                Matrix4x4 m = useMatrices ? c.transform : Matrix4x4.identity;
                vs.AddRange(c.mesh.v.Select(p => m.MultiplyPoint3x4(p)));
                ns.AddRange(c.mesh.n.Length == c.mesh.v.Length ? c.mesh.n.Select(q => m.MultiplyVector(q).normalized) : new Vector3[c.mesh.v.Length]);
                us.AddRange(c.mesh.uv0.Length == c.mesh.v.Length ? c.mesh.uv0 : new Vector2[c.mesh.v.Length]);
                ts.Add(c.mesh.subs[c.subMeshIndex].Select(i => i + base0).ToArray());
            }
            v = vs.ToArray();
            n = ns.ToArray();
            uv0 = us.ToArray();
            subs = mergeSubMeshes ? new List<int[]> { ts.SelectMany(t => t).ToArray() } : ts;
            RecalculateBounds();
        }

        internal override Object Clonar()
        {
            var m = new Mesh { name = name, indexFormat = indexFormat, bounds = bounds };
            m.v = (Vector3[])v.Clone();
            m.n = (Vector3[])n.Clone();
            m.uv0 = (Vector2[])uv0.Clone();
            m.subs = subs.Select(t => (int[])t.Clone()).ToList();
            return m;
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh malla;
        public Mesh sharedMesh { get { return malla; } set { malla = value; } }
    }

    public class Renderer : Component
    {
        [SerializeField] bool habilitado = true;
        [SerializeField] Material[] materiales = new Material[0];
        public bool enabled { get { return habilitado; } set { habilitado = value; } }
        public Material[] sharedMaterials { get { return (Material[])materiales.Clone(); } set { materiales = (Material[])value.Clone(); } }
        public Material sharedMaterial
        {
            get { return materiales.Length > 0 ? materiales[0] : null; }
            set { if (materiales.Length == 0) materiales = new Material[1]; materiales[0] = value; }
        }
        /// <summary>
        /// This returns the shared material itself, unlike Unity, where reading material gives the
        /// renderer its own copy of the material.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> conocidos = new Dictionary<string, Shader>();

        // Any shader name is known to the stand-in.
        public static Shader Find(string name)
        {
            Shader s;
            if (!conocidos.TryGetValue(name, out s) || s == null) conocidos[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> propiedades = new Dictionary<string, object>();
        readonly HashSet<string> claves = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// This is true only for a name that a Set call has stored, unlike Unity, which answers
        /// from the shader's declared properties.
        /// </summary>
        public bool HasProperty(string name) { return propiedades.ContainsKey(name); }
        public void SetFloat(string name, float value) { propiedades[name] = value; }
        public void SetInt(string name, int value) { propiedades[name] = (float)value; }
        public void SetColor(string name, Color value) { propiedades[name] = value; }
        public Color GetColor(string name) { object o; return propiedades.TryGetValue(name, out o) && o is Color c ? c : Color.white; }
        public void SetTexture(string name, Texture value) { propiedades[name] = value; }
        public Texture GetTexture(string name) { object o; propiedades.TryGetValue(name, out o); return o as Texture; }
        public void EnableKeyword(string keyword) { claves.Add(keyword); }
        public void DisableKeyword(string keyword) { claves.Remove(keyword); }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        readonly bool conMips;
        Color32[] pixeles;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            conMips = mipChain;
            Medir(width, height);
        }

        public bool isReadable { get; private set; } = true;

        public int mipmapCount
        {
            get
            {
                if (!conMips) return 1;
                int n = 1;
                for (int lado = Math.Max(width, height); lado > 1; lado /= 2) n++;
                return n;
            }
        }

        internal void Medir(int ancho, int alto)
        {
            width = ancho;
            height = alto;
            pixeles = new Color32[ancho * alto];
        }

        /// <summary>
        /// The index is y * width + x with no range check, so an x past the edge lands in another
        /// row; Unity clamps or repeats coordinates that fall outside the texture.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { Legible(); pixeles[y * width + x] = color; }

        // The pixels of mip level miplevel, each the average of the block of base pixels it covers.
        public Color32[] GetPixels32(int miplevel)
        {
            Legible();
            // Mip levels are averaged from the current base pixels on each call, so a SetPixel
            // shows in them before Apply, unlike Unity, where mip levels change only on Apply.
            int paso = 1 << miplevel, w = Math.Max(1, width >> miplevel), h = Math.Max(1, height >> miplevel);
            var salida = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int r = 0, g = 0, b = 0, a = 0, n = 0;
                    for (int yy = y * paso; yy < Math.Min(height, (y + 1) * paso); yy++)
                        for (int xx = x * paso; xx < Math.Min(width, (x + 1) * paso); xx++)
                        {
                            Color32 c = pixeles[yy * width + xx];
                            r += c.r; g += c.g; b += c.b; a += c.a; n++;
                        }
                    n = Math.Max(1, n);
                    salida[y * w + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
                }
            return salida;
        }

        public void SetPixels32(Color32[] colors)
        {
            Legible();
            if (colors.Length != pixeles.Length) throw new ArgumentException("Texture2D.SetPixels32: wrong size of array");
            pixeles = (Color32[])colors.Clone();
        }

        public void Apply() { Apply(true, false); }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }

        // Compression only changes how the renderer stores the texture; the stand-in keeps the pixels.
        public void Compress(bool highQuality) { Legible(); }

        void Legible() { if (!isReadable) throw new InvalidOperationException("Texture '" + name + "' is not readable"); }
    }

    public static class ImageConversion
    {
        // Reads the size of a PNG or JPEG; any other data leaves the texture as it was and gives false.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            int w, h;
            if (!Medida(data, out w, out h)) return false;
            // Only the size is taken from the image, and the resized texture holds all-zero
            // pixels; Unity decodes the image into the pixels.
            tex.Medir(w, h);
            return true;
        }

        static bool Medida(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (d.Length >= 24 && d.Take(8).SequenceEqual(png) && d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
            {
                w = Ent(d, 16, 4);
                h = Ent(d, 20, 4);
                return w > 0 && h > 0;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            // JPEG: walk the segments to the first start-of-frame marker, which holds the size.
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                byte marca = d[i + 1];
                if (marca >= 0xC0 && marca <= 0xCF && marca != 0xC4 && marca != 0xC8 && marca != 0xCC)
                {
                    h = Ent(d, i + 5, 2);
                    w = Ent(d, i + 7, 2);
                    return w > 0 && h > 0;
                }
                i += 2 + Ent(d, i + 2, 2);
            }
            return false;
        }

        static int Ent(byte[] d, int i, int n)
        {
            int v = 0;
            for (int k = 0; k < n; k++) v = (v << 8) | d[i + k];
            return v;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); }
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public float range = 10f;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }

    public sealed class Font : Object
    {
        Material mat;
        public Material material { get { if (mat == null) mat = new Material(Shader.Find("GUI/Text Shader")) { name = name }; return mat; } }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text = "";
        public Font font;
        public int fontSize;
        public float characterSize = 1f;
        public TextAnchor anchor;
        public TextAlignment alignment;
        public Color color = Color.white;
    }

    public sealed class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // Length, channels and frequency are ignored and only the name is kept, unlike Unity,
            // where the clip has that length and format.
            return new AudioClip { name = name };
        }
    }

    public class AudioSource : Behaviour
    {
        public float spatialBlend;
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;

        /// <summary>Stand-in only: the clips PlayOneShot was given, in order.</summary>
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip) { oneShots.Add(clip); }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4 }

    public class ParticleSystemRenderer : Renderer { }

    // Data only: the modules keep what is set on them, and emission is a flag.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        [SerializeField] bool emitiendo = true;

        public bool isEmitting { get { return emitiendo; } }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { emitiendo = true; }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { emitiendo = false; }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public NoiseModule noise { get; } = new NoiseModule();

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; curve = null; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient { color = color }; }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient { gradient = gradient }; }
        }

        public sealed class MainModule
        {
            public bool loop = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace;
            public int maxParticles = 1000;
        }

        public sealed class EmissionModule { public MinMaxCurve rateOverTime = 10f; }

        public sealed class ShapeModule
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float angle = 25f, radius = 1f;
        }

        public sealed class SizeOverLifetimeModule { public bool enabled; public MinMaxCurve size = 1f; }
        public sealed class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color = Color.white; }
        public sealed class NoiseModule { public bool enabled; public MinMaxCurve strength = 1f; public float frequency = 0.5f; }
    }
}
