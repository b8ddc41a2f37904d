/*
 * Lists a folder on the camera without blocking the caller. StartFileList refuses to start while
 * an earlier request is running, then hands the path and settings to a new BackgroundWorker. The
 * worker body sends the FileList request through the inherited connection and parses each reply
 * line into a FileProperty until an empty line arrives. It disconnects on every path. The
 * completion handler then raises at most one of Cancelled, Except or FileListCompleted.
 */
using System;
using System.ComponentModel;
using System.Collections;

namespace Selnevel.Common.NetWork.WVData
{
    public class FileList : HttpProtocol
    {
        public FileList(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        public bool StartFileList(string directoryPath)
        {
            return StartFileList(directoryPath, null);
        }

        /// <summary>
        /// Returns false without starting anything while a request is still running or when the
        /// path is null or empty. True only means the worker started; the outcome arrives later
        /// through the callbacks.
        /// </summary>
        public bool StartFileList(string directoryPath, RequestSettings requestSetting)
        {
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }
            if (string.IsNullOrEmpty(directoryPath))
            {
                return false;
            }

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(FileListWorker);
            backgroundWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(FileListWorkerCompleted);
            // Both values travel as one object array and are unpacked by position in
            // FileListWorker.
            backgroundWorker.RunWorkerAsync(new object[] { directoryPath, requestSetting });

            return true;
        }

        private void FileListWorker(object sender, DoWorkEventArgs args)
        {
            object[] arg = args.Argument as object[];
            string directoryPath = arg[0] as string;
            RequestSettings requestSetting = arg[1] as RequestSettings;
            BackgroundWorker worker = (BackgroundWorker)sender;
            try
            {
                if (Connect("-wvdata-/FileList?path=" + 
                            (directoryPath == null ? string.Empty : directoryPath), 
                            requestSetting == null ? new RequestSettings() : requestSetting))
                {
                    string line = string.Empty;
                    ArrayList fileDatas = new ArrayList();
                    // Reading stops at the first empty line. Cancellation is checked once per
                    // line, so a pending cancel takes effect before the next line is parsed.
                    while (string.Empty != (line = ReadLine()))
                    {
                        if (worker.CancellationPending)
                        {
                            args.Cancel = true;
                            break;
                        }

                        // Runs of spaces collapse because empty entries are dropped, and lines
                        // with fewer than seven fields are skipped.
                        string[] pltToken = line.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
                        if (pltToken.Length >= 7)
                        {
                            FileProperty fileData = new FileProperty();
                            // Field 0 gives the directory flag and field 1 the size. Fields 2 to 5
                            // form the time stamp and fields 6 onward the name, each rejoined with
                            // single spaces. For example, "d 0 a b c d my dir" yields a directory
                            // named "my dir" with time stamp "a b c d".
                            for (int i = 0; i < pltToken.Length; ++i)
                            {
                                switch (i)
                                {
                                case 0:
                                    fileData.IsDirectory = pltToken[i].StartsWith("d");
                                    break;
                                case 1:
                                    fileData.FileSize = pltToken[i];
                                    break;
                                default:
                                    if (i < 6)
                                    {
                                        fileData.TimeStamp += pltToken[i] + " ";
                                    }
                                    else
                                    {
                                        fileData.FileName += pltToken[i] + " ";
                                    }
                                    break;
                                }
                            }
                            // Removes the trailing space the joining loop leaves behind; a null
                            // char array trims whitespace.
                            fileData.TimeStamp = fileData.TimeStamp.TrimEnd((char[])null);
                            fileData.FileName = fileData.FileName.TrimEnd((char[])null);

                            fileDatas.Add(fileData);
                        }
                    }

                    // With no parsed entries Result stays null, so FileListCompleted receives null
                    // rather than an empty array.
                    if (fileDatas.Count > 0)
                    {
                        args.Result = (FileProperty[])fileDatas.ToArray(typeof(FileProperty));
                    }
                }
                else
                {
                    throw new System.Net.WebException("FileList connect error");
                }
            }
            catch
            {
                // An exception thrown while a cancel is pending counts as a cancellation. Any
                // other is rethrown, so the worker reports it through args.Error.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Runs on the synchronization context captured when RunWorkerAsync was called.
        /// Cancellation is checked before error, and Result is read only on success.
        /// </summary>
        private void FileListWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                if (Cancelled != null)
                {
                    Cancelled();
                }
            }
            else if (args.Error != null)
            {
                if (Except != null)
                {
                    Except(args.Error);
                }
            }
            else
            {
                if (FileListCompleted != null)
                {
                    FileListCompleted(args.Result == null ? null : (FileProperty[])args.Result);
                }
            }
        }

        public FileListCompletedDelegate FileListCompleted;
        public delegate void FileListCompletedDelegate(FileProperty[] fileList);
    }
}
