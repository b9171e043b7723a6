// Stand-in for the Unity engine: assets, simple components (sprite renderer, animator, colliders) and Resources.Load.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string propertyName, float value)
        {
            floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            return floats.TryGetValue(propertyName, out var value) ? value : 0f;
        }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>True for non-empty data, which is kept; a PNG header sets width and height.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unity decodes the pixels and returns false for bytes it cannot decode, but nothing
            // is decoded here: any non-empty array succeeds, and only a PNG header changes the
            // size, so a JPEG leaves the texture at its old size (2 x 2 when made by
            // Resources.Load).
            if (data == null || data.Length == 0)
                return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return true;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes, string name)
        {
            data = bytes;
            this.name = name;
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class Renderer : Component
    {
        private Material materialValue;

        public bool enabled { get; set; } = true;

        public Material material
        {
            // In Unity, reading material gives a copy of the shared material the first time; here
            // it gives a new blank Material that holds only the floats set on it.
            get { return materialValue ?? (materialValue = new Material()); }
            set { materialValue = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
    }

    /// <summary>Records what it is told: the last state played, the triggers set (in order) and the parameters.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public string CurrentState { get; private set; }
        public List<string> Triggers { get; } = new List<string>();

        public void Play(string stateName) { CurrentState = stateName; }
        public void SetTrigger(string name) { Triggers.Add(name); }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out var v) && v; }
    }

    /// <summary>Prefabs come from the host's Engine.RegisterPrefab; text assets (and textures) from files in
    /// &lt;AppContext.BaseDirectory&gt;/Resources/&lt;path&gt; with or without an extension.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var prefab = Engine.GetPrefab(path);
                if (!(prefab is null))
                    return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : prefab;
            }
            var isText = type == typeof(Object) || type == typeof(TextAsset);
            // Unity loads any asset type found in a Resources folder, but here Sprite, AudioClip,
            // Material and other non-text, non-texture types give null.
            if (!isText && type != typeof(Texture) && type != typeof(Texture2D))
                return null;
            var key = (isText ? "text:" : "image:") + path;
            if (loaded.TryGetValue(key, out var asset))
                return asset;
            var file = FindFile(path);
            if (file == null)
                return null;
            var bytes = File.ReadAllBytes(file);
            if (isText)
                asset = new TextAsset(bytes, Path.GetFileNameWithoutExtension(file));
            else
            {
                var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
                texture.LoadImage(bytes);
                asset = texture;
            }
            loaded[key] = asset;
            return asset;
        }

        private static string FindFile(string path)
        {
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(full))
                return full;
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
                return null;
            var files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
            Array.Sort(files, StringComparer.Ordinal);
            return files.Length > 0 ? files[0] : null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unity frees unreferenced assets over later frames, but this unloads nothing (every
            // asset stays in the loaded cache) and returns an operation that is already done.
            return new AsyncOperation { isDone = true, progress = 1f };
        }

        internal static void Clear()
        {
            loaded.Clear();
        }
    }
}
