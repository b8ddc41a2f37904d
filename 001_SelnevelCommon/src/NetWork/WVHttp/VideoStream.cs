/*
 * Receives a live video stream from the camera server and hands each frame to callbacks.
 * StartVideoStream builds a video.cgi request with GetCommandString and runs VideoStreamWorker on
 * a BackgroundWorker. The worker reads either a multipart JPEG stream or a length-prefixed h264
 * stream, chosen by the response Content-Type, until the server ends it, a read goes wrong or a
 * cancel is requested. VideoStreamWorkerCompleted reports the outcome through Cancelled, Except or
 * VideoStreamCompleted, then unhooks and disposes the worker. VideoType describes the requested
 * format and size, and its enum names appear as text in the command.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.WVHttp
{
    public class VideoStream : HttpProtocol
    {
        /// <summary>
        /// VideoStreamCompletedDelegate
        /// </summary>
        public delegate void VideoStreamCompletedDelegate();
        /// <summary>
        /// The per-frame callbacks are invoked on the worker thread, once per frame. The two JPEG
        /// callbacks are exclusive: ImageCompletedPassedByPointer is used only when ImageCompleted
        /// is null.
        /// </summary>
        public delegate void ImageCompletedDelegate(byte[] imageData);
        public delegate void ImageCompletedPassedByPointerDelegate(IntPtr jpegImageData, Int32 jpegDataSize);
        public delegate void h264CompletedDelegate(byte[] h264Data);

        public VideoStreamCompletedDelegate VideoStreamCompleted;
        public ImageCompletedDelegate ImageCompleted;
        public ImageCompletedPassedByPointerDelegate ImageCompletedPassedByPointer;
        public h264CompletedDelegate h264Completed;

        public VideoStream(ConnectionData connectionData)
            : base(connectionData)
        {
        }
        #region StartVideoStream

        /// <summary>
        /// JPEG capture command
        /// </summary>
        /// <param name="videoParam">Video data request parameter class</param>
        /// <returns>Success:true,Failure:false</returns>
        public bool StartVideoStream(VideoStreamParameter videoParam)
        {
            // Passing null settings makes the worker use a new default RequestSettings.
            return StartVideoStream(videoParam, null);
        }

        /// <summary>
        /// JPEG capture command
        /// </summary>
        /// <param name="videoParam">Video data request parameter class</param>
        /// <param name="requestSetting">Parameter for http protocol connection</param>
        /// <returns>Success:true,Failure:false</returns>
        public bool StartVideoStream(VideoStreamParameter videoParam, RequestSettings requestSetting)
        {
            // Uses the inherited backgroundWorker field, so a new stream is refused while the
            // earlier worker is still busy. A true result only means the stream was started.
            if (backgroundWorker != null && backgroundWorker.IsBusy == true)
            {
                return false;
            }

            if (videoParam == null)
            {
                return false;
            }

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(VideoStreamWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(VideoStreamWorkerCompleted);
            // Both arguments travel in one object array, which VideoStreamWorker unpacks by
            // position.
            backgroundWorker.RunWorkerAsync(new object[] { videoParam, requestSetting });

            return true;
        }

        /// <summary>
        /// Runs on the worker thread for the life of the stream, handling one frame per loop pass,
        /// and disconnects in finally.
        /// </summary>
        private void VideoStreamWorker(object sender, DoWorkEventArgs args)
        {
            object[] arguments = args.Argument as object[];
            VideoStreamParameter videoParam = arguments[0] as VideoStreamParameter;
            RequestSettings requestSetting = arguments[1] as RequestSettings;

            BackgroundWorker worker = (BackgroundWorker)sender;
            // The handler unhooks itself at once, and VideoStreamWorkerCompleted later unhooks the
            // completion handler and disposes the worker.
            worker.DoWork -= new DoWorkEventHandler(VideoStreamWorker);

            try
            {
                if (Connect(GetCommandString(videoParam), requestSetting == null ? new RequestSettings() : requestSetting))
                {
                    // Stays true unless the stream ends with the server's closing boundary or by
                    // cancellation. A break for any other reason turns into a ReceiveFailure
                    // WebException after the loop.
                    Boolean isUnexpectedEnd = true;
                    string recvLine;	// Received data
                    string contentTypeLine;
                    string contentLengthLine;
                    int contentLength;

                    while (true)
                    {
                        // Cancellation is only checked between frames, and a read already in
                        // progress is not interrupted here.
                        if (worker.CancellationPending)
                        {
                            isUnexpectedEnd = false;
                            args.Cancel = true;
                            break;
                        }

                        // The Content-Type is checked on every pass and selects the format: the
                        // multipart boundary value means JPEG, and anything else is read as h264.
                        if (GetResponseHeader("Content-Type").Equals("multipart/x-mixed-replace;boundary=boundary", StringComparison.OrdinalIgnoreCase))
                        {	// jpg case
                            // Boundary
                            recvLine = ReadLine();
                            // Each part is expected as --boundary, Content-Type: image/jpeg,
                            // Content-Length: n, a blank line, n bytes and a blank line. The line
                            // --boundary-- marks a normal end with no error.
                            if (recvLine.CompareTo("--boundary--") == 0)
                            {	// The server tried to escape said.
                                isUnexpectedEnd = false;
                                break;
                            }
                            if (recvLine.CompareTo("--boundary") != 0)
                            {	// If it is not correct as a JPEG-stream, an error is left.
                                break;
                            }

                            // "Content-Type: image/jpeg
                            contentTypeLine = ReadLine();
                            if (contentTypeLine.CompareTo("Content-Type: image/jpeg") != 0)
                            {	// If it is not correct as a JPEG-stream, an error is left.
                                break;
                            }
                            // Content-Length
                            contentLengthLine = ReadLine();
                            // Transform the Printed Length report the size of length with a form of a numerical value.
                            contentLength = GetImageSizeByContentLength(contentLengthLine);
                            // Zero also stops the stream. This covers a Content-Length value that
                            // fails to parse, because GetImageSizeByContentLength then returns 0.
                            if (contentLength <= 0)
                            {	// Error
                                break;
                            }

                            // blank
                            ReadLine();

                            // JPEG images are read.
                            byte[] binaryData = ReadByte(contentLength);
                            // Whether the right JPEG?
                            if (binaryData == null || binaryData.Length != contentLength)
                            {
                                // A short read, for example a connection that closes partway
                                // through an image, ends the stream as an unexpected end.
                                break;
                            }

                            if (ImageCompleted != null)
                            {
                                // Since it was able to read it, it is reflected in screen.
                                ImageCompleted(binaryData);
                            }
                            else if (ImageCompletedPassedByPointer != null)
                            {
                                // binaryData holds at least one byte here because contentLength is
                                // positive. SizeOf of a byte is 1, so a 1024-byte image allocates
                                // 1024 bytes of unmanaged memory, and this method does not free
                                // that memory after handing it to the callback.
                                IntPtr buf = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(binaryData.Length * System.Runtime.InteropServices.Marshal.SizeOf(binaryData[0]));
                                System.Runtime.InteropServices.Marshal.Copy(binaryData, 0, buf, binaryData.Length);
                                ImageCompletedPassedByPointer(buf, binaryData.Length);
                            }

                            binaryData = null;	// Release Content

                            // blank
                            ReadLine();
                        }
                        else
                        {	// h264 case
                            // An h264 frame starts with a 4-byte big-endian length that counts the
                            // header itself.
                            byte[] header = ReadByte(4);
                            if (header == null || header.Length != 4)
                            {
                                break;
                            }
                            // The clone keeps the header bytes in wire order for the frame that is
                            // passed on. The reversal puts the bytes in the little-endian order
                            // BitConverter reads on x86 and x64, so bytes 00 00 01 00 give a
                            // length of 256, followed by 252 payload bytes.
                            byte[] frame = (byte[])header.Clone();
                            Array.Reverse(header);
                            int frameLength = BitConverter.ToInt32(header, 0);
                            // A length below 4 cannot cover its own header, so it ends the stream
                            // as an error.
                            if (frameLength < header.Length)
                            {
                                break;
                            }
                            int payloadLength = frameLength - header.Length;
                            byte[] payload = ReadByte(payloadLength);
                            if (payload == null || payload.Length != payloadLength)
                            {
                                break;
                            }
                            // Without an h264Completed handler the frame is still read, which
                            // keeps the stream in step, and then dropped. The handler receives the
                            // header plus the payload, for example 4 + 252 = 256 bytes.
                            if (h264Completed != null)
                            {
                                Array.Resize(ref frame, header.Length + payload.Length);
                                Array.Copy(payload, 0, frame, header.Length, payload.Length);
                                h264Completed(frame);
                            }

                            header = null;
                            payload = null;
                            frame = null;
                        }
                    }
                    if (isUnexpectedEnd == true && (worker.CancellationPending == false))
                    {	// Return "An error occurred while reading the response" as the .NET Framework does
                        // when the stream ends without the server closing it normally.
                        throw new System.Net.WebException("video.cgi read error", System.Net.WebExceptionStatus.ReceiveFailure);
                    }
                }
                else
                {
                    // A refused connection becomes a WebException so that it reaches the
                    // completion handler through args.Error.
                    throw new System.Net.WebException("video.cgi connect error");
                }
            }
            catch
            {
                // An exception raised while a cancel is pending is reported as cancellation
                // instead of an error.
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
                // Marks the work cancelled even after a normal end of stream, so a cancel request
                // that arrives late is reported instead of VideoStreamCompleted.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                }
                Disconnect();
            }
        }

        /// <summary>
        /// Runs on the context that started the worker and reports exactly one outcome. It then
        /// unhooks itself and disposes the worker; StartVideoStream makes a new worker each time.
        /// </summary>
        private void VideoStreamWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(VideoStreamWorkerCompleted);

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
                if (VideoStreamCompleted != null)
                {
                    VideoStreamCompleted();
                }
            }

            worker.Dispose();
        }

        #endregion


        #region Support method
        // Creation of the command
        private string GetCommandString(VideoStreamParameter videoParam)
        {
            // Builds the video.cgi request path from session ID, video type, stream info and
            // duration, in that order, with isFirstParam deciding each leading ampersand. For
            // example, SessionID abc, h264 at 1280x720 and Duration 60 give
            // s=abc&v=h264:1280x720&duration=60.
            string commandString = "-wvhttp-01-/video.cgi?";
            bool isFirstParam = true;
            {
                if (videoParam != null)
                {
                    #region S
                    {
                        if (string.IsNullOrEmpty(videoParam.SessionID) == false)
                        {
                            commandString += "s=" + videoParam.SessionID;
                            isFirstParam = false;
                        }
                    }
                    #endregion

                    #region v
                    {
                        if (videoParam.VidType != null)
                        {
                            // v is sent only when some number is positive, so a VidType with all
                            // numbers zero leaves the format out of the request, unlike the open
                            // command. Zero fields stay empty between colons.
                            if (videoParam.VidType.Width > 0 || videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                            {
                                if (isFirstParam == false)
                                {
                                    commandString += "&";
                                }

                                isFirstParam = false;

                                commandString += "v=" + videoParam.VidType.Type.ToString();
                                if (videoParam.VidType.Width > 0 || videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                                {
                                    commandString += ":";
                                    if (videoParam.VidType.Width > 0)
                                    {
                                        commandString += videoParam.VidType.Width.ToString();
                                    }
                                }
                                if (videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                                {
                                    if (videoParam.VidType.Height > 0)
                                    {
                                        commandString += "x" + videoParam.VidType.Height.ToString();
                                    }
                                }
                                if (videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                                {
                                    commandString += ":";
                                    if (videoParam.VidType.Q > 0)
                                    {
                                        commandString += videoParam.VidType.Q.ToString();
                                    }
                                }
                                if (videoParam.VidType.FrameRate > 0)
                                {
                                    commandString += ":" + videoParam.VidType.FrameRate.ToString();
                                }
                            }
                        }
                    }
                    #endregion

                    # region w
                    {
                        // Stream number 0 is sent, and only negative numbers omit w.
                        if (videoParam.VideoStreamInfoParam != null && videoParam.VideoStreamInfoParam.StreamNumber > -1)
                        {
                            if (isFirstParam == false)
                            {
                                commandString += "&";
                            }
                            isFirstParam = false;

                            commandString += "w=" + videoParam.VideoStreamInfoParam.StreamNumber.ToString();
                            if (videoParam.VideoStreamInfoParam.FrameRate > 0)
                            {
                                commandString += "&w." + videoParam.VideoStreamInfoParam.StreamNumber.ToString() + ".frate=" + videoParam.VideoStreamInfoParam.FrameRate.ToString();
                            }
                        }
                    }
                    #endregion

                    #region duration
                    {
                        // A duration of zero or less omits the parameter.
                        if (videoParam.Duration > 0)
                        {
                            if (isFirstParam == false)
                            {
                                commandString += "&";
                            }

                            commandString += "duration=" + videoParam.Duration.ToString();

                            isFirstParam = false;
                        }
                    }
                    #endregion
                }
            }
            return commandString;
        }

        /// <summary>
        /// Get Content-Length from "Content-Length: XXXXXX" character string.
        /// </summary>
        /// <param name="contentLength">Character string of Content-Length description of affirmation object [s].</param>
        /// <returns>Content-Length portion of contentLength parameter is returned. (-1)When getting the error.</returns>
        private int GetImageSizeByContentLength(string contentLength)
        {
            // The prefix match is case-sensitive and needs the single space after the colon. For
            // example, Content-Length: 5120 gives 5120, Content-Length: abc gives 0, and the bare
            // prefix gives -1 because it is not longer than the prefix.
            const string contentLengthPrefix = "Content-Length: ";    // Comparison object character string.

            // To deal with thing shorter than contentLengthPrefix is inevitable by taking length, too.
            if (contentLength.Length > contentLengthPrefix.Length && string.Compare(contentLength, 0, contentLengthPrefix, 0, contentLengthPrefix.Length) == 0)
            {
                int ret = 0;
                // A failed parse leaves ret at 0, which the caller treats as an error.
                int.TryParse(contentLength.Replace(contentLengthPrefix, ""), out ret);
                return ret;
            }

            // The errror is returned because it is a character string different from the character string of assumption.
            return -1;
        }
        #endregion
    }



    /// <summary>
    /// Requested video format for the v parameter. A Width, Height, Q or FrameRate of zero means
    /// not specified, and the defaults are JPEG with every number zero.
    /// </summary>
    public class VideoType
    {
        /// <summary>
        /// The member names are sent as text through ToString, so renaming one changes the command
        /// sent to the server.
        /// </summary>
        public enum RecvVideoType
        {
            jpg = 0,
            h264,
        }
        public RecvVideoType Type
        {
            get;
            set;
        }
        public int Width
        {
            get;
            set;
        }
        public int Height
        {
            get;
            set;
        }
        public int Q
        {
            get;
            set;
        }
        public int FrameRate
        {
            get;
            set;
        }

        public VideoType()
        {
            this.Type = RecvVideoType.jpg;
            this.Width = 0;
            this.Height = 0;
            this.Q = 0;
            this.FrameRate = 0;
        }
    }
}
