/*
 * Checks Plugin.Awake end to end: it updates the plain plugin folder until a mod-manager folder
 * appears, and from then on only that folder.
 */
using System.IO;
using BepInEx;
using DSPJapanesePlugin;
using Xunit;

namespace Tests
{
    public class PluginTests
    {
        [Fact]
        public void AwakeUpdatesPlainFolderThenModManagerFolder()
        {
            using var files = new Files();
            // Awake finds both install folders below Paths.PluginPath, so it is pointed at the
            // temp folder first, as the loader would do.
            Paths.PluginPath = files.Dir;
            string plain = Path.Combine(files.Dir, "DSPJapanesePlugin");
            string modman = Path.Combine(files.Dir, "zenderix-DSPJapanesePlugin");
            Directory.CreateDirectory(plain);
            File.WriteAllText(Path.Combine(plain, "updater_settings.txt"),
                $"JSON_URL={files.Url("plain.json", "{\"A\":\"plain\"}")}\nSETTINGS_URL={files.Url("s.json", "{}")}");

            new Plugin().Awake();
            Assert.Equal("{\"A\":\"plain\"}", Files.Translation(plain));

            // Creating this folder changes Awake's choice on the next start.
            Directory.CreateDirectory(modman);
            File.WriteAllText(Path.Combine(modman, "updater_settings.txt"),
                $"JSON_URL={files.Url("modman.json", "{\"A\":\"modman\"}")}\nSETTINGS_URL={files.Url("s.json", "{}")}");

            new Plugin().Awake();
            Assert.Equal("{\"A\":\"modman\"}", Files.Translation(modman));
            // The plain folder still holds its first result, so the second run wrote to one folder
            // only.
            Assert.Equal("{\"A\":\"plain\"}", Files.Translation(plain));
        }
    }
}
