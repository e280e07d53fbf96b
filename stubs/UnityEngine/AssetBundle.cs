// Stand-in for the Unity engine (UnityEngine.dll): AssetBundle (a blank bundle whose assets are blank placeholders).
using System;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            // Any non-null bytes give a bundle here, whereas Unity returns null when the data is
            // not a valid asset bundle.
            return binary == null ? null : new AssetBundle();
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public Object LoadAsset(string name, Type type)
        {
            if (name == "AssetBundleManifest") return new AssetBundleManifest();
            return Resources.MakeAsset(name, type == typeof(Object) ? typeof(GameObject) : type);
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest r = new AssetBundleRequest();
            r.loaded = LoadAsset(name, type);
            r.done = true;
            return r;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            destroyed = true;
        }
    }

    public class AssetBundleManifest : Object
    {
        public string[] GetAllDependencies(string assetBundleName)
        {
            return new string[0];
        }

        public string[] GetDirectDependencies(string assetBundleName)
        {
            return new string[0];
        }
    }
}
