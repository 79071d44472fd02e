// Stand-in for Unity's UnityEngine assembly: only the members the mod, the example and the tests
// call. There is no renderer: textures keep their pixels in memory, and the IMGUI calls record
// what is drawn so the host can print it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type);
    }

    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        // Uploads the pixels to the GPU in Unity; here there is no GPU, so they stay where they are.
        public void Apply() { }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r; this.g = g; this.b = b; a = 1f;
        }

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Math.Max(0f, Math.Min(1f, t));
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t)
                { a = from.a + (to.a - from.a) * t };
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public sealed class GUILayoutOption { }

    /// <summary>IMGUI: each call records its line in Drawn; a button reports a press when the host
    /// has named the start of its caption in Press.</summary>
    public static class GUILayout
    {
        public static readonly List<string> Drawn = new List<string>();
        public static string Press;

        public static void Label(string text) => Drawn.Add(text);
        public static void Space(float pixels) => Drawn.Add("");

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Drawn.Add("[" + text + "]");
            return !string.IsNullOrEmpty(Press) && text.StartsWith(Press, StringComparison.OrdinalIgnoreCase);
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption();
    }
}
