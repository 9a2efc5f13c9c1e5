// Stand-in for Unity's built-in components and services (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement,
// UnityEngine.Rendering). No renderer, audio or particles here: they only keep what they were last told.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        internal Material() { }
        public Material(Material source) { color = source.color; }
    }

    public class Renderer : Component
    {
        Material compartido;
        bool propio;
        public ShadowCastingMode shadowCastingMode;

        // Reading gives the renderer its own copy of the material first assigned to it, as Unity does.
        public Material material
        {
            get
            {
                if (!propio) compartido = compartido is null ? new Material() : new Material(compartido);
                propio = true;
                return compartido;
            }
            set { compartido = value; propio = false; }
        }
        internal override void OnClone() => propio = false;
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Color color = Color.white; }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        /// <summary>
        /// Only vertices are combined here; Unity also merges the triangles, normals and other mesh
        /// data.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine) =>
            vertices = combine.SelectMany(c => c.mesh.vertices.Select(c.transform.MultiplyPoint3x4)).ToArray();
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Returns the shared mesh itself. Unity's getter first gives the filter its own copy.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
        /// <summary>
        /// Any camera counts here, and the first one found is returned. Unity only takes an enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public bool loop;
        public AudioClip lastClip;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) => lastClip = clip;
    }

    public class ParticleSystem : Component
    {
        public int emitted;
        public void Emit(int count) => emitted += count;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> valores = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) => valores[name] = value;
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        // Reads Resources/<path>.* beside the program.
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, path + ".*").FirstOrDefault() : null;
            // Any file found becomes a TextAsset, so asking for another asset type throws an
            // InvalidCastException here. Unity returns null in that case.
            return file == null ? null : (T)(Object)new TextAsset { name = path, text = File.ReadAllText(file) };
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json fills public fields and properties. Unity's JsonUtility fills
        /// serializable fields, including private ones marked SerializeField, and no properties.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".islas");
    }

    // No renderer: a capture is a blank PNG filled with the main camera's background colour, written at the end of the frame.
    public static class ScreenCapture
    {
        static readonly List<string> pendientes = new List<string>();
        public static void CaptureScreenshot(string filename) => pendientes.Add(filename);

        internal static void Write()
        {
            foreach (string archivo in pendientes) File.WriteAllBytes(archivo, Png(16, Camera.main ? Camera.main.backgroundColor : Color.white));
            pendientes.Clear();
        }

        static byte[] Png(int lado, Color c)
        {
            byte B(float v) => (byte)Math.Clamp(v * 255, 0, 255);
            var crudo = new MemoryStream();
            using (var z = new ZLibStream(crudo, CompressionLevel.Optimal, true))
                for (int y = 0; y < lado; y++)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < lado; x++) z.Write(new[] { B(c.r), B(c.g), B(c.b) });
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Trozo(png, "IHDR", Grande(lado).Concat(Grande(lado)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Trozo(png, "IDAT", crudo.ToArray());
            Trozo(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] Grande(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static byte[] Grande(int v) => Grande((uint)v);

        static void Trozo(Stream s, string tipo, byte[] datos)
        {
            byte[] cuerpo = tipo.Select(ch => (byte)ch).Concat(datos).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in cuerpo)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            s.Write(Grande(datos.Length));
            s.Write(cuerpo);
            s.Write(Grande(~crc));
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour { public string text = ""; }
    public class Image : Behaviour { }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.pendiente = sceneName;
    }
}
