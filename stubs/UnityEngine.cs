// Stand-in of the game engine (UnityEngine): only the members that src/Plugin.cs uses, with a plain
// object tree and textures that hold their size but no pixels. Nothing is drawn.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Compares references only, so a destroyed object never equals null here, unlike Unity,
        /// where a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !ReferenceEquals(a, b);
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        internal Object Clone() => (Object)MemberwiseClone();

        // Copies a GameObject with its components and children, under the parent when one is given.
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            var source = (GameObject)(Object)original;
            var copy = new GameObject(source.name);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.parent = parent;
            foreach (Component component in source.components)
                copy.Attach((Component)component.Clone());
            foreach (Transform child in source.transform.children)
                Instantiate(child.gameObject, copy.transform);
            return (T)(Object)copy;
        }

        /// <summary>
        /// Only detaches the GameObject from its parent and throws for a component; Unity destroys
        /// the object and also accepts components.
        /// </summary>
        public static void Destroy(Object o) => ((GameObject)o).transform.parent = null;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf = true;
        public GameObject gameObject => this;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // Runs the component's Awake, then its Start, as the engine would.
        public T AddComponent<T>() where T : Component, new()
        {
            // Start runs at once here; Unity calls Awake during AddComponent but defers Start
            // until just before the object's first update.
            T component = Attach(new T());
            foreach (string message in new[] { "Awake", "Start" })
                typeof(T).GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Includes inactive objects, unlike Unity, whose parameterless call skips inactive
        /// children.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public void SetActive(bool value) => activeSelf = value;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get => parentTransform;
            // Keeps localPosition, so the world position moves with the new parent; Unity's parent
            // setter keeps the world position instead.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 left => new Vector2(-1, 0);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
    }

    public struct Color { }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public enum FilterMode { Point }

    public enum RenderTextureFormat { Default }

    public enum RenderTextureReadWrite { Linear }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        // Textures are bilinear-filtered unless told otherwise.
        public FilterMode filterMode = (FilterMode)1;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Takes the image's size from the PNG header, resizing the texture to fit it.
        public bool LoadImage(byte[] data)
        {
            // Reads only the width and height at bytes 16 and 20 and always returns true; Unity
            // decodes the pixels of a PNG or JPG and returns false for data it cannot read.
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }

        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
            new RenderTexture { width = width, height = height };

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Vector2 pivot;
        public float pixelsPerUnit;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public class Material
    {
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public bool flipX;
    }
}
