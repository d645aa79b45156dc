// Stand-in for the Unity engine's Resources (UnityEngine): assets by path; where the host has registered none, a blank placeholder of the asked type (missing art), the same one for each path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(GameObject)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        // A GameObject or a component type gives a prefab (on a blank GameObject asset outside the scene);
        // other asset types a blank asset named after the path's last part.
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            s_Assets.TryGetValue(path, out asset);
            GameObject go = asset as GameObject ?? (asset is Component ? ((Component)asset).gameObject : null);
            if (systemTypeInstance == typeof(GameObject) || typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                if (go == null)
                {
                    go = EngineLoop.NewPrefab(Name(path));
                    s_Assets[path] = go;
                }
                if (systemTypeInstance == typeof(GameObject)) return go;
                return go.GetComponent(systemTypeInstance) ?? go.AddComponent(systemTypeInstance);
            }
            if (asset != null && systemTypeInstance.IsInstanceOfType(asset)) return asset;
            asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
            asset.name = Name(path);
            s_Assets[path] = asset;
            return asset;
        }

        internal static void Add(string path, Object asset) { s_Assets[path] = asset; }

        internal static void Clear() { s_Assets.Clear(); }

        static string Name(string path) { return path.Substring(path.LastIndexOf('/') + 1); }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.progress = 1f;
            op.isDone = true;
            return op;
        }
    }
}
