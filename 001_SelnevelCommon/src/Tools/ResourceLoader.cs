/*
 * Loads a named resource from a resource DLL found relative to a browser-hosted WPF application's
 * launch location. It downloads the DLL with FileDownloader from the host the application came
 * from, or reads it from disk when the application was launched from a file. The public overloads
 * fill in the current UI culture and choose a language-specific folder. The private overload
 * fetches the bytes, then either returns them raw or loads them as an assembly and searches its
 * .resources entries, turning .baml entries into a ResourceDictionary through LoadBaml. The
 * private overload catches every exception and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using Selnevel.Common.NetWork;
using System.Resources;
using System.Collections;
using System.Windows.Markup;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// リソースダウンロード
    /// </summary>
    public class ResourceLoader
    {
        /// <summary>
        /// リソースを読み込みます。
        /// 現在の言語でリトライは行われません。
        /// </summary>
        /// <param name="resourceFileName">DLLのファイル名</param>
        /// <param name="resourceName">リソースファイル名</param>
        /// <returns>リソースデータ</returns>
        public static Object LoadResource(string resourceFileName, string resourceName)
        {
            // Both flags are true, so the language folder is used, and a language that
            // IsGlobalModel accepts makes the call return null without loading anything.
            return LoadResource(resourceFileName, resourceName, true, true);
        }

        /// <summary>
        /// リソースを読み込みます。
        /// </summary>
        /// <param name="resourceFileName">DLLのファイル名</param>
        /// <param name="resourceName">リソースファイル名</param>
        /// <param name="isAccordingToLang">言語ごとにリトライをおこなうか</param>
        /// <param name="isCheckLang">リトライ中にFALLBACKを再び呼び出すか</param>
        /// <returns>リソースデータ</returns>
        public static Object LoadResource(string resourceFileName, string resourceName, bool isAccordingToLang, bool isCheckLang)
        {
            // The UI culture's name, such as "ja-JP", becomes the language folder.
            return LoadResource(Thread.CurrentThread.CurrentUICulture.Name, resourceFileName, resourceName, isAccordingToLang, isCheckLang);
        }

        /// <summary>
        /// リソースを読み込みます。
        /// </summary>
        /// <param name="lang">言語指定</param>
        /// <param name="resourceFileName">DLLのファイル名</param>
        /// <param name="resourceName">リソースファイル名</param>
        /// <param name="isAccordingToLang">言語ごとにリトライをおこなうか</param>
        /// <param name="isCheckLang">リトライ中にFALLBACKを再び呼び出すか</param>
        /// <returns>リソースデータ</returns>
        public static Object LoadResource(string lang, string resourceFileName, string resourceName, bool isAccordingToLang, bool isCheckLang)
        {
            // An empty path leaves the file name to be resolved against the launch directory.
            string path = String.Empty;

            // UIの言語ごとに異なるのでFallBackの処理を行うかどうかの判定する。
            if (isAccordingToLang)
            {
                bool isGlobalModel = false;
                if (ViewLanguage.IsGlobalModel(lang))
                {
                    isGlobalModel = true;
                }

                // すでにFALLBACKなのでさらにFallbackを行わない
                if (isCheckLang)
                {
                    if (isGlobalModel)
                    {
                        // With isCheckLang set, global-model languages are never loaded, so
                        // callers that want them must pass false.
                        return null;
                    }
                }

                if (BrowserInteropHelper.Source != null && (!BrowserInteropHelper.Source.IsFile))
                {
                    // For a remote launch, non-global languages live under
                    // "application/local.d/<lang>/" and global ones under "application/<lang>/". A
                    // local launch uses "<lang>\\" next to the launch file.
                    path = "application/" + (!isGlobalModel ? "local.d/" : string.Empty) + lang + "/";
                }
                else
                {
                    path = lang + "\\";
                }
            }
            else
            {
                if (BrowserInteropHelper.Source != null && (!BrowserInteropHelper.Source.IsFile))
                {
                    // Without a language folder, a remote launch still reads from "application/",
                    // while a local launch keeps the empty path.
                    path = "application/";
                }
            }

            return LoadResource(path, resourceFileName, resourceName);
        }

        /// <summary>
        /// リソースを読み込みます。
        /// </summary>
        /// <param name="resourcePath">リソースファイルが保存されている場所</param>
        /// <param name="resourceFileName">DLLのファイル名</param>
        /// <param name="resourceName">リソースファイル名</param>
        /// <returns>リソースデータ</returns>
        private static Object LoadResource(string resourcePath, string resourceFileName, string resourceName)
        {
            try
            {
                // data stays null when the application is not browser-hosted, so that case returns
                // null.
                Byte[] data = null;

                // アプリケーションの読み込み場所がローカル以外の場合
                if (BrowserInteropHelper.Source != null)
                {
                    // リソースのダウンロード
                    if (!BrowserInteropHelper.Source.IsFile)
                    {
                        // The connection reuses the launch URI's authority, so a non-default port
                        // goes along with the host. Only the "https" scheme selects SSL.
                        ConnectionData connectData = new ConnectionData
                        {
                            HostName = BrowserInteropHelper.Source.Authority,
                            ConnectType = BrowserInteropHelper.Source.Scheme == "https" ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal
                        };
                        FileDownloader download = new FileDownloader(connectData);
                        data = download.DownloadFile(resourcePath + resourceFileName);
                    }
                    else
                    {
                        // リソースのロード
                        string localPath = BrowserInteropHelper.Source.LocalPath;
                        // Keeps the launch file's directory, up to the last backslash, and appends
                        // the relative path and the file name. For example, "dir\\main.xbap" with
                        // "ja-JP\\" and "Res.dll" gives "dir\\ja-JP\\Res.dll".
                        localPath = localPath.Remove(localPath.LastIndexOf("\\")) + "\\" + resourcePath + resourceFileName;
                        FileStream file = new FileStream(localPath, FileMode.Open, FileAccess.Read);
                        data = new Byte[file.Length];
                        file.Read(data, 0, data.Length);
                        file.Close();
                    }
                }

                // メモリに読み込んだリソースをそのまま出力
                if (data != null)
                {
                    // リソースファイル名がnullまたはが空の場合はファイルをそのまま返す
                    if (string.IsNullOrEmpty(resourceName))
                    {
                        // An empty or null resourceName returns a copy of the whole downloaded or
                        // read file.
                        return data.Clone();
                    }
                    else
                    {
                        // Otherwise the bytes must form a loadable assembly. Its manifest
                        // resources are searched in the order GetManifestResourceNames returns
                        // them.
                        Assembly asm = Assembly.Load(data);

                        string[] resName = asm.GetManifestResourceNames();

                        // *.resourcesファイルを一つづつ取り出す
                        foreach (string res in resName)
                        {
                            IDictionary<string, Object> dict = GetResDic(asm, res);

                            // The first key that contains resourceName, ignoring case, wins, so
                            // "Main" would also match "MainWindow.baml". No exact-name check is
                            // made.
                            foreach (KeyValuePair<string, Object> item in dict)
                            {
                                // 名前からリソースファイルか判定する
                                if (item.Key.ToLower().Contains(resourceName.ToLower()))
                                {
                                    // UIレイアウトファイルの場合はBAMLを読み込んで返す
                                    if (resourceName.EndsWith(".baml"))
                                    {
                                        // The ".baml" test on resourceName is case-sensitive, and
                                        // the `as` cast yields null when the loaded root object is
                                        // not a ResourceDictionary.
                                        return LoadBaml((Stream)item.Value) as ResourceDictionary;
                                    }
                                    else
                                    {
                                        return item.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Any exception while downloading, reading, loading the assembly or parsing ends the
            // whole search here with null, instead of moving on to the next resource.
            return null;
        }

        /// <summary>
        /// モジュール情報を取得する
        /// </summary>
        /// <param name="asm">モジュール情報</param>
        /// <param name="resName">リソースデータ</param>
        /// <returns>リソース名とリソースデータの辞書</returns>
        private static IDictionary<string, Object> GetResDic(Assembly asm, string resName)
        {
            IDictionary<string, Object> resDic;
            using (Stream stream = asm.GetManifestResourceStream(resName))
            using (ResourceReader resReader = new ResourceReader(stream))
            {
                resDic = new Dictionary<string, Object>();
                // Every entry of one .resources stream is copied into a new dictionary before the
                // reader and the stream are disposed.
                foreach (DictionaryEntry dicEntry in resReader.OfType<DictionaryEntry>())
                    resDic.Add(dicEntry.Key.ToString(), dicEntry.Value);
            }
            return resDic;
        }

        /// <summary>
        /// リソースファイルを読み込む
        /// </summary>
        /// <param name="stream">リソースファイル名</param>
        /// <returns>読み込んだオブジェクト</returns>
        private static object LoadBaml(Stream stream)
        {
            // typeof(Button) locates PresentationFramework, which contains the BAML reader types
            // used below.
            Assembly asm = Assembly.GetAssembly(typeof(System.Windows.Controls.Button));
            // Only a runtime whose major version is exactly 4 takes the Baml2006Reader path. Every
            // other version goes to XamlReader.LoadBaml.
            if (Environment.Version.Major == 4)
            {
                // .Net 4
                Assembly xamlAsm = Assembly.Load("System.Xaml, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

                Type baml2006Reader = asm.GetType("System.Windows.Baml2006.Baml2006Reader");

                // The reader and the writer are created through reflection. The writer receives
                // the reader's SchemaContext, so both resolve types against the same context.
                object reader = Activator.CreateInstance(baml2006Reader, new object[] { stream });

                PropertyInfo schemaContextProp = baml2006Reader.GetProperty("SchemaContext");
                object schemaContext = schemaContextProp.GetGetMethod().Invoke(reader, null);

                // do not use BamlObjectWriter because it is internal
                // use XamlObjectWriter intead
                Type writerType = xamlAsm.GetType("System.Xaml.XamlObjectWriter");
                object writer = Activator.CreateInstance(writerType, new object[] { schemaContext });

                MethodInfo readMeth = baml2006Reader.GetMethod("Read");
                MethodInfo writeMeth = writerType.GetMethod("WriteNode");

                // Each Read advances the reader by one node, and WriteNode copies that node into
                // the object graph. Result holds the root object once Read returns false.
                while ((bool)readMeth.Invoke(reader, null))
                    writeMeth.Invoke(writer, new object[] { reader });

                PropertyInfo resultProp = writerType.GetProperty("Result");

                return resultProp.GetGetMethod().Invoke(writer, null);

            }
            else
            {
                // .Net 3.5
                ParserContext pc = new ParserContext();
                Type readerType = asm.GetType("System.Windows.Markup.XamlReader");
                MethodInfo loadBaml = readerType.GetMethod("LoadBaml",
                    BindingFlags.Static | BindingFlags.NonPublic);

                // Calls the non-public static XamlReader.LoadBaml, found by name, passing the
                // stream, a new ParserContext, null and false.
                return loadBaml.Invoke(null, new object[] { stream, pc, null, false });
            }
        }
    }
}
