/*
 * Chooses the folder the translation updater works in: the mod-manager install folder whenever it
 * exists, otherwise the plain plugin folder.
 */
using System.IO;
using BepInEx;
using DSPJPTranslationUpdater;

namespace DSPJapanesePlugin
{
    [BepInPlugin(Utils.PluginName, Utils.PluginName, "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        //ローダーに起こされたら、インストール先のフォルダで翻訳ファイルを更新する
        public void Awake()
        {
            string folder = Directory.Exists(Utils.PluginPathForModman) ? Utils.PluginPathForModman : Utils.PluginPath;
            new TranslationUpdater(folder).Update();
        }
    }
}
