// Part of the Unity engine stand-in: UnityEngine.Resources, reading the game's Resources folder from disk.
// Text files (.xml, .json, .txt, .bytes...) load as TextAsset, images (.png, .jpg) as Sprite or Texture2D.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        // Host part: the folder that stands for the game's Resources folders (the game's project copies
        // src/Resources next to the program).
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly string[] textExtensions = { ".xml", ".json", ".txt", ".bytes", ".csv", ".html", ".htm", ".yaml" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        // The first file named path (without its extension) that loads as the type asked for, or null.
        public static Object Load(string path, Type systemTypeInstance)
        {
            string folder = Path.GetDirectoryName(Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar)));
            if (!Directory.Exists(folder)) return null;
            string name = Path.GetFileName(path);
            var files = Directory.GetFiles(folder)
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Path.GetFileNameWithoutExtension(f) == name ? 0 : 1).ThenBy(f => f, StringComparer.Ordinal);
            foreach (string file in files)
            {
                var asset = LoadFile(file, systemTypeInstance);
                if (asset != null) return asset;
            }
            return null;
        }

        static Object LoadFile(string file, Type type)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            if (textExtensions.Contains(extension) && type.IsAssignableFrom(typeof(TextAsset)))
                return new TextAsset(File.ReadAllBytes(file)) { name = name };
            if (!imageExtensions.Contains(extension)) return null;
            var texture = new Texture2D(2, 2) { name = name };
            texture.LoadImage(File.ReadAllBytes(file));
            if (type.IsAssignableFrom(typeof(Sprite)))
            {
                var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            return type.IsAssignableFrom(typeof(Texture2D)) ? texture : null;
        }
    }
}
