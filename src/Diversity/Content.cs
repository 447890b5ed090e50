/*
 * Loads the bundle file named diversity from the running assembly's folder into the static
 * MainAssets, which other code reads its assets from.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Diversity
{
    /// <summary>
    /// The plug-in's assets: the bundle "diversity" beside the plug-in
    /// </summary>
    public static class Content
    {
        public static AssetBundle MainAssets;

        public static void Load()
        {
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "diversity");
            MainAssets = AssetBundle.LoadFromFile(path);
            // When the load fails, MainAssets stays null and only an error is logged.
            if (MainAssets == null)
            {
                Diversity.mls.LogError($"Failed to load the asset bundle at {path}!");
                return;
            }
            Diversity.mls.LogInfo("Asset bundle loaded.");
        }
    }
}
