/*
 * Reads a key=value settings file in a working folder and downloads text files from the URLs it
 * names. With IMPORT_SHEET true, two TSV sheets are downloaded and merged into one JSON object of
 * "name":"value" pairs. Otherwise a ready-made JSON file is downloaded instead. In both modes a
 * second JSON settings file is downloaded last. PathManager must be built first, since it creates
 * the folders and ConfigurationManager creates or reads the settings file before Update reads any
 * key.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;

namespace DSPJPTranslationUpdater
{
    /// <summary>
    /// Derives every path from the working folder and creates all three folders at construction, so
    /// later downloads never target a missing directory.
    /// </summary>
    class PathManager
    {
        //ワーキングディレクトリのパスの管理クラス

        //作業用フォルダ
        public string Dir_Working { get; }
        //更新の設定ファイルのパス
        public string File_Settings { get; }

        //DSPの日本語化用スプレッドシートをTSVに変換したファイルを格納するフォルダ
        public string Dir_Data { get; }
        //本家用スプレッドシートのパス
        public string File_MainTSV { get; }
        //MOD用スプレッドシートのパス
        public string File_ModTSV { get; }

        //DSPの日本語化翻訳用ファイルを格納するフォルダ
        public string Dir_TranslationJP { get; }
        //日本語化データの翻訳ファイルのパス
        public string File_TranslationJP { get; }
        //日本語化データの翻訳ファイルの設定ファイルのパス(普通官リポジトリからダウンロードする)
        public string File_TranslationSettingsJP { get; }

        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder already exists, so building this
        /// twice on the same folder is harmless.
        /// </summary>
        public PathManager(string workingDir)
        {
            //作業用ファイル
            Dir_Working = workingDir;
            File_Settings = Path.Combine(Dir_Working, "updater_settings.txt");
            Directory.CreateDirectory(Dir_Working);

            Dir_Data = Path.Combine(Dir_Working, @"Data");
            File_MainTSV = Path.Combine(Dir_Data, "main_strings.tsv");
            File_ModTSV = Path.Combine(Dir_Data, "mod_strings.tsv");
            Directory.CreateDirectory(Dir_Data);

            // The nested folder name uses a backslash separator, so this layout assumes Windows
            // paths.
            Dir_TranslationJP = Path.Combine(Dir_Working, @"Translation\日本語");
            File_TranslationJP = Path.Combine(Dir_TranslationJP, "translation_DysonSphereProgram.json");
            File_TranslationSettingsJP = Path.Combine(Dir_TranslationJP, "settings.json");
            Directory.CreateDirectory(Dir_TranslationJP);
        }
    }

    /// <summary>
    /// Values live only in the dictionary. SetRawValue and SetBoolValue change it in memory, and
    /// nothing in this class writes it back to the file.
    /// </summary>
    class ConfigurationManager
    {
        //曖昧な仕様の設定ファイルを安全に操作するためのクラス
        //設定ファイルが存在しなければ新規に作成
        //キー＝値の形の行しか読まれないが、それ以外の行の情報を編集時に削除する仕様なので注意

        private string filePath;
        /// <summary>
        /// Keys are compared case-sensitively. If a key appears on several lines, the last one
        /// wins.
        /// </summary>
        private Dictionary<string, string> settings = new Dictionary<string, string>();

        public ConfigurationManager(string filePath)
        {
            this.filePath = filePath;

            if (!File.Exists(filePath))
            {
                // File.Create returns an open FileStream; it is closed at once so the new empty file
                // is not left locked.
                File.Create(filePath).Close();
            }
            else
            {
                try
                {
                    using (StreamReader reader = new StreamReader(filePath))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Lines that are blank after trimming or that start with # after
                            // trimming are skipped, so "  # A=1" is treated as a comment.
                            if (!string.IsNullOrEmpty(line.Trim()) && !line.Trim().StartsWith("#"))
                            {
                                // Only the first '=' splits the line: "A=b=c" gives key "A" and
                                // value "b=c". A line with no '=' is ignored.
                                int separatorIndex = line.IndexOf('=');
                                if (separatorIndex < 0)
                                {
                                    continue;
                                }
                                string key = line.Substring(0, separatorIndex).Trim();
                                string value = line.Substring(separatorIndex + 1).Trim();

                                settings[key] = value;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any read error is rethrown as a plain Exception that keeps only the inner
                    // message.
                    throw new Exception("設定ファイルの読み込みに失敗しました。詳細" + e.Message);
                }
            }
        }

        /// <summary>
        /// A missing key yields an empty string rather than an exception, so callers cannot tell
        /// missing from empty.
        /// </summary>
        public string GetRawValue(string key)
        {
            if (!settings.ContainsKey(key))
            {
                return "";
            }
            else
            {
                return settings[key];
            }
        }

        public void SetRawValue(string key, string value)
        {
            settings[key] = value;
        }

        /// <summary>
        /// Exactly three spellings are accepted for each state. "yes" or "tRue" throws, while a
        /// missing key counts as false.
        /// </summary>
        public bool GetBoolValue(string key)
        {
            if (!settings.ContainsKey(key))
            {
                return false;
            }
            
            if (settings[key] == "True" || settings[key] == "true" || settings[key] == "TRUE")
            {
                return true;
            }
            else if (settings[key] == "False" || settings[key] == "false" || settings[key] == "FALSE")
            {
                return false;
            }
            else
            {
                throw new Exception("設定値が不正です。値" + settings[key]);
            }
        }

        public void SetBoolValue(string key, bool flag)
        {
            if (flag)
            {
                settings[key] = "True";
            }
            else
            {
                settings[key] = "False";
            }
        }

        /// <summary>
        /// A missing key gives 0. A present but empty or non-numeric value such as "abc" makes
        /// int.Parse throw FormatException.
        /// </summary>
        public int GetIntValue(string key)
        {
            if (!settings.ContainsKey(key))
            {
                return 0;
            }
            return int.Parse(settings[key]);
        }
    }
    public class TranslationUpdater
    {
        //このフォルダの中に更新先のファイルが作成される。絶対パスのフルネーム
        private PathManager paths;
        //アップデータの設定ファイルを安全に変更するためのクラス
        private ConfigurationManager settings;

        public TranslationUpdater(string workingDir)
        {
            paths = new PathManager(workingDir);
            // When workingDir is absolute, File_Settings is rooted and Path.Combine returns it
            // unchanged.
            settings = new ConfigurationManager(Path.Combine(workingDir, paths.File_Settings));
        }

        /// <summary>
        /// Sheet mode must download both TSVs before CreateTranslationFile reads them. The settings
        /// JSON is fetched in either mode, after the translation file.
        /// </summary>
        public void Update()
        {
            //HTTPS通信がサポートされていないことを示すエラーを避けるため、TLS 1.2を有効にする
            System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            // If IMPORT_SHEET is absent, the JSON download mode is chosen. An unrecognised value
            // throws here, before anything is downloaded.
            if (settings.GetBoolValue("IMPORT_SHEET"))
            {
                //スプレッドシート有効モードだった場合

                string mainSheetUrl = settings.GetRawValue("MAIN_SHEET_URL");
                DownloadUTF8File(mainSheetUrl, paths.File_MainTSV);
                string modSheetUrl = settings.GetRawValue("MOD_SHEET_URL");
                DownloadUTF8File(modSheetUrl, paths.File_ModTSV);
                CreateTranslationFile(paths.File_MainTSV, paths.File_ModTSV, paths.File_TranslationJP);
            }
            else
            {
                //スプレッドシート無効モードだった場合

                string translationUrl = settings.GetRawValue("JSON_URL");
                DownloadUTF8File(translationUrl, paths.File_TranslationJP);
            }

            //設定ファイル部分は変更なし。
            string settingsUrl = settings.GetRawValue("SETTINGS_URL");
            DownloadUTF8File(settingsUrl, paths.File_TranslationSettingsJP);
        }

        //指定されたUTF-8でエンコードされたWEBページの文字列を指定パスにUTF-8で保存
        private static void DownloadUTF8File(string url, string dstPath)
        {
            // The same encoding is used both to decode the response and to write the file, so the
            // saved text matches the downloaded characters.
            const string CHARSET_UTF8 = "utf-8";

            // The response text is always decoded as UTF-8, whatever charset the server declares.
            // The response is closed even when reading or writing throws.
            using (WebResponse wr = WebRequest.Create(url).GetResponse())
            {
                // If no response stream is returned, nothing is written and any existing file at
                // dstPath is kept.
                Stream st = wr.GetResponseStream();
                if (st != null)
                {
                    //受け取ったストリームをUTF-8として読み込むストリームにラップ
                    StreamReader sr = new StreamReader(st, Encoding.GetEncoding(CHARSET_UTF8));

                    //調べた限り、今は空のファイルの書き込みもUTF-8でできる。Appendと違い、同名のファイルがあっても上書きしてくれるらしい
                    File.WriteAllText(dstPath, sr.ReadToEnd(), Encoding.GetEncoding(CHARSET_UTF8));
                    st.Close();
                }
            }
        }

        //指定されたファイルに基づいて更新する
        private void CreateTranslationFile(string mainTsvPath, string modTsvPath, string jsonPath)
        {
            // Every missing header or column key becomes 0. With no keys set, column 0 would serve
            // as both name and value and no header rows would be skipped.
            int Main_Headers = settings.GetIntValue("MAIN_SHEET_HEADERS");//本家のスプレッドシートのTSV変換の先頭に不要なヘッダーが何行あるか
            int Main_Name_Column = settings.GetIntValue("MAIN_SHEET_NAME_COLUMN");//本家のスプレッドシートのTSV変換のでTranslationIDがある列のインデックス
            int Main_JP_Column = settings.GetIntValue("MAIN_SHEET_JP_COLUMN");//本来のスプレッドシートのTSV変換のでJP(ver.xx.xx Last　Ver。小文字)区分がある列のインデックス

            int Mod_Headers = settings.GetIntValue("MOD_SHEET_HEADERS");//MODのスプレッドシートのTSV変換の先頭に不要なヘッダーが何行あるか
            int Mod_Name_Column = settings.GetIntValue("MOD_SHEET_NAME_COLUMN");//MODのスプレッドシートのTSV変換のでTranslationIDがある列のインデックス
            int Mod_JP_Column = settings.GetIntValue("MOD_SHEET_JP_COLUMN");//MODのスプレッドシートのTSV変換のでJP(ver.xx.xx Last　Ver。小文字)区分がある列のインデックス

            // The JSON is assembled by hand. Correctness relies on ConvertTsvToNameValueText
            // escaping each value and never leaving a trailing comma.
            StringBuilder dst = new StringBuilder();
            dst.Append("{" + "\r\n");
            string mainText = ConvertTsvToNameValueText(mainTsvPath, Main_Headers, Main_Name_Column, Main_JP_Column);
            string modText = ConvertTsvToNameValueText(modTsvPath, Mod_Headers, Mod_Name_Column, Mod_JP_Column);
            // If main yields pairs and mod yields none, the output is "{\r\n" + main + "\r\n}". No
            // separator comma is added, which keeps the object valid.
            dst.Append(mainText);
            // The comma between the two sheets is written only when both yield named rows.
            if (mainText != "" && modText != "")
            {
                dst.Append(",\r\n");
            }
            dst.Append(modText);
            dst.Append("\r\n" + "}");
            // Without an encoding argument, File.WriteAllText writes UTF-8 without a byte-order
            // mark.
            File.WriteAllText(jsonPath, dst.ToString());
        }

        //指定されたTSVを、冒頭のヘッダー数、Name名がある列、Value値がある列を指定して"Name":"Value"のペアの複数行に変換して返す
        private static string ConvertTsvToNameValueText(string tsvPath, int headerNum, int nameColumn, int valueColumn)
        {
            StringBuilder dst = new StringBuilder();
            using (StreamReader reader = new StreamReader(tsvPath))
            {
                // Header lines are discarded. If the file has fewer lines than headerNum, ReadLine
                // just returns null.
                for (int i = 0; i < headerNum; i++)
                {
                    reader.ReadLine();
                }
                bool isFirstLine = true;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Backslashes are escaped first, then the "[LF]" and "[CRLF]" markers become
                    // JSON escape sequences and quotes are escaped.
                    line = line.Replace("\\", "\\\\").Replace("[LF]", "\\n").Replace("[CRLF]", "\\r\\n").Replace("\"", "\\\"");//ゲームのDLLやMODに干渉するのは {} ""のみ

                    // Every remaining row needs at least nameColumn+1 tab fields. A row with a
                    // non-blank name also needs valueColumn+1 fields, or indexing throws
                    // IndexOutOfRangeException.
                    string[] values = line.Split('\t');//タブ区切りで分割
                    // Rows whose name cell is blank are dropped entirely. Repeated names are
                    // written again, giving duplicate keys in the JSON.
                    if (values[nameColumn].Trim() != "")
                    {
                        //Name列が空でなかった場合

                        if (!isFirstLine)
                        {
                            // A comma is placed before each pair except the first, so the block
                            // never ends with a comma.
                            dst.Append(",").Append("\r\n");
                        }
                        //名前部分はトリムしてダブル引用符で囲う
                        string name = "\"" + values[nameColumn].Trim() + "\"";
                        //更新内容部分もダブル引用符で囲う。なお、ダブル引用符はエスケープ
                        string value = "\"" + values[valueColumn].Trim() + "\"";
                        // A row with name cell " ItemA " and value cell say "hi"[LF] becomes the
                        // line   "ItemA":"say \"hi\"\n".
                        dst.Append("  ").Append(name).Append(":").Append(value);
                        isFirstLine = false;
                    }
                }
            }
            // The result is an empty string when no row has a name. CreateTranslationFile tests
            // for that before adding its separator comma.
            return dst.ToString();
        }
    }
}
