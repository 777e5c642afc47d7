// Stand-in for UnityEngine.Resources: text assets from the Resources folder beside this assembly, blank prefabs and art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // Paths outside Prefab/ that the callers use as a GameObject, with the part they take from it.
        static readonly Dictionary<string, Type> objectPaths = new Dictionary<string, Type>
        {
            { "MainAnim/Dragon/rain", typeof(ParticleSystem) },
        };

        // Prefabs whose script has another name than the prefab.
        static readonly Dictionary<string, string> prefabScripts = new Dictionary<string, string>
        {
            { "Prefab/NewUser", "NewUserName" },
        };

        // LoadAll: the caller (AccountManage) looks for avatar_bg and numbered avatar_N textures.
        static readonly Dictionary<string, string[]> blankSets = new Dictionary<string, string[]>
        {
            { "Avatar", new[] { "avatar_bg", "avatar_0", "avatar_1", "avatar_2", "avatar_3", "avatar_4", "avatar_5", "avatar_6", "avatar_7", "avatar_8" } },
        };

        static string Root
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            if (type == null) type = typeof(Object);
            string file = FindFile(path);
            bool image = file != null && IsImage(file);
            bool untyped = type == typeof(Object);
            string last = path.Substring(path.LastIndexOf('/') + 1);

            if (file != null && !image && (untyped || type == typeof(TextAsset)))
            {
                byte[] data = File.ReadAllBytes(file);
                return new TextAsset { name = last, data = data, content = File.ReadAllText(file, Encoding.UTF8) };
            }
            if (type == typeof(TextAsset)) return null;
            // Any GameObject path, even one with no asset, gives a blank inactive object; Unity's
            // Resources.Load returns null where no asset exists.
            if (type == typeof(GameObject) || (untyped && (path.StartsWith("Prefab/") || objectPaths.ContainsKey(path))))
                return Prefab(path);
            if (untyped || type == typeof(Texture) || type == typeof(Texture2D))
            {
                Texture2D tex = (Texture2D)Blank(typeof(Texture2D), last);
                if (image) tex.LoadImage(File.ReadAllBytes(file));
                return tex;
            }
            // Other asset types likewise come back blank rather than null, while a Component type
            // gives null; Unity returns the component on the loaded prefab.
            if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)) return Blank(type, last);
            return null;
        }

        // Every asset in the folder; blank textures for the folders the callers expect art in.
        public static Object[] LoadAll(string path)
        {
            List<Object> list = new List<Object>();
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                foreach (string f in Directory.GetFiles(dir))
                    list.Add(Load(path + "/" + Path.GetFileNameWithoutExtension(f)));
            }
            else
            {
                string[] names;
                // A missing folder yields these blank textures; Unity's LoadAll returns an empty
                // array.
                if (blankSets.TryGetValue(path, out names))
                    foreach (string n in names) list.Add(Blank(typeof(Texture2D), n));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Does nothing; Unity's UnloadAsset frees the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        /// <summary>
        /// Reports completion at once; Unity's operation finishes over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }

        internal static void ClearCache() { prefabs.Clear(); }

        // A blank object of that type (a Texture is a Texture2D).
        internal static Object Blank(Type type, string name)
        {
            if (type == typeof(Texture)) type = typeof(Texture2D);
            Object o;
            try { o = (Object)Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return null; }
            o.name = name;
            return o;
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(Root, path);
            if (File.Exists(full)) return full;
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir, name + ".*"))
                if (Path.GetFileNameWithoutExtension(f) == name) return f;
            return null;
        }

        static bool IsImage(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            return ext == ".png" || ext == ".jpg" || ext == ".jpeg";
        }

        // An inactive GameObject named after the last segment, carrying the project's MonoBehaviour of that name.
        static GameObject Prefab(string path)
        {
            GameObject go;
            if (prefabs.TryGetValue(path, out go) && go != null) return go;
            string last = path.Substring(path.LastIndexOf('/') + 1);
            go = new GameObject(last);
            go.selfActive = false;
            go.isAssetRoot = true;
            go.blank = true;
            Type carried;
            if (!objectPaths.TryGetValue(path, out carried)) carried = ProjectBehaviour(prefabScripts.ContainsKey(path) ? prefabScripts[path] : last);
            if (carried != null) go.AddComponent(carried);
            prefabs[path] = go;
            return go;
        }

        static Type ProjectBehaviour(string name)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm == typeof(Resources).Assembly || asm.IsDynamic) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && !t.IsAbstract && typeof(MonoBehaviour).IsAssignableFrom(t) && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                        return t;
            }
            return null;
        }
    }
}
