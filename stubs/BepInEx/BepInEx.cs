// Stand-in for the BepInEx mod loader (the game's host), holding only what the plugin uses.
// It does not load anything: the loader's part is played by example/ and the tests.
using System;

namespace BepInEx
{
    public static class Paths
    {
        //プラグインを格納するフォルダ。ローダーが起動時に設定する
        public static string PluginPath { get; set; }
    }

    public abstract class BaseUnityPlugin
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
        }
    }
}
