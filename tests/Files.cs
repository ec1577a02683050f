using System;
using System.IO;

namespace Tests
{
    // A fresh temporary folder for each test, and file:// URLs to the files written in it.
    public class Files : IDisposable
    {
        public readonly string Dir = Directory.CreateTempSubdirectory().FullName;

        public string Url(string name, string text)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, text);
            return new Uri(path).AbsoluteUri;
        }

        public static string Translation(string folder) =>
            File.ReadAllText(Path.Combine(folder, @"Translation\日本語", "translation_DysonSphereProgram.json"));

        public static string Settings(string folder) =>
            File.ReadAllText(Path.Combine(folder, @"Translation\日本語", "settings.json"));

        public void Dispose() => Directory.Delete(Dir, true);
    }
}
