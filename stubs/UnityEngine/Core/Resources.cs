// A plain stand-in for Unity's Resources: assets the host registers under a folder, as a project's Resources folders hold them.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly List<(string folder, Object asset)> assets = new List<(string, Object)>();

        /// <summary>Registers an asset under a Resources folder (the host's part, in place of the project's files).</summary>
        public static void Add(string folder, Object asset) => assets.Add((folder.Trim('/'), asset));

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            string folder = path.Trim('/');
            foreach (var (f, asset) in assets)
            {
                if ((f == folder || f.StartsWith(folder + "/") || folder.Length == 0) && asset is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        internal static void Clear() => assets.Clear();
    }
}
