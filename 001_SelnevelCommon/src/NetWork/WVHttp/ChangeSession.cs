/*
 * Sends a session's priority and video settings to the camera in the background and returns the
 * session state the device reports back. StartChangeSession refuses to start while a request is
 * running. GetOpenCommandString turns the ControlSessionParameter into a session.cgi query, and
 * ChangeSessionWorker sends it, reads key/value lines until an empty one and fills a
 * SessionInformation. The connection is always closed, and the completion handler raises at most
 * one of Cancelled, Except or ChangeSessionCompleted.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Selnevel.Common.NetWork.WVHttp
{
    public class ChangeSession : HttpProtocol
    {
        public ChangeSession(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        public bool StartChangeSession(ControlSessionParameter sessionParam)
        {
            return StartChangeSession(sessionParam, null);
        }

        /// <summary>
        /// Returns false while a request is still running or when sessionParam is null. True only
        /// means the request started; the outcome is reported later through the callbacks.
        /// </summary>
        public bool StartChangeSession(ControlSessionParameter sessionParam, RequestSettings requestSetting)
        {
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            if (sessionParam == null)
            {
                return false;
            }

            // A fresh worker per request keeps the handlers attached to this request only.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(ChangeSessionWorker);
            backgroundWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(ChangeSessionWorkerCompleted);
            backgroundWorker.RunWorkerAsync(new object[] { sessionParam, requestSetting });

            return true;
        }

        private void ChangeSessionWorker(object sender, DoWorkEventArgs args)
        {
            object[] arg = args.Argument as object[];
            ControlSessionParameter sessionParam = arg[0] as ControlSessionParameter;
            RequestSettings requestSetting = arg[1] as RequestSettings;
            BackgroundWorker worker = (BackgroundWorker)sender;

            try
            {
                // If Connect returns false, nothing was sent, and Except receives an error.
                if (Connect(GetOpenCommandString(sessionParam),
                            requestSetting == null ? new RequestSettings() : requestSetting))
                {
                    string line = string.Empty;
                    SessionInformation sessionInfo = new SessionInformation();
                    // Keys and values are split on either "==" or ":=". A line that does not yield
                    // exactly two non-empty parts is ignored.
                    string[] pltDelimiters = { "==", ":=" };
                    do
                    {
                        // Cancellation is checked before each read, so the loop stops without
                        // consuming the remaining lines.
                        if (worker.CancellationPending)
                        {
                            args.Cancel = true;
                            break;
                        }

                        // An empty or null line stores nothing and ends the loop through the while
                        // condition.
                        line = ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            string[] pltToken = line.Split(pltDelimiters, StringSplitOptions.RemoveEmptyEntries);
                            if (pltToken.Length == 2)
                            {
                                // Keys are dispatched by first letter: "w" keys describe the video
                                // stream, "s" keys the session and "v" the video type. Any other
                                // key is dropped.
                                if (pltToken[0].StartsWith("w"))
                                {
                                    // Created on the first "w" key only, so VideoStreamInfoParam
                                    // stays null when the reply has none.
                                    if (sessionInfo.VideoStreamInfoParam == null)
                                    {
                                        sessionInfo.VideoStreamInfoParam = new VideoStreamInfoParameter();
                                    }

                                    if (pltToken[0].CompareTo("w") == 0)
                                    {
                                        // int.Parse throws on a non-numeric value. The catch below
                                        // rethrows it, and it reaches the caller through Except.
                                        sessionInfo.VideoStreamInfoParam.StreamNumber = int.Parse(pltToken[1]);
                                    }
                                    else if (pltToken[0].EndsWith(".type"))
                                    {
                                        sessionInfo.VideoStreamInfoParam.ImageType = pltToken[1];
                                    }
                                    else if (pltToken[0].EndsWith(".size"))
                                    {
                                        // A value such as "640x480" becomes Size(640, 480). A
                                        // value without exactly one "x" leaves ImageSize
                                        // unchanged.
                                        string[] pltSize = pltToken[1].Split('x');
                                        if (pltSize.Length == 2)
                                        {
                                            sessionInfo.VideoStreamInfoParam.ImageSize =
                                                new System.Windows.Size(int.Parse(pltSize[0]),
                                                                        int.Parse(pltSize[1]));
                                        }
                                    }
                                    else if (pltToken[0].EndsWith(".quality"))
                                    {
                                        sessionInfo.VideoStreamInfoParam.ImageQuality = int.Parse(pltToken[1]);
                                    }
                                    else if (pltToken[0].EndsWith(".frate"))
                                    {
                                        sessionInfo.VideoStreamInfoParam.FrameRate = int.Parse(pltToken[1]);
                                    }
                                    else if (pltToken[0].EndsWith(".crop"))
                                    {
                                        // Only the exact value "on" turns cropping on; any other
                                        // value means Off.
                                        sessionInfo.VideoStreamInfoParam.CropMode =
                                            pltToken[1].CompareTo("on") == 0 ?
                                                VideoStreamInfoParameter.OnOff.on :
                                                VideoStreamInfoParameter.OnOff.off;
                                    }
                                    else if (pltToken[0].EndsWith(".crop.area"))
                                    {
                                        // Uses the same "WxH" parsing as the image size, applied
                                        // to keys ending in ".crop.area".
                                        string[] pltSize = pltToken[1].Split('x');
                                        if (pltSize.Length == 2)
                                        {
                                            sessionInfo.VideoStreamInfoParam.CropAreaSize =
                                                new System.Windows.Size(int.Parse(pltSize[0]),
                                                                        int.Parse(pltSize[1]));
                                        }
                                    }
                                }
                                else if (pltToken[0].StartsWith("s"))
                                {
                                    if (pltToken[0].EndsWith(".priority"))
                                    {
                                        sessionInfo.Priority = int.Parse(pltToken[1]);
                                    }
                                }
                                else if (pltToken[0].StartsWith("v"))
                                {
                                    if (pltToken[0].CompareTo("v") == 0)
                                    {
                                        sessionInfo.VideoStream = pltToken[1];
                                    }
                                }
                            }
                        }
                    } while (!string.IsNullOrEmpty(line));

                    // Set even when no line matched, so a successful connection always yields a
                    // SessionInformation, possibly empty. After a cancel this value is not read,
                    // because the completion handler checks Cancelled first.
                    args.Result = sessionInfo;
                }
                else
                {
                    throw new System.Net.WebException("session.cgi connect error");
                }
            }
            catch
            {
                // An exception thrown while a cancel is pending is reported as a cancellation. Any
                // other is rethrown and surfaces as args.Error.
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
        /// Raised on the synchronization context captured by RunWorkerAsync. Cancellation wins over
        /// an error, and Result is read only on success.
        /// </summary>
        private void ChangeSessionWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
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
                if (ChangeSessionCompleted != null)
                {
                    ChangeSessionCompleted((SessionInformation)args.Result);
                }
            }
        }

        /// <summary>
        /// Builds the query in a fixed order: session id, priority, video type, stream. noParam
        /// tracks whether an "&amp;" is needed before the next pair, and a null or empty parameter
        /// leaves the path ending in "?". For example, id "abc", priority 2, no video type and
        /// stream 1 with frame rate 5 give
        /// "-wvhttp-01-/session.cgi?s=abc&amp;priority=2&amp;w=1&amp;w.1.frate=5".
        /// </summary>
        private string GetOpenCommandString(ControlSessionParameter sessionParam)
        {
            string openCommand = "-wvhttp-01-/session.cgi?";
            bool noParam = true;

            if (sessionParam != null)
            {
                if (!string.IsNullOrEmpty(sessionParam.SessionID))
                {
                    openCommand += "s=" + sessionParam.SessionID;
                    noParam = false;
                }
                // A zero or negative priority is left out of the query.
                if (sessionParam.Priority > 0)
                {
                    if (!noParam)
                    {
                        openCommand += "&";
                    }
                    noParam = false;
                    openCommand += "priority=" + sessionParam.Priority.ToString();
                }
                if (sessionParam.VidType != null)
                {
                    if (!noParam)
                    {
                        openCommand += "&";
                    }
                    noParam = false;
                    // The video value is positional, Type:WxH:Q:FrameRate. Unset fields are left
                    // empty, but their separators are kept when a later field is set. Width 640,
                    // height 480, Q 50 and rate 10 give ":640x480:50:10" after the type. Q 50
                    // alone gives "::50", and a rate of 10 alone gives ":::10".
                    openCommand += "v=" + sessionParam.VidType.Type.ToString();
                    if (sessionParam.VidType.Width > 0 ||
                        sessionParam.VidType.Height > 0 ||
                        sessionParam.VidType.Q > 0 ||
                        sessionParam.VidType.FrameRate > 0)
                    {
                        openCommand += ":";
                        if (sessionParam.VidType.Width > 0)
                        {
                            openCommand += sessionParam.VidType.Width.ToString();
                        }
                    }

                    // The "x" is written only with a height, so a height of 480 without a width
                    // gives ":x480".
                    if (sessionParam.VidType.Height > 0 ||
                        sessionParam.VidType.Q > 0 ||
                        sessionParam.VidType.FrameRate > 0)
                    {
                        if (sessionParam.VidType.Height > 0)
                        {
                            openCommand += "x" + sessionParam.VidType.Height.ToString();
                        }
                    }
                    if (sessionParam.VidType.Q > 0 ||
                        sessionParam.VidType.FrameRate > 0)
                    {
                        openCommand += ":";
                        if (sessionParam.VidType.Q > 0)
                        {
                            openCommand += sessionParam.VidType.Q.ToString();
                        }
                    }

                    if (sessionParam.VidType.FrameRate > 0)
                    {
                        openCommand += ":" + sessionParam.VidType.FrameRate.ToString();
                    }
                }
                // Stream number 0 is valid; only a negative number omits the w pair and its frame
                // rate.
                if (sessionParam.VideoStreamInfoParam != null &&
                    sessionParam.VideoStreamInfoParam.StreamNumber > -1)
                {
                    if (!noParam)
                    {
                        openCommand += "&";
                    }
                    noParam = false;
                    openCommand += "w=" + sessionParam.VideoStreamInfoParam.StreamNumber.ToString();
                    // The stream's frame rate is sent as a separate pair keyed by stream number,
                    // e.g. "&w.1.frate=5".
                    if (sessionParam.VideoStreamInfoParam.FrameRate > 0)
                    {
                        openCommand += "&w." + sessionParam.VideoStreamInfoParam.StreamNumber.ToString() +
                                       ".frate=" + sessionParam.VideoStreamInfoParam.FrameRate.ToString();
                    }
                }
            }

            return openCommand;
        }

        /// <summary>
        /// Caller-assigned callback. It receives null when the connection was not made.
        /// </summary>
        public ChangeSessionCompletedDelegate ChangeSessionCompleted;
        public delegate void ChangeSessionCompletedDelegate(SessionInformation sessionInfo);
    }
}
