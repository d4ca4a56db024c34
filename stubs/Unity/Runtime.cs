// Stand-in for Unity (UnityEngine): input, screen, time, application, textures, immediate-mode GUI and the
// attributes the scripts carry. Input is fed by the console of the stand-in player loop (Player).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode
    {
        Y,
        Z,
        KeypadPlus,
        KeypadMinus,
        RightControl,
        LeftControl,
        RightAlt,
        LeftAlt
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static float scrollWheel;

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Keys given to the console are pressed and held for one frame, so both answer true in that frame.
        /// </summary>
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key);
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scrollWheel : 0f;
    }

    public static class Screen
    {
        public static int height => 1080;
    }

    /// <summary>
    /// Frame time is fixed: every frame lasts Player.FrameTime seconds.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => Player.FrameTime;
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// A Data folder beside the running program, so its parent is the program's folder.
        /// </summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static bool isPlaying => true;
        public static void Quit() => Player.HasQuit = true;
    }

    public enum TextureFormat
    {
        ARGB32
    }

    public class Texture2D : Object
    {
        private readonly Color[] pixels;

        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            name = string.Empty;
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        /// <summary>
        /// There is no graphics card to upload to; the pixels are kept as set.
        /// </summary>
        public void Apply() { }
    }

    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset border = new RectOffset();
    }

    public static class GUI
    {
        /// <summary>
        /// The stand-in has no screen to draw on; immediate-mode drawing goes nowhere.
        /// </summary>
        public static void Box(Rect position, string text, GUIStyle style) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type)
        {
            this.type = type;
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAs : Attribute
    {
        public FormerlySerializedAs(string oldName) { }
    }
}
