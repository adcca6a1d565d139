// Stand-in for the Unity engine: Resources, loading assets from the Resources folder beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Paths are relative to Resources/ beside the program and have no extension. A .wav file
    /// loads as an AudioClip, a .png/.jpg/.jpeg file as a Texture2D, and a .json file as the
    /// ScriptableObject type asked for, holding its serialized fields. An asset loads once and
    /// is handed out again until destroyed.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            var full = Path.Combine(Root, path);
            var folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder))
            {
                return null;
            }

            return Directory.GetFiles(folder, Path.GetFileName(full) + ".*")
                .OrderBy(file => file, StringComparer.Ordinal)
                .Select(file => LoadFile(file, typeof(T)))
                .OfType<T>()
                .FirstOrDefault();
        }

        /// <summary>Every asset of the type in the folder and its subfolders.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Path.Combine(Root, path);
            if (!Directory.Exists(folder))
            {
                return Array.Empty<T>();
            }

            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .OrderBy(file => file, StringComparer.Ordinal)
                .Select(file => LoadFile(file, typeof(T)))
                .OfType<T>()
                .ToArray();
        }

        private static Object LoadFile(string file, Type type)
        {
            if (Loaded.TryGetValue(file, out var asset) && asset != null)
            {
                return type.IsInstanceOfType(asset) ? asset : null;
            }

            var name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".wav":
                    asset = AudioClip.FromWav(File.ReadAllBytes(file), name);
                    break;
                case ".png":
                case ".jpg":
                case ".jpeg":
                    asset = Texture2D.FromImageHeader(File.ReadAllBytes(file), name);
                    break;
                case ".json" when typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract:
                    asset = (Object)Activator.CreateInstance(type, true);
                    asset.name = name;
                    JsonUtility.Overwrite(File.ReadAllText(file), asset);
                    break;
                default:
                    return null;
            }

            if (asset != null)
            {
                Loaded[file] = asset;
            }

            return asset;
        }
    }
}
