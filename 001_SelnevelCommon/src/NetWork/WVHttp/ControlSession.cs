/*
 * Opens and closes a control session on a camera server over the inherited HTTP connection.
 * StartOpenCameraServer builds an open.cgi request with GetOpenCommandString and runs OpenWorker
 * on a BackgroundWorker. OpenWorker reads the reply line by line into a SessionInformation, and
 * OpenWorkerCompleted then reports the outcome through Cancelled, Except or the two OpenCompleted
 * callbacks. The inherited backgroundWorker field holds the running worker, so a new open is
 * refused while it is busy. CloseCameraServer runs synchronously and sends close.cgi with a
 * session ID, such as the one parsed into SessionInformation.SessionID.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.WVHttp
{
    public class ControlSession : HttpProtocol
    {
        /// <summary>
        /// OpenCompletedDelegate
        /// </summary>
        public delegate void OpenCompletedDelegate();

        /// <summary>
        /// OpenCompletedDelegate2
        /// </summary>
        /// <param name="sessionInfo">Session Information</param>
        public delegate void OpenCompletedDelegate2(SessionInformation sessionInfo);


        /// <summary>
        /// Callbacks raised after a successful open. OpenCompleted2 receives the parsed session
        /// data and is called before OpenCompleted, and either may be left null.
        /// </summary>
        public OpenCompletedDelegate OpenCompleted;
        public OpenCompletedDelegate2 OpenCompleted2;

        /// <summary>
        /// Constractor
        /// </summary>
        /// <param name="connectionData">Connection data</param>
        public ControlSession(ConnectionData connectionData) : base(connectionData)
        {
        }

        /// <summary>
        /// StartOpenCameraServer
        /// </summary>
        /// <param name="openParam">Control session parameter</param>
        /// <returns>Success:true,Failure:false</returns>
        public bool StartOpenCameraServer(ControlSessionParameter openParam)
        {
            // Passing null settings makes the worker use a new default RequestSettings.
            return StartOpenCameraServer(openParam, null);
        }

        /// <summary>
        /// Start camera server control session.
        /// </summary>
        /// <param name="openParam">Camera server parameter</param>
        /// <param name="requestSetting">Parameter for http protocol connection</param>
        /// <returns>True is operation succeed.False is operation refused.False on abnormality.</returns>
        public bool StartOpenCameraServer(ControlSessionParameter openParam, RequestSettings requestSetting)
        {
            // Refuses to start while the previous worker is still running. A true result only
            // means the work was started; the outcome arrives later through the callbacks.
            if (backgroundWorker != null && backgroundWorker.IsBusy == true)
            {
                return false;
            }

            if (openParam == null)
            {
                return false;
            }

            // A new worker is made for each open, with cancellation enabled so that a cancel
            // request on it is seen by OpenWorker between reply lines.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(OpenWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OpenWorkerCompleted);
            // Both arguments travel in one object array, which OpenWorker unpacks by position.
            backgroundWorker.RunWorkerAsync(new object[] { openParam, requestSetting });
            return true;
        }

        /// <summary>
        /// Runs on the worker thread. It connects with the open command, parses the reply into a
        /// SessionInformation returned through args.Result, and disconnects in finally.
        /// </summary>
        private void OpenWorker(object sender, DoWorkEventArgs args)
        {
            object[] arguments = args.Argument as object[];
            ControlSessionParameter openParam = arguments[0] as ControlSessionParameter;
            RequestSettings requestSetting = arguments[1] as RequestSettings;

            BackgroundWorker worker = (BackgroundWorker)sender;

            try
            {
                if (Connect(GetOpenCommandString(openParam), requestSetting == null ? new RequestSettings() : requestSetting))
                {
                    string strLine = string.Empty;
                    SessionInformation sessionInfo = new SessionInformation();
                    // Reply lines have the form key==value or key:=value; for example s:=abc
                    // splits into s and abc.
                    string[] sep = new string[2] { "==", ":=" };

                    // Reads until ReadLine gives an empty or null line. A cancel request is only
                    // checked between lines, and it marks the work cancelled and stops reading.
                    do
                    {
                        if (worker.CancellationPending)
                        {
                            args.Cancel = true;
                            break;
                        }

                        strLine = ReadLine();

                        if (string.IsNullOrEmpty(strLine) == false)
                        {
                            // Empty pieces are dropped, and only lines that split into exactly two
                            // parts are used. A line without a separator, or a value that itself
                            // contains == or :=, is ignored.
                            string[] strSplit = strLine.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                            if (strSplit.Length == 2)
                            {
                                // Keys are routed by their first letter: w for video stream info,
                                // s for session data and v for the video stream. The info object
                                // is created on the first w key, even when that key is not one of
                                // the handled suffixes.
                                if (strSplit[0].StartsWith("w") == true)
                                {
                                    if (sessionInfo.VideoStreamInfoParam == null)
                                    {
                                        sessionInfo.VideoStreamInfoParam = new VideoStreamInfoParameter();
                                    }

                                    if (strSplit[0].CompareTo("w") == 0)
                                    {
                                        // int.Parse throws on a non-numeric value. The exception
                                        // ends the read and surfaces as args.Error unless a cancel
                                        // is pending.
                                        sessionInfo.VideoStreamInfoParam.StreamNumber = int.Parse(strSplit[1]);
                                    }
                                    else if (strSplit[0].EndsWith(".type") == true)
                                    {
                                        sessionInfo.VideoStreamInfoParam.ImageType = strSplit[1];
                                    }
                                    else if (strSplit[0].EndsWith(".size") == true)
                                    {
                                        // Size values look like 640x480. A value that does not
                                        // split into exactly two parts on x leaves ImageSize
                                        // unchanged.
                                        char[] sep2 = new char[1] { 'x' };
                                        string[] strSplit2 = strSplit[1].Split(sep2);
                                        if (strSplit2.Length == 2)
                                        {
                                            sessionInfo.VideoStreamInfoParam.ImageSize = new Size(int.Parse(strSplit2[0]), int.Parse(strSplit2[1]));
                                        }
                                    }
                                    else if (strSplit[0].EndsWith(".quality") == true)
                                    {
                                        sessionInfo.VideoStreamInfoParam.ImageQuality = int.Parse(strSplit[1]);
                                    }
                                    else if (strSplit[0].EndsWith(".frate") == true)
                                    {
                                        sessionInfo.VideoStreamInfoParam.FrameRate = int.Parse(strSplit[1]);
                                    }
                                    else if (strSplit[0].EndsWith(".crop") == true)
                                    {
                                        // Only the exact value on turns cropping on; any other
                                        // value sets off.
                                        sessionInfo.VideoStreamInfoParam.CropMode = ((strSplit[1].CompareTo("on") == 0) ? VideoStreamInfoParameter.OnOff.on : VideoStreamInfoParameter.OnOff.off);
                                    }
                                    else if (strSplit[0].EndsWith(".crop.area") == true)
                                    {
                                        // A key ending in .crop.area does not end in .crop, so it
                                        // reaches this branch, and its area is parsed the same way
                                        // as .size.
                                        char[] sep2 = new char[1] { 'x' };
                                        string[] strSplit2 = strSplit[1].Split(sep2);
                                        if (strSplit2.Length == 2)
                                        {
                                            sessionInfo.VideoStreamInfoParam.CropAreaSize = new Size(int.Parse(strSplit2[0]), int.Parse(strSplit2[1]));
                                        }
                                    }
                                }
                                else if (strSplit[0].StartsWith("s") == true)
                                {
                                    // The bare key s carries the session ID. Keys ending in
                                    // .origin, .duration and .priority fill the other fields, and
                                    // other s keys are ignored.
                                    if (strSplit[0].CompareTo("s") == 0)
                                    {
                                        sessionInfo.SessionID = strSplit[1];
                                    }
                                    else if (strSplit[0].EndsWith(".origin") == true)
                                    {
                                        sessionInfo.Host = strSplit[1];
                                    }
                                    else if (strSplit[0].EndsWith(".duration") == true)
                                    {
                                        sessionInfo.Duration = int.Parse(strSplit[1]);
                                    }
                                    else if (strSplit[0].EndsWith(".priority") == true)
                                    {
                                        sessionInfo.Priority = int.Parse(strSplit[1]);
                                    }
                                }
                                else if (strSplit[0].StartsWith("v") == true)
                                {
                                    if (strSplit[0].CompareTo("v") == 0)
                                    {
                                        sessionInfo.VideoStream = strSplit[1];
                                    }
                                }
                            }
                        }
                    } while(string.IsNullOrEmpty(strLine) == false);

                    // This is also set when the loop ended by cancellation, but
                    // OpenWorkerCompleted reads the result only when the work was not cancelled.
                    args.Result = sessionInfo;
                }
                else
                {
                    // A refused connection becomes a WebException so that it reaches
                    // OpenWorkerCompleted through args.Error.
                    throw new System.Net.WebException("open.cgi connect error");
                }
            }
            catch
            {
                // An exception raised while a cancel is pending is reported as cancellation.
                // Otherwise it is rethrown, and BackgroundWorker passes it on as args.Error.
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
                // Runs on success, on failure and on cancellation, so the connection is closed on
                // every exit path.
                Disconnect();
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the context that called RunWorkerAsync, such as the UI
        /// thread. Exactly one outcome is reported: Cancelled, Except, or the completion callbacks.
        /// </summary>
        private void OpenWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled == true)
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
                if (OpenCompleted2 != null)
                {
                    OpenCompleted2(args.Result as SessionInformation);
                }

                if (OpenCompleted != null)
                {
                    OpenCompleted();
                }
            }
        }

        /// <summary>
        /// Builds the open.cgi request path, with isFirstParam deciding whether a parameter needs a
        /// leading ampersand. With a null parameter or nothing set, the result ends at the bare
        /// question mark.
        /// </summary>
        protected string GetOpenCommandString(ControlSessionParameter openParam)
        {
            string commandString = "-wvhttp-01-/open.cgi?";
            bool isFirstParam = true;
            {
                if (openParam != null)
                {
                    #region priority
                    // Priority is sent only when it is positive; zero or a negative value omits
                    // it.
                    if (openParam.Priority > 0)
                    {
                        commandString += "priority=" + openParam.Priority.ToString();
                        isFirstParam = false;
                    }
                    #endregion

                    #region v
                    // Unlike the video command, v is sent whenever VidType is set, even when every
                    // number is zero, which gives just v=jpg. Fields are written as
                    // type:widthxheight:q:framerate with zero fields left empty; for example Width
                    // 640, Height 480, Q 0 and FrameRate 30 give v=jpg:640x480::30.
                    if (openParam.VidType != null)
                    {
                        if (isFirstParam == false)
                        {
                            commandString += "&";
                        }
                        isFirstParam = false;

                        commandString += "v=" + openParam.VidType.Type.ToString();
                        if (openParam.VidType.Width > 0 || openParam.VidType.Height > 0 || openParam.VidType.Q > 0 || openParam.VidType.FrameRate > 0)
                        {
                            commandString += ":";
                            if (openParam.VidType.Width > 0)
                            {
                                commandString += openParam.VidType.Width.ToString();
                            }
                        }
                        if (openParam.VidType.Height > 0 || openParam.VidType.Q > 0 || openParam.VidType.FrameRate > 0)
                        {
                            if (openParam.VidType.Height > 0)
                            {
                                commandString += "x" + openParam.VidType.Height.ToString();
                            }
                        }
                        if (openParam.VidType.Q > 0 || openParam.VidType.FrameRate > 0)
                        {
                            commandString += ":";
                            if (openParam.VidType.Q > 0)
                            {
                                commandString += openParam.VidType.Q.ToString();
                            }
                        }
                        if (openParam.VidType.FrameRate > 0)
                        {
                            commandString += ":" + openParam.VidType.FrameRate.ToString();
                        }
                    }
                    #endregion

                    #region w
                    {
                        // Stream number 0 is sent, and only negative numbers omit w. A positive
                        // frame rate adds a second parameter; for example stream 1 at 15 gives
                        // w=1&w.1.frate=15.
                        if (openParam.VideoStreamInfoParam != null && openParam.VideoStreamInfoParam.StreamNumber > -1)
                        {
                            if (isFirstParam == false)
                            {
                                commandString += "&";
                            }
                            isFirstParam = false;

                            commandString += "w=" + openParam.VideoStreamInfoParam.StreamNumber.ToString();
                            if (openParam.VideoStreamInfoParam.FrameRate > 0)
                            {
                                commandString += "&w." + openParam.VideoStreamInfoParam.StreamNumber.ToString() + ".frate=" + openParam.VideoStreamInfoParam.FrameRate.ToString();
                            }
                        }
                    }
                    #endregion

                    #region type
                    //setting of open type
                    if (openParam.OpnType != ControlSessionParameter.OpenType.None || string.IsNullOrEmpty(openParam.OpnTypeString) == false)
                    {
                        string typeString = string.Empty;

                        // Mask, Preset and MD all map to type=st. The default branch covers None
                        // with OpnTypeString set, as well as any other value, and sends
                        // OpnTypeString as given.
                        switch (openParam.OpnType)
                        {
                            case ControlSessionParameter.OpenType.Panorama:
                                typeString = "type=panorama";
                                break;
                            case ControlSessionParameter.OpenType.Admin:
                                typeString = "type=admin";
                                break;
                            case ControlSessionParameter.OpenType.Mask:
                            case ControlSessionParameter.OpenType.Preset:
                            case ControlSessionParameter.OpenType.MD:
                                typeString = "type=st";
                                break;
                            case ControlSessionParameter.OpenType.IDC:
                                typeString = "type=st:va";
                                break;
                            default:
                                typeString = "type=" + openParam.OpnTypeString;
                                break;
                        }

                        if (string.IsNullOrEmpty(typeString) == false)
                        {
                            if (isFirstParam == false)
                            {
                                commandString += "&";
                            }
                            isFirstParam = false;
                            commandString += typeString;
                        }
                    }
                    #endregion
                }

            }
            return commandString;
        }

        /// <summary>
        /// Finish camera server control session.
        /// </summary>
        /// <param name="sessionID">Session ID</param>
        /// <returns>Success:true,Failure:false</returns>
        public bool CloseCameraServer(string sessionID)
        {
            return CloseCameraServer(sessionID, null);
        }

        /// <summary>
        /// Finish camera server control session.
        /// </summary>
        /// <param name="sessionID">Session ID</param>
        /// <param name="requestSetting">Parameter for http protocol connection</param>
        /// <returns>Success:true,Failure:false</returns>
        public bool CloseCameraServer(string sessionID, RequestSettings requestSetting)
        {
            // Checked before connecting, so an empty ID sends no request.
            if (string.IsNullOrEmpty(sessionID))
            {
                return false;
            }
            // Runs synchronously on the caller's thread, unlike the open, and any exception
            // becomes a false result.
            try
            {
                if (Connect("-wvhttp-01-/close.cgi?s=" + sessionID, requestSetting == null ? new RequestSettings() : requestSetting))
                {
                    // The reply is read and discarded. True means the request went through, not
                    // that its content was checked.
                    ReadAll();
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // The finally block closes the connection on every return path, including the
                // false returns inside try and catch.
                Disconnect();
            }
            return true;
        }
    }
}
