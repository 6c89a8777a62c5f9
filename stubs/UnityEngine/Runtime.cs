// Stand-in for the rest of the Unity engine that the plug-in touches: the application, the
// screen, canvases, asset bundles, fonts, shaders and materials, and the value types. Nothing is
// rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        /// <summary>
        /// Settable here; in Unity it is read-only and reports the platform the player runs on.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string unityVersion { get; set; } = "6000.3.17f1";
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static event Action? quitting;

        /// <summary>
        /// Only raises quitting here; Unity also closes the player.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera? worldCamera { get; set; }
    }

    public static class RectTransformUtility
    {
        // Overlay and camera canvases alike: the world point is taken as the screen point.
        public static Vector2 WorldToScreenPoint(Camera? cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }

    /// <summary>A bundle is read as text: one asset name a line.</summary>
    public class AssetBundle : Object
    {
        private readonly string[] m_assetNames;

        private AssetBundle(string[] assetNames) => m_assetNames = assetNames;

        public static AssetBundle? LoadFromMemory(byte[] binary)
        {
            string[] names = Encoding.UTF8.GetString(binary).Split('\n').Select(n => n.Trim()).Where(n => n.Length > 0).ToArray();
            return names.Length == 0 ? null : new AssetBundle(names);
        }

        public T? LoadAsset<T>(string name) where T : Object, new() =>
            m_assetNames.Contains(name, StringComparer.OrdinalIgnoreCase) ? new T { name = Path.GetFileNameWithoutExtension(name) } : null;

        public void Unload(bool unloadAllLoadedObjects) => Destroy(this);
    }

    public class Font : Object
    {
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader of that name; Unity returns null when no shader has the
        /// name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> m_properties = new Dictionary<int, object>();

        public Shader? shader { get; set; }

        // A material exposes the properties of its shader once it has one.
        public bool HasProperty(int nameID) => shader != null;
        public void SetColor(int nameID, Color value) => m_properties[nameID] = value;
        public void SetFloat(int nameID, float value) => m_properties[nameID] = value;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => new Color(0f, 0f, 0f, 0f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float x { get; }
        public float y { get; }
        public float width { get; }
        public float height { get; }
    }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        public float lineHeight { get; set; }
    }
}

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SMOOTH = 4121, SDFAA = 4169 }
}
