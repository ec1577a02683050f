using System;
using System.IO;
using System.Text.Json;
using DSPJPTranslationUpdater;
using Xunit;

namespace Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// Returns the plugin folder so the caller can read back the files Update wrote.
        /// </summary>
        private static string Update(Files files, string settings)
        {
            string folder = Path.Combine(files.Dir, "plugin");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "updater_settings.txt"), settings);
            new TranslationUpdater(folder).Update();
            return folder;
        }

        // Main sheet: two header rows, names in column 0, Japanese in column 2; mod sheet: one header row, columns 0 and 1.
        private static string UpdateFromSheets(Files files, string main, string mod) => Update(files,
            $"IMPORT_SHEET=True\nMAIN_SHEET_URL={files.Url("main.tsv", main)}\nMOD_SHEET_URL={files.Url("mod.tsv", mod)}\n" +
            "MAIN_SHEET_HEADERS=2\nMAIN_SHEET_NAME_COLUMN=0\nMAIN_SHEET_JP_COLUMN=2\n" +
            "MOD_SHEET_HEADERS=1\nMOD_SHEET_NAME_COLUMN=0\nMOD_SHEET_JP_COLUMN=1\n" +
            $"SETTINGS_URL={files.Url("s.json", "{}")}");

        [Fact]
        public void JsonModeSavesTranslationThenSettings()
        {
            using var files = new Files();
            string folder = Update(files,
                $"IMPORT_SHEET=False\nJSON_URL={files.Url("t.json", "{\n  \"A\":\"鉄\"\n}")}\nSETTINGS_URL={files.Url("s.json", "{\"v\":1}")}");

            Assert.Equal("{\n  \"A\":\"鉄\"\n}", Files.Translation(folder));
            Assert.Equal("{\"v\":1}", Files.Settings(folder));
        }

        [Fact]
        public void SheetModeConvertsMainThenModSheet()
        {
            using var files = new Files();
            // Cells are trimmed, [LF] and [CRLF] become escaped line breaks, quotes are escaped,
            // and a row whose name is blank after trimming is dropped.
            string main = "title\nid\tx\tjp\n" +
                " ItemA \tx\t 鉄[LF]板 \n" +
                "  \tx\tskipped\n" +
                "ItemB\tx\t\"B\"[CRLF]\n";
            string folder = UpdateFromSheets(files, main, "id\tjp\nModA\tMOD\n");

            // The output uses CRLF line breaks and two-space indentation, keeps main rows before
            // mod rows in sheet order, and has no comma after the last entry.
            Assert.Equal("{\r\n  \"ItemA\":\"鉄\\n板\",\r\n  \"ItemB\":\"\\\"B\\\"\\r\\n\",\r\n  \"ModA\":\"MOD\"\r\n}",
                Files.Translation(folder));
            // The main sheet is also kept byte for byte under Data.
            Assert.Equal(main, File.ReadAllText(Path.Combine(folder, "Data", "main_strings.tsv")));
            Assert.Equal("{}", Files.Settings(folder));
        }

        [Fact]
        public void SheetModeWritesJsonForEmptyModSheetAndBackslashCell()
        {
            using var files = new Files();
            // An empty mod sheet must leave no dangling comma, and a backslash in a cell must be
            // escaped; parsing the output as JSON checks both.
            string folder = UpdateFromSheets(files, "title\nid\tx\tjp\nPath\tx\tC:\\Games[LF]end\n", "id\tjp\n");

            var json = JsonDocument.Parse(Files.Translation(folder)).RootElement;
            Assert.Equal("C:\\Games\nend", json.GetProperty("Path").GetString());
            Assert.Single(json.EnumerateObject());
        }

        [Fact]
        public void SettingsFileSkipsCommentsSplitsOnFirstEqualsAndTakesLastKey()
        {
            using var files = new Files();
            // The comment line, the blank lines and the earlier JSON_URL are all skipped, since
            // the last value for a key wins. Keys and values are trimmed, and only the first '='
            // splits a line, so the file name a=b.json stays whole.
            string folder = Update(files,
                "# JSON_URL=nowhere\n\n  \nJSON_URL=nowhere\n" +
                $"JSON_URL = {files.Url("a=b.json", "last")} \nSETTINGS_URL={files.Url("s.json", "{}")}");

            Assert.Equal("last", Files.Translation(folder));
        }

        [Fact]
        public void UnknownImportSheetSpellingThrows()
        {
            using var files = new Files();
            // IMPORT_SHEET=yes is rejected with a plain Exception whose message starts with the
            // invalid-setting text.
            var e = Assert.Throws<Exception>(() => Update(files, "IMPORT_SHEET=yes"));
            Assert.StartsWith("設定値が不正です", e.Message);
        }

        [Fact]
        public void MissingSettingsFileIsCreatedEmptyAndUpdateStopsOnEmptyUrl()
        {
            using var files = new Files();
            // The constructor alone creates an empty settings file when none exists.
            var updater = new TranslationUpdater(files.Dir);

            Assert.Equal(0, new FileInfo(Path.Combine(files.Dir, "updater_settings.txt")).Length);
            // With no URL set, Update fails with a UriFormatException.
            Assert.Throws<UriFormatException>(() => updater.Update());
            // The created file is left closed, so the next start can read it.
            Assert.Throws<UriFormatException>(() => new TranslationUpdater(files.Dir).Update());
        }
    }
}
