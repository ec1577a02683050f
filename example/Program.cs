// Does the mod loader's part: sets the plugins folder given as the first argument, then wakes the plugin.
using System;
using BepInEx;
using DSPJapanesePlugin;

try
{
    Paths.PluginPath = args[0];
    new Plugin().Awake();
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
