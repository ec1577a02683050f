/*
 * Defines the plugin's name and two folder paths under BepInEx's plugin directory.
 */
using System.IO;
using BepInEx;

namespace DSPJapanesePlugin
{
    public static class Utils
    {
        public const string PluginName = "DSPJapanesePlugin";
        public static string PluginPath = Path.Combine(Paths.PluginPath, PluginName);
        /// <summary>
        /// Same as above, but the folder name has a fixed prefix.
        /// </summary>
        public static string PluginPathForModman = Path.Combine(Paths.PluginPath, $"zenderix-{PluginName}");
    }
}
