// A plain stand-in for the Unity engine, which is a host program that is not rebuilt here: only the
// members that the scripts in src/ call, and what the example needs to play the engine's part.
// PNG encoding and decoding are handed to the BigGustave package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 }
    public enum FilterMode { Point }
    public enum WrapMode { Loop }

    public struct Vector2 { public float x, y; }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
        public static Color operator +(Color c, Color d) => new Color(c.r + d.r, c.g + d.g, c.b + d.b, c.a + d.a);
    }

    public class Object
    {
        /// <summary>
        /// Only a null check in this stub; Unity's operator also gives false for an object that has
        /// been destroyed.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
    }

    public class GameObject : Object
    {
        public string name;
        public readonly Transform transform;
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        /// <summary>
        /// This stub only creates and attaches the component; Unity also runs a MonoBehaviour's
        /// Awake when it is added.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
        public Renderer renderer => (Renderer)GetComponent(typeof(Renderer));
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public string name => gameObject.name;
        public Transform transform => gameObject.transform;
        public Renderer renderer => gameObject.renderer;
        public Animation animation => (Animation)gameObject.GetComponent(typeof(Animation));

        // Nothing here has children, so this is the object's own component.
        public Component GetComponentInChildren(Type type) => gameObject.GetComponent(type);
    }

    public class MonoBehaviour : Component
    {
        // A WWW is complete once made, so the routine runs to its end at once.
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext()) { }
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// A plain field in this stub that keeps whatever angle is set, a negative one included;
        /// Unity derives it from the rotation and reads back angles between 0 and 360.
        /// </summary>
        public Vector3 eulerAngles;
    }

    public class Animation : Component
    {
        public WrapMode wrapMode;
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public FilterMode filterMode;
        readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // Coordinates outside the texture wrap around (the engine's Repeat wrap mode); (0,0) is the
        // bottom left.
        int Index(int x, int y) => ((y % height + height) % height) * width + (x % width + width) % width;

        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
        public void SetPixels(Color[] colors) => colors.CopyTo(pixels, 0);
        /// <summary>
        /// Does nothing in this stub, where the pixels live only in memory; Unity uploads the
        /// changed pixels to the graphics card here.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            PngBuilder png = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; ++y)
                for (int x = 0; x < width; ++x)
                {
                    Color c = GetPixel(x, height - 1 - y);
                    png.SetPixel(new Pixel(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a), false), x, y);
                }
            return png.Save();
        }

        static byte Byte(float channel) => (byte)Math.Round(Math.Clamp(channel, 0, 1) * 255);
    }

    public class Material
    {
        public Texture mainTexture;

        public void SetTexture(string name, Texture texture)
        {
            // Any other property name is ignored in this stub, whereas Unity sets the texture
            // under that name on the material.
            if (name == "_MainTex") mainTexture = texture;
        }
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class WWW
    {
        public readonly Texture2D texture;

        public WWW(string url)
        {
            Png png = Png.Open(url.Substring("file://".Length));
            texture = new Texture2D(png.Width, png.Height, TextureFormat.ARGB32, false);
            for (int y = 0; y < png.Height; ++y)
                for (int x = 0; x < png.Width; ++x)
                {
                    Pixel p = png.GetPixel(x, png.Height - 1 - y);
                    texture.SetPixel(x, y, new Color(p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f));
                }
        }
    }

    public static class Application
    {
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets");
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        static bool down, held, up, wasHeld;
        static float scroll;

        // The host sets the mouse for each frame; the button is held from its down frame until its up
        // frame, which no longer counts as held.
        public static void SetFrame(Vector3 mouse, bool buttonDown, bool buttonUp, float wheel)
        {
            mousePosition = mouse;
            down = buttonDown;
            up = buttonUp;
            held = down || (wasHeld && !up);
            wasHeld = held && !up;
            scroll = wheel;
        }

        public static float GetAxis(string axis) => axis == "Mouse ScrollWheel" ? scroll : 0;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
    }

    public struct Ray { public Vector3 origin; }

    public class Camera : Component
    {
        // The scene is flat here: a ray is the screen point it starts from.
        public Ray ScreenPointToRay(Vector3 position) => new Ray { origin = position };
    }

    // Stands in for the 3D scene: each collider is given the screen rectangle, in pixels, where its
    // object is seen.
    public class Collider : Component
    {
        public Rect screenRect;
        public Collider() { Physics.colliders.Add(this); }
    }

    public struct RaycastHit
    {
        public Transform transform;
        public Collider collider;
        public Vector2 textureCoord;
    }

    public static class Physics
    {
        public static readonly List<Collider> colliders = new List<Collider>();

        /// <summary>
        /// Gives the first collider in list order whose rectangle holds the point, where Unity's
        /// raycast gives the nearest hit along the ray.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            foreach (Collider c in colliders)
            {
                Rect r = c.screenRect;
                float u = (ray.origin.x - r.x) / r.width, v = (ray.origin.y - r.y) / r.height;
                if (u < 0 || u >= 1 || v < 0 || v >= 1) continue;
                hit = new RaycastHit { transform = c.transform, collider = c, textureCoord = new Vector2 { x = u, y = v } };
                return true;
            }
            return false;
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static float Range(float min, float max) => min + random.Next(int.MaxValue) / (float)(int.MaxValue - 1) * (max - min);
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
