/*
 * Guards against several copies of the admin tools running at once by using system-wide named
 * mutexes. Start creates the mutex for a tool and reports whether this call created it. End
 * releases what this instance owns and closes the handle. CheckConflict only tests whether the
 * name is open anywhere, without taking ownership. Dispose calls End, while the finalizer releases
 * nothing. Mutex ownership belongs to a thread, so End must run on the thread that called Start.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 排他制御を管理するクラス
    /// </summary>
    public class ExclusiveStartControl : IDisposable
    {
        // ミューテックス作成用の文字列
        private const string MUTEX_NAME_FOR_VBH = "VB Administrator Tools for HWID=25";
        /// <summary>
        /// Name suffixes indexed by AdminToolsNames: Log maps to "_Log" and Record maps to
        /// "_Record".
        /// </summary>
        public static ReadOnlyCollection<string> ADMIN_TOOLS = Array.AsReadOnly<string>(new string[] { "_Log", "_Record" });

        public enum AdminToolsNames
        {
            /// <summary>
            /// None and Other have no suffix entry. Start and CheckConflict use the bare MutexName
            /// for them, which keeps the casts -1 and 2 out of ADMIN_TOOLS.
            /// </summary>
            None = -1,
            Log = 0,
            Record,
            Other
        }

        //Mutexクラスの変数
        Mutex mutex;

        // Start が初期所有権を得たかどうか
        bool isInitiallyOwned;

        /// <summary>
        ///  ミューテックス名
        /// </summary>
        public string MutexName
        {
            get;
            set;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ExclusiveStartControl()
        {
            MutexName = MUTEX_NAME_FOR_VBH;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~ExclusiveStartControl()
        {
            // リソースを解放する
            Dispose(false);
        }

        /// <summary>
        /// ミューテックスが生成できるが判定する
        /// </summary>
        /// <returns>生成できた場合はtrue</returns>
        public bool Start()
        {
            return Start(AdminToolsNames.Other);
        }

        /// <summary>
        /// ミューテックスが生成できるが判定する(ミューテックス名:デフォルトMutexName+ADMIN_TOOLS[startTool])
        /// </summary>
        /// <returns>生成できた場合はtrue</returns>
        public bool Start(AdminToolsNames startTool)
        {
            bool ret = false;
            string mutexName = MutexName;
            // For example, Start(AdminToolsNames.Log) uses MutexName + "_Log", while Start(Other)
            // uses MutexName alone.
            if (startTool == AdminToolsNames.Log || startTool == AdminToolsNames.Record)
            {
                mutexName = mutexName + ADMIN_TOOLS[(int)startTool];
            }
            // Only the first Start on an instance creates a mutex. Later calls before End keep the
            // existing one and return false, even when this instance owns it.
            if (mutex == null)
            {
                // Ownership is requested, but it is granted only when the named mutex did not
                // already exist, which is exactly when createdNew is true. That is why ret also
                // serves as the ownership flag.
                mutex = new Mutex(true, mutexName, out ret);
                isInitiallyOwned = ret;
            }

            return ret;
        }

        /// <summary>
        /// 終了処理(ミューテックスを解放する)
        /// </summary>
        public void End()
        {
            if (mutex != null)
            {
                try
                {
                    // WaitOne(0) either adds one recursion level to a mutex this thread already
                    // owns or briefly acquires a free one. If another process holds the mutex, it
                    // returns false and nothing is released.
                    if (mutex.WaitOne(0))
                    {
                        mutex.ReleaseMutex();
                        if (isInitiallyOwned)
                        {
                            // WaitOne は所有済みのミューテックスを再帰的に取得するため、初期所有分も解放する
                            mutex.ReleaseMutex();
                        }
                    }
                }
                catch (AbandonedMutexException)
                {
                    // WaitOne still acquires an abandoned mutex before throwing, so one release
                    // balances it.
                    mutex.ReleaseMutex();
                }
                mutex.Close();
                // Clearing the field lets a later Start create the mutex again.
                mutex = null;
            }
        }

        /// <summary>
        /// 指定したミューテックスの起動チェックを行う
        /// </summary>
        /// <param name="startTool">チェックするツール(ミューテックス名:デフォルトMutexName+ExclusiveStartControl.ADMIN_TOOLS[startTool])</param>
        /// <returns>起動していない場合はtrue</returns>
        public bool CheckConflict(AdminToolsNames startTool)
        {
            string mListMutexName = MutexName;
            if (startTool == AdminToolsNames.Log || startTool == AdminToolsNames.Record)
            {
                mListMutexName = mListMutexName + ADMIN_TOOLS[(int)startTool];
            }

            Mutex mCfMutex = null;

            try
            {
                mCfMutex = Mutex.OpenExisting(mListMutexName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // OpenExisting throws this exception when no process has the name open, so true
                // means the tool is free. Other exceptions, such as access denied, propagate to
                // the caller.
                return true;
            }

            if (mCfMutex != null)
            {
                mCfMutex.Close();
                mCfMutex = null;
            }
            // The handle opened for the check is closed at once. A name held by this same instance
            // also yields false.
            return false;
        }

        #region IDisposable メンバ

        /// <summary>
        /// リソースを解放する
        /// </summary>
        public void Dispose()
        {
            // 管理リソース/非管理リソースを解放する
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// リソースを解放する
        /// </summary>
        /// <param name="disposing">管理リソースを解放するかどうか</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the Dispose() path calls End. The finalizer passes false, so an instance
                // that is never disposed never releases its mutex here.
                End();
            }
        }
        #endregion

    }
}
