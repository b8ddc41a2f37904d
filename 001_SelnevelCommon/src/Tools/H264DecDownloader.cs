/*
 * Keeps an H.264 decoder library and a list of user entries in a Selnevel folder under the common
 * application data folder. StartDownloadH264Decoder runs DoDownloadH264DecoderWorker on a
 * BackgroundWorker, which fetches and writes the library only when it is absent and then checks
 * its MD5 digest; the completion handler passes the outcome to DownloadCompleted. The register.lst
 * methods track which Windows users use the library: AddRegisteredUser appends the current user
 * once, and RemoveRegisteredUser drops that user and deletes both files when nobody is left.
 * IsDownloadedH264Decoder can be called at any time to check the file on disk.
 */
namespace Selnevel.Common.Tools
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Text;

    using Selnevel.Common.NetWork;

    /// <summary>
    /// H264デコードdll(H264DecLib.dll)をダウンロードして管理し、ユーザ認証などを行うクラス
    /// ファイルが対象フォルダになければ、ダウンロードを行う
    /// ・以下2つのファイルはC:\ProgramData\Selnevel\以下に常駐させ、リーダからはこれを利用する
    /// ・H264DecLib.dll
    /// ・register.lst …” \n “で区切られたユーザ名の列
    /// ・C:\ProgramData\Selnevel\にアクセスするユーザは変更されることを想定して、register.lstは以下のような制御を行う
    /// 　・利用する場合： register.lstに書かれているユーザならば　残ったまま。そうでない場合、書き込みを行う(ダウンロードする)。
    /// 　・アプリケーション終了…　まだリストが残っている場合は、そのユーザ自身が書かれている行を削除する
    /// 　・アプリケーション起動中にユーザが変更　register.lstは残っているので、それは変更したユーザが書かれているか判定し
    ///     …書かれていないならばファイルは削除するか、書き込みを行う(ダウンロードする)
    /// 　・アプリケーションが異常終了し残ったとき…　起動時にそのユーザ自身が書き込まれていなければ、ファイルは削除するか、書き込みを行う(ダウンロードする)
    /// </summary>
    public class H264DecDownloader
    {
        /// <summary>
        /// ダウンロードしたファイル名
        /// </summary>
        private const string DEC_LIB_FILENAME = "H264DecLib.dll";

        /// <summary>
        /// 利用者リストのファイル名
        /// </summary>
        private const string REGISTER_LST_FILENAME = "register.lst";

        /// <summary>
        /// 「利用者リスト」に書き込む identifier
        /// </summary>
        private const string ID = ":Viewer";

        /// <summary>
        /// ダウンロード先のパス(ある前提)
        /// </summary>
        private string decLibDownloadFolder
        {
            get
            {
                // Ends with a backslash so file names are simply appended; the download worker
                // creates the folder if it is missing.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + "Selnevel" + @"\";
            }
        }

        /// <summary>
        /// ファイルがちゃんと存在して、MD5チェックが通っているかどうか
        /// </summary>
        /// <returns>結果</returns>
        public bool IsDownloadedH264Decoder()
        {
            string decLibPath = this.decLibDownloadFolder + DEC_LIB_FILENAME;

            byte[] hash = null;
            try
            {
                // Any failure to open or read, including a missing file, reports false.
                using (FileStream fileStream = new FileStream(decLibPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    hash = md5.ComputeHash(fileStream);
                }
            }
            catch
            {
                return false;
            }

            if (hash == null)
            {
                return false;
            }

            // MD5用と比較
            StringBuilder hashDisp = new StringBuilder();
            // The digest becomes lowercase two-digit hex, 32 characters for MD5, before comparison
            // with the expected value.
            foreach (byte b in hash)
            {
                hashDisp.Append(b.ToString("x2"));
            }

            return hashDisp.Equals(new StringBuilder("67102fb167e78755dc1a7e96f9b11000"));
        }

        /// <summary>
        /// ダウンロード完了通知イベントデリゲート
        /// </summary>
        /// <param name="isSuccess">正常終了したかどうか</param>
        public delegate void DownloadCompletedDeleagete(DownloadResult isSuccess);

        /// <summary>
        /// ダウンロード完了通知イベント
        /// </summary>
        public DownloadCompletedDeleagete DownloadCompleted;

        /// <summary>
        /// ダウンロードに利用するバックグランド処理ワーカ
        /// </summary>
        private BackgroundWorker downloadWorker;

        /// <summary>
        /// ダウンロードを開始する
        /// </summary>
        /// <param name="connectionData">接続情報</param>
        /// <returns>既にスレッドが起動してスタートしていないとき起動したらtrue、スレッドが起動しているときはfalse</returns>
        public bool StartDownloadH264Decoder(ConnectionData connectionData)
        {
            // Only one download at a time; a busy worker refuses a new start.
            if ((this.downloadWorker != null) && this.downloadWorker.IsBusy)
            {
                return false;
            }

            if (connectionData == null)
            {
                // Null connection data is replaced by a default ConnectionData.
                connectionData = new ConnectionData();
            }

            // A new worker for each start; the completion handler drops the reference to it.
            this.downloadWorker = new BackgroundWorker();
            this.downloadWorker.DoWork += new DoWorkEventHandler(this.DoDownloadH264DecoderWorker);
            this.downloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.DownloadH264DecoderWorkerCompleted);
            this.downloadWorker.WorkerSupportsCancellation = true;

            // The argument is wrapped in an object array, which the worker unpacks and
            // type-checks.
            this.downloadWorker.RunWorkerAsync(new object[] { connectionData });

            return true;
        }

        /// <summary>
        /// H264デコードdll(H264DecLib.dll)ダウンロード処理を行う
        /// </summary>
        /// <param name="sender">tring型に変換されるargument</param>
        /// <param name="e">ConnectionData型に変換されるDoWorkEventArgumentHandlerイベントデータ</param>
        private void DoDownloadH264DecoderWorker(object sender, DoWorkEventArgs e)
        {
            // OtherError is the default so every early return below reports it.
            e.Result = DownloadResult.OtherError;

            if (!(e.Argument is object[]))
            {
                return;
            }

            object[] args = (object[])e.Argument;

            if ((args.Length < 1) || !(args[0] is ConnectionData))
            {
                return;
            }

            // フォルダがなければ作成しておく
            DirectoryInfo directory = new DirectoryInfo(this.decLibDownloadFolder);
            if (!directory.Exists)
            {
                // Created before the file write below, which would fail without the folder.
                Directory.CreateDirectory(this.decLibDownloadFolder);
            }

            // An existing file is never replaced here; it goes straight to the digest check, so a
            // wrong file yields DifferentFile rather than a new download.
            if (!File.Exists(this.decLibDownloadFolder + DEC_LIB_FILENAME))
            {
                // ファイルがなければダウンロードを試みる
                FileDownloader downloader = new FileDownloader((ConnectionData)args[0]);
                // The returned array holds the library's bytes despite the variable name; null
                // means the download failed.
                byte[] hash = downloader.DownloadFile("application/H264DecLib.dll");
                // Cancellation is checked only after DownloadFile returns, so a stop request
                // cannot interrupt the transfer itself; the downloaded bytes are then discarded.
                if (((BackgroundWorker)sender).CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                if (hash == null)
                {
                    // 接続エラーなど
                    e.Result = DownloadResult.ConnectionError;
                    return;
                }

                // Other users may load the decoder but not replace it.
                FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadAndExecute, AccessControlType.Allow);
                FileSecurity security = new FileSecurity();
                security.AddAccessRule(rule);

                // ファイルに保存する
                using (FileStream fileStream = new FileStream(this.decLibDownloadFolder + DEC_LIB_FILENAME, FileMode.Create, FileSystemRights.WriteData, FileShare.None, 8, FileOptions.None, security))
                {
                    // FileMode.Create truncates any earlier partial file before the single write.
                    fileStream.Write(hash, 0, hash.Length);
                }
            }

            // Checks the file on disk, whether it was just written or already present.
            if (this.IsDownloadedH264Decoder())
            {
                e.Result = DownloadResult.Success;
            }
            else
            {
                e.Result = DownloadResult.DifferentFile;
            }
        }

        /// <summary>
        /// ダウンロードを中断する
        /// </summary>
        public void StopDownloadH264Decoder()
        {
            if (this.downloadWorker != null)
            {
                // Only requests cancellation; the worker notices it after the download returns,
                // and the completion handler then skips DownloadCompleted.
                this.downloadWorker.CancelAsync();
            }
        }

        /// <summary>
        /// ダウンロード完了イベント
        /// </summary>
        /// <param name="sender">システム未使用</param>
        /// <param name="e">システム未使用</param>
        private void DownloadH264DecoderWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared first so a new download can start, even from within a DownloadCompleted
            // handler.
            this.downloadWorker = null;

            if (e.Cancelled)
            {
                // A cancelled run raises no notification.
                return;
            }

            if (this.DownloadCompleted != null)
            {
                // An exception in the worker maps to OtherError; Result is read only when there is
                // none, because reading Result of a faulted worker throws.
                this.DownloadCompleted(e.Error != null ? DownloadResult.OtherError : (DownloadResult)e.Result);
            }
        }

        /// <summary>
        /// H264デコードdll(H264DecLib.dll)を削除する
        /// </summary>
        public void DeleteH264Decoder()
        {
            try
            {
                // Errors are swallowed, so a locked or already missing file is not reported to the
                // caller.
                File.Delete(this.decLibDownloadFolder + DEC_LIB_FILENAME);
            }
            catch
            {
                // おしゃかになっているかもしれないし、PCのセキュリティソフトに消されているかも知れない
            }
        }

        /// <summary>
        /// 信用ユーザの列がファイルに存在するかどうか
        /// </summary>
        /// <returns>信用ユーザの列がファイルが存在するかどうか</returns>
        public bool IsRegisterListExists()
        {
            return File.Exists(this.decLibDownloadFolder + REGISTER_LST_FILENAME);
        }

        /// <summary>
        /// 信用ユーザの列に書かれているかどうか
        /// </summary>
        /// <returns>信用ユーザの列に書かれているかどうか</returns>
        public bool IsRegisteredUser()
        {
            if (this.IsRegisterListExists())
            {
                // Reading stops at the first empty line, so entries after a blank line are never
                // matched.
                using (StreamReader sr = new StreamReader(this.decLibDownloadFolder + REGISTER_LST_FILENAME, Encoding.Default))
                {
                    string readUser = string.Empty;
                    while (!string.IsNullOrEmpty(readUser = sr.ReadLine()))
                    {
                        // Entries are the Windows user name plus ":Viewer", compared
                        // case-sensitively.
                        if (readUser == (Environment.UserName + ID))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 信用ユーザの列に書き込む
        /// </summary>
        /// <returns>書き込みに成功したか(あらかじめ書かれているときもtrue)</returns>
        public bool AddRegisteredUser()
        {
            // An already listed user gets true without a write, so this method adds each user at
            // most once.
            if (this.IsRegisteredUser())
            {
                return true;
            }

            try
            {
                // The rule passed to the stream below grants everyone full control over the list.
                FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
                FileSecurity security = new FileSecurity();
                security.AddAccessRule(rule);

                // ファイルに保存する
                using (FileStream fileStream = new FileStream(this.decLibDownloadFolder + REGISTER_LST_FILENAME, FileMode.Append, FileSystemRights.WriteData, FileShare.None, 8, FileOptions.None, security))
                {
                    using (StreamWriter sw = new StreamWriter(fileStream, Encoding.Default))
                    {
                        // One line per user, ended with NewLine so ReadLine sees each entry
                        // separately.
                        sw.Write(Environment.UserName + ID + Environment.NewLine);
                    }
                }
            }
            catch
            {
                // 書き込めないで処理が継続できない
                return false;
            }

            return true;
        }

        /// <summary>
        /// 信用ユーザの列から対象ユーザの行を削除する(他の行が1つもない場合は、ファイルも削除することもある)
        /// </summary>
        /// <returns>登録されているユーザ数</returns>
        public int RemoveRegisteredUser()
        {
            // With no folder or no list, nobody is registered, so the decoder is deleted as well
            // and 0 returned.
            if (!Directory.Exists(this.decLibDownloadFolder) || !this.IsRegisterListExists())
            {
                this.DeleteH264Decoder();
                return 0;
            }

            string path = this.decLibDownloadFolder + REGISTER_LST_FILENAME;

            int userCount = 0;
            string remainUsers = string.Empty;

            // The reader is closed before the rewrite below, which opens the same file with
            // FileShare.None.
            using (StreamReader sr = new StreamReader(path, Encoding.Default))
            {
                string readUser = string.Empty;
                // Reading stops at the first empty line, so later entries are neither counted nor
                // written back.
                while (!string.IsNullOrEmpty(readUser = sr.ReadLine()))
                {
                    // Every line matching the current user is dropped, duplicates included; for
                    // example A:Viewer, me:Viewer, B:Viewer keeps A and B and counts 2.
                    if (readUser != (Environment.UserName + ID))
                    {
                        remainUsers = remainUsers + readUser + Environment.NewLine;
                        userCount++;
                    }
                }
            }

            // When the last user leaves, both the list and the library are removed.
            if (userCount == 0)
            {
                this.DeleteRegisterList();
                this.DeleteH264Decoder();
            }
            else
            {
                try
                {
                    FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
                    FileSecurity security = new FileSecurity();
                    security.AddAccessRule(rule);

                    // ファイルに保存する
                    using (FileStream fileStream = new FileStream(path, FileMode.Create, FileSystemRights.WriteData, FileShare.None, 8, FileOptions.None, security))
                    {
                        using (StreamWriter sw = new StreamWriter(fileStream, Encoding.Default))
                        {
                            // FileMode.Create truncates first, so the file holds exactly the
                            // remaining lines.
                            sw.Write(remainUsers);
                        }
                    }
                }
                catch
                {
                    // 消すだけ無駄なのであきらめる
                }
            }

            // The count is returned even if the rewrite failed.
            return userCount;
        }

        /// <summary>
        /// register.lstを削除する
        /// </summary>
        public void DeleteRegisterList()
        {
            try
            {
                File.Delete(this.decLibDownloadFolder + REGISTER_LST_FILENAME);
            }
            catch
            {
                // おしゃかになっているかもしれないし、PCのセキュリティソフトに消されているかも知れない
            }
        }

        /// <summary>
        /// Outcome passed to DownloadCompleted: DifferentFile when the file on disk fails the
        /// digest check, ConnectionError when the download returned nothing, OtherError for a bad
        /// argument or an exception in the worker.
        /// </summary>
        public enum DownloadResult
        {
            Success = 0,
            DifferentFile,
            ConnectionError,
            OtherError
        }
    }
}
