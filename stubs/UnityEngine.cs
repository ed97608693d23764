// Stand-in for UnityEngine: a plain replacement for the parts of the Unity engine that the
// plug-in and the other stand-ins call. It renders nothing and runs no frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // Copies a GameObject with its components and children, as Unity's Instantiate does.
        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a GameObject can be copied here; a component as original fails on the cast.
            // Unity's Instantiate also accepts a component and then copies its whole GameObject.
            var source = original as GameObject;
            var copy = new GameObject(original.name + "(Clone)");
            foreach (var component in source.components)
            {
                var clone = component.Copy();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.children.AddRange(source.children.Select(Instantiate));
            return copy as T;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();

        public GameObject(string name) { this.name = name; }

        // Adds the component and calls its Awake, as Unity does.
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            // Unity only calls Awake on an active object and later also calls OnEnable and Start.
            // This stub calls Awake alone and calls it at once.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T GetComponentInChildren<T>() =>
            GetComponent<T>() ?? children.Select(child => child.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;

        public Material sharedMaterial
        {
            get => shared.FirstOrDefault();
            set => shared = new[] { value };
        }

        public Material material => materials[0];

        // The first read gives this renderer its own copies of its materials, which
        // sharedMaterial returns from then on.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                    shared = shared.Select(material => new Material(material) { name = material.name + " (Instance)" }).ToArray();
                instanced = true;
                return shared.ToArray();
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(string name) { this.name = name; }

        public Material(Material source) : this(source.name) { colors = new Dictionary<string, Color>(source.colors); }

        public void SetColor(string name, Color value) => colors[name] = value;

        public Color GetColor(string name) => colors.TryGetValue(name, out var value) ? value : default;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color red => new Color(1f, 0f, 0f, 1f);

        public override string ToString() => FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    // The stand-in's bundle format is plain text: one line a prefab, "Name: ComponentType, ...".
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            foreach (var line in new StreamReader(stream).ReadToEnd().Split('\n').Where(line => line.Contains(':') && !line.StartsWith("#")))
            {
                var parts = line.Split(':');
                var prefab = new GameObject(parts[0].Trim());
                foreach (var type in parts[1].Split(',').Where(type => type.Trim() != ""))
                    prefab.AddComponent(Type.GetType(type.Trim(), true));
                bundle.prefabs[prefab.name] = prefab;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => prefabs.TryGetValue(name, out var prefab) ? prefab as T : null;
    }
}
