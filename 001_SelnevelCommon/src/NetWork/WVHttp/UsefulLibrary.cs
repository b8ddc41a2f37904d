/*
 * Defines data holders for camera control settings, diagnosis results and file entries, plus two
 * HttpProtocol subclasses that send diagnose.cgi, claim.cgi and yield.cgi requests in the
 * background. Each Start method returns false while the inherited backgroundWorker is busy.
 * Otherwise it creates a fresh worker, attaches the DoWork and completion handlers and passes the
 * request settings along. The worker connects, reads the response with the inherited reader
 * methods and disconnects in a finally block. The completion handler then raises at most one of
 * Cancelled, Except or the class's own completion delegate.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Selnevel.Common.NetWork;

namespace Selnevel.Common.NetWork.WVHttp {
    // A simple data structure class, declared "public".
    public class ControlCameraParameter  {
        /// <summary>
        /// Holds request values and result fields for camera control. The nested enums mostly
        /// reserve -1 as a none member, and the constructor initializes every property.
        /// </summary>
        public string SessionID {get; set;}
        public Int32 CameraNumber {get; set;}
        public Int32 WNumber {get; set;}
        public Int32 ChangeCameraNumber {get; set;}
        public Int32 Priority {get; set;}

        public ExposureMode Exposure {get; set;}
        public Int32 AEAutoSS {get; set;}
        public Int32 AESS {get; set;}
        public Int32 AEBrightness {get; set;}
        public PhotometryMode AEPhotometry {get; set;}

        public Int32 MESS {get; set;}
        public Int32 MEIris {get; set;}
        public Int32 MEGain {get; set;}

        public WhiteBalanceMode WhiteBlance {get; set;}
        public Int32 WhiteBlanceRGain {get; set;}
        public Int32 WhiteBlanceBGain {get; set;}

        public ShadeCorrectionMode Shade {get; set;}
        public Int32 ShadeParam {get; set;}

        public FocusMode Focus {get; set;}
        public Int32 FocusValue {get; set;}

        public String Pan {get; set;}
        public Int32 PanSpeed {get; set;}
        public Int32 PanSpeedPosition {get; set;}
        public Int32 PanSpeedPositionProportionalToAngle {get; set;}
        public Int32 PanSpeedDirection {get; set;}
        public Int32 PanSpeedDirectionProportionalToAngle {get; set;}

        public String Tilt {get; set;}
        public Int32 TiltSpeed {get; set;}
        public Int32 TiltSpeedPosition {get; set;}
        public Int32 TiltSpeedPositionProportionalToAngle {get; set;}
        public Int32 TiltSpeedDirection {get; set;}
        public Int32 TiltSpeedDirectionProportionalToAngle {get; set;}

        public String Zoom {get; set;}
        public Int32 ZoomSpeed {get; set;}
        public Int32 ZoomSpeedPosition {get; set;}
        public Int32 ZoomSpeedDirection {get; set;}

        public Int32 ResultPan {get; set;}
        public String ResultPanString {get; set;}
        public Int32 ResultTilt {get; set;}
        public String ResultTiltString {get; set;}
        public Int32 ResultZoom {get; set;}
        public String ResultZoomString {get; set;}

        public OnOff DayNight {get; set;}
        public DayNightChangeMode DayNightChange {get; set;}

        public Int32 NoiseReduction {get; set;}
        public Int32 ApertureCompensation {get; set;}
        public Int32 Saturation {get; set;}

        public OnOff ViewRestriction {get; set;}

        public OnOff OutputDeviceControl {get; set;}
        public Int32 OutputDeviceNumber {get; set;}

        public Int32 RMeta {get; set;}
        public Int32 RRestart {get; set;}

        public String PanSpeedModePosition {get; set;}
        public String TiltSpeedModePosition {get; set;}
        public String PanSpeedModeDirection {get; set;}
        public String TiltSpeedModeDirection {get; set;}
        
        
        /// <summary>
        /// Every enum starts at its none member (-1) and most numbers start at -1. AEBrightness and
        /// the Result numbers use Int32.MinValue instead, strings start empty, and CameraNumber,
        /// WNumber, ChangeCameraNumber, OutputDeviceNumber, RMeta and RRestart start at 0.
        /// </summary>
        public ControlCameraParameter() {
          SessionID     = String.Empty;
          CameraNumber  = 0;
          WNumber       = 0;
          ChangeCameraNumber = 0;
          Priority      = -1;

          Exposure      = ExposureMode.none;
          AEAutoSS      = -1;
          AESS          = -1;
          // Starts at Int32.MinValue, so unlike the -1 fields, a value of -1 here is different
          // from the initial one.
          AEBrightness  = Int32.MinValue;
          AEPhotometry  = PhotometryMode.none;
          
          MESS          = -1;
          MEIris        = -1;
          MEGain        = -1;
          WhiteBlance   = WhiteBalanceMode.none;
          WhiteBlanceRGain = -1;
          WhiteBlanceBGain = -1;
          Shade         = ShadeCorrectionMode.none;
          ShadeParam    = -1;
          Focus         = FocusMode.none;
          FocusValue    = -1;

          Pan           = String.Empty;
          PanSpeed     = -1;
          PanSpeedPosition = -1;
          PanSpeedPositionProportionalToAngle = -1;
          PanSpeedDirection     = -1;
          PanSpeedDirectionProportionalToAngle  = -1;

          Tilt           = String.Empty;
          TiltSpeed     = -1;
          TiltSpeedPosition = -1;
          TiltSpeedPositionProportionalToAngle = -1;
          TiltSpeedDirection     = -1;
          TiltSpeedDirectionProportionalToAngle  = -1;

          Zoom           = String.Empty;
          ZoomSpeed     = -1;
          ZoomSpeedPosition = -1;
          ZoomSpeedDirection     = -1;
          
          // The Result numbers also start at Int32.MinValue, and their matching String fields
          // start empty.
          ResultPan  = Int32.MinValue;
          ResultPanString = String.Empty;
          ResultTilt     = Int32.MinValue;
          ResultTiltString = String.Empty;
          ResultZoom   = Int32.MinValue;
          ResultZoomString    = String.Empty;

          DayNight        = OnOff.none;
          DayNightChange  = DayNightChangeMode.none;
          NoiseReduction  = -1;
          ApertureCompensation = -1;
          Saturation      = -1;

          ViewRestriction = OnOff.none;
          
          OutputDeviceControl = OnOff.none;
          OutputDeviceNumber  = 0;

          RMeta    = 0;
          RRestart = 0;

          PanSpeedModePosition = String.Empty;
          TiltSpeedModePosition = String.Empty;
          PanSpeedModeDirection = String.Empty;
          TiltSpeedModeDirection = String.Empty;
        }
        
        /// <summary>
        /// on is 0 and off is 1, the reverse of a boolean reading, with -1 as none.
        /// </summary>
        public enum OnOff {
            none = -1,
            on   = 0,
            off  = 1
        }
        public enum DayNightChangeMode {
            none   = -1,
            manual = 0,
            auto1  = 1
        }
        /// <summary>
        /// Unlike most enums here, ISType and the three direction lists have no none member, so an
        /// unset variable of these types holds the zero member: Off, right, up or Tele.
        /// </summary>
        public enum ISType {
            Off = 0,
            On1 = 1,
            On2 = 2
        }
        public enum DirectionPanList {
            right = 0,
            left  = 1,
            stop  = 2
        }
        public enum DirectionTiltList {
            up   = 0,
            down = 1,
            stop = 2
        }
        public enum DirectionZoomList {
            Tele = 0,
            Wide = 1,
            Stop = 2
        }
        public enum ExposureMode {
            none = -1,
            auto = 0,
            flickerfree = 1,
            tv = 2,
            manual = 3
        }
        public enum PhotometryMode {
            none = -1,
            center = 0,
            average = 1,
            spot = 2
        }
        public enum WhiteBalanceMode {
            none = -1,
            auto = 0,
            manual = 1,
            fluorescent_l = 2,
            fluorescent_h = 3,
            fluorescent_w = 4,
            sodium = 5,
            halogen = 6,
            mercury = 7,
            one_shot = 8
        }
        public enum ShadeCorrectionMode {
            none = -1,
            auto = 0,
            on = 1,
            off = 2
        }
        public enum FocusMode {
            none = -1,
            auto = 0,
            manual = 1,
            infinity = 2,
            one_shot = 3,
            stop = 4,
            near = 5,
            far = 6
        }
        public enum PanTiltSpeedMode {
            none = -1,
            auto1 = 0,
            manual = 1,
            auto2 = 2
        }
    }
}


namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// Fetches diagnose.cgi output in the background and reports it as a ControlDiagnoseParameter
    /// through ControlDiagnoseCompleted, or through the inherited Cancelled and Except delegates.
    /// </summary>
    public class ControlDiagnose : HttpProtocol
    {
        #region Public method

        /// <summary>
        /// Delegate that defines the DiagnoseCompleted event.
        /// </summary>
        public delegate void ControlDiagnoseCompletedDelegate(ControlDiagnoseParameter controlDiagnoseParameter);
        /// <summary>
        /// A public delegate field rather than an event, so callers assign or combine handlers
        /// directly. It is called from RunWorkerCompleted, which BackgroundWorker posts to the
        /// synchronization context of the thread that called RunWorkerAsync, such as the WPF UI
        /// thread.
        /// </summary>
        public ControlDiagnoseCompletedDelegate ControlDiagnoseCompleted;
        
        public ControlDiagnose(ConnectionData connectionData):base(connectionData)
        {
        }
        
        /// <summary>
        /// 制御診断を非同期的に実行する
        /// </summary>
        /// <returns></returns>
        public Boolean StartControlDiagnose()
        {
            return StartControlDiagnose(null);
        }

        /// <summary>
        /// 制御診断を非同期的に実行する
        /// </summary>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns></returns>
        public Boolean StartControlDiagnose(RequestSettings requestSetting)
        {
            // Allows one request at a time per instance: a busy worker makes the call return false
            // without queuing anything. A finished worker is replaced, because handlers are
            // attached to a new BackgroundWorker on every call.
            if (backgroundWorker != null)
            {
                if (backgroundWorker.IsBusy)
                {
                    return false;
                }
            }
            backgroundWorker = new BackgroundWorker();
            // Must be true, or calling CancelAsync on this worker throws InvalidOperationException
            // and CancellationPending never becomes true.
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(ControlDiagnoseWorker);
            backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ControlDiagnoseWorkerCompleted);
            // The settings object, which may be null, is passed to the worker as its argument.
            backgroundWorker.RunWorkerAsync(requestSetting);
            return true;
        }
        #endregion
        
        #region Private method
        private void ControlDiagnoseWorker(Object sender, DoWorkEventArgs args)
        {
            // A null argument, or one that is not a RequestSettings, becomes null here, and a new
            // default RequestSettings is then used for Connect.
            RequestSettings requestSetting = args.Argument as RequestSettings;
            BackgroundWorker worker = (BackgroundWorker)sender;
            try
            {
                if (Connect("-wvhttp-01-/diagnose.cgi", (requestSetting == null) ? new RequestSettings() : requestSetting))
                {
                    ControlDiagnoseParameter controlDiagnoseParameter = new ControlDiagnoseParameter();
                    String str = String.Empty;
                    // Each response line is a key and a value joined by "==" or ":=".
                    // RemoveEmptyEntries drops empty pieces, and any line that does not split into
                    // exactly two parts is ignored.
                    String[] separator = { "==", ":=" };
                    // Stops at the first empty line; nothing after it is read by this loop.
                    while (String.Empty != (str = ReadLine()))
                    {
                        // Cancellation is checked once per line. Breaking out still stores the
                        // partial result below, but with Cancel set, the completion handler takes
                        // the Cancelled path and never reads it.
                        if (worker.CancellationPending)
                        {
                            args.Cancel = true;
                            break;
                        }
                        String[] itemStr = str.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        if (itemStr.Length == 2)
                        {
                            // Keys are matched by suffix, so any prefix is accepted. platform.time
                            // must be tested before time because it also ends in "time":
                            // "x.platform.time==120" sets PlatformTime to 120, while "x.time==120"
                            // sets CameraTime.
                            if (itemStr[0].EndsWith("temperature"))
                            {
                                // Int32.Parse throws on text that is not an integer. The catch
                                // below rethrows it, so the whole diagnosis fails through Except
                                // unless a cancel is pending.
                                controlDiagnoseParameter.Temperature = Int32.Parse(itemStr[1]);
                            }
                            else if (itemStr[0].EndsWith("platform.time"))
                            {
                                controlDiagnoseParameter.PlatformTime = Int32.Parse(itemStr[1]);
                            }
                            else if (itemStr[0].EndsWith("time"))
                            {
                                controlDiagnoseParameter.CameraTime = Int32.Parse(itemStr[1]);
                            }
                            else if (itemStr[0].EndsWith("pan.count"))
                            {
                                controlDiagnoseParameter.PanCount = Int32.Parse(itemStr[1]);
                            }
                            else if (itemStr[0].EndsWith("tilt.count"))
                            {
                                controlDiagnoseParameter.TiltCount = Int32.Parse(itemStr[1]);
                            }
                        }
                    }
                    args.Result = controlDiagnoseParameter;
                }
                else
                {
                    // A failed connect is turned into an exception so that it takes the same catch
                    // path as read errors.
                    throw new System.Net.WebException("diagnose.cgi connect error");
                }
            }
            catch 
            {
                // An exception raised while a cancel is pending is reported as Cancelled rather
                // than through Except.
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
                // Runs on success, failure and cancellation, including when Connect returned
                // false.
                Disconnect();
            }
        }

        private void ControlDiagnoseWorkerCompleted(Object sender, RunWorkerCompletedEventArgs args)
        {
            // The outcomes exclude each other: cancellation is checked first, then error, and only
            // a run with neither delivers the result. Nothing is raised if the matching delegate
            // is null.
            if (args != null)
            {
                if (args.Cancelled)
                {
                    if (Cancelled != null)
                    {
                        this.Cancelled();
                    }
                }
                else if (args.Error != null)
                {
                    if (Except != null)
                    {
                        this.Except(args.Error);
                    }
                }
                else
                {
                    if (this.ControlDiagnoseCompleted != null)
                    {
                        this.ControlDiagnoseCompleted(args.Result as ControlDiagnoseParameter);
                    }
                }
            }
        }
        #endregion
    }
}


namespace Selnevel.Common.NetWork.WVHttp
{
    // A simple data structure class, declared "public".
    public class ControlDiagnoseParameter
    {
        /// <summary>
        /// Raw value from a key ending in temperature; it stays at Int32.MinValue when the response
        /// had no such line.
        /// </summary>
        public Int32 Temperature { get; set; }

        public Int32 TemperatureDegreeCelsius
        {
            get
            {
                // Subtracts 273, so a raw 300 gives 27. The unset marker is passed through
                // unchanged instead of being shifted by the subtraction.
                if (Temperature != Int32.MinValue)
                {
                    return Temperature - 273;
                }
                return Int32.MinValue;
            }
        }

        public Int32 CameraTime { get; set; }

        public Int32 PlatformTime { get; set; }

        public Int32 PanCount { get; set; }

        public Int32 TiltCount { get; set; }

        /// <summary>
        /// Every field starts at Int32.MinValue, so any field whose key never appeared in the
        /// response keeps that value.
        /// </summary>
        public ControlDiagnoseParameter()
        {
            Temperature = Int32.MinValue;
            CameraTime = Int32.MinValue;
            PlatformTime = Int32.MinValue;
            PanCount = Int32.MinValue;
            TiltCount = Int32.MinValue;
        }
    }
}


namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// Sends claim.cgi and yield.cgi requests for a session in the background and reports through
    /// ClaimCompleted, YieldCompleted or the inherited Cancelled and Except delegates.
    /// </summary>
    public class ControlRight : HttpProtocol
    {
        #region Public method

        /// <summary>
        /// Delegate that defines the ClaimCompleted event.
        /// </summary>
        public delegate void ClaimCompletedDelegate(String responseValue);
        public ClaimCompletedDelegate ClaimCompleted;
        
        #region StartClaim
        /// <summary>
        /// 取得権要求を非同期的に実行する
        /// </summary>
        /// <param name="sessionID">セッションID</param>
        /// <returns></returns>
        public Boolean StartClaim(string sessionID)
        {
            return StartClaim(sessionID, null);
        }

        /// <summary>
        /// 取得権要求を非同期的に実行する
        /// </summary>
        /// <param name="sessionID">セッションID</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns></returns>
        public Boolean StartClaim(string sessionID, RequestSettings requestSetting)
        {
            // Claim and yield share the one inherited worker, so either call returns false while
            // the other is still running.
            if (backgroundWorker != null)
            {
                if (backgroundWorker.IsBusy)
                {
                    return false;
                }
            }
            // A null or empty session ID is rejected before any worker is created.
            if (String.IsNullOrEmpty(sessionID))
            {
                return false;
            }
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(ClaimWorker);
            backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ClaimWorkerCompleted);
            // The session ID and settings travel as a two-element object array that the worker
            // unpacks by position.
            backgroundWorker.RunWorkerAsync(new Object[] { sessionID, requestSetting });
            return true;
        }
        #endregion
        
        /// <summary>
        /// Delegate that defines the YieldCompleted event.
        /// </summary>
        public delegate void YieldCompletedDelegate();
        public YieldCompletedDelegate YieldCompleted;
        
        public ControlRight(ConnectionData connectionData):base(connectionData)
        {
        }
        
        #region StartYield
        /// <summary>
        /// 制御権解除を非同期的に実行する
        /// </summary>
        /// <param name="sessionID">セッションID</param>
        /// <returns></returns>
        public Boolean StartYield(string sessionID)
        {
            return StartYield(sessionID, null);
        }

        /// <summary>
        /// 制御権解除を非同期的に実行する
        /// </summary>
        /// <param name="sessionID">セッションID</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns></returns>
        public Boolean StartYield(string sessionID, RequestSettings requestSetting)
        {
            // Same checks as StartClaim, and the same shared worker.
            if (backgroundWorker != null)
            {
                if (backgroundWorker.IsBusy)
                {
                    return false;
                }
            }
            if (String.IsNullOrEmpty(sessionID))
            {
                return false;
            }
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(YieldWorker);
            backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(YieldWorkerCompleted);
            backgroundWorker.RunWorkerAsync(new Object[] { sessionID, requestSetting });
            return true;
        }
        #endregion
        #endregion
        
        #region Private method
        private void ClaimWorker(Object sender, DoWorkEventArgs args)
        {
            // Index 0 of the array is the session ID and index 1 is the settings, which may be
            // null.
            Object[] valueArray = args.Argument as Object[];
            String sessionID = valueArray[0] as String;
            RequestSettings requestSetting = valueArray[1] as RequestSettings;

            BackgroundWorker worker = (BackgroundWorker)sender;

            try
            {
                // The session ID is appended to the query string unchanged, without URL encoding.
                if (Connect(@"-wvhttp-01-/claim.cgi?s=" + (( sessionID == null) ? String.Empty : sessionID), (requestSetting == null) ? new RequestSettings() : requestSetting))
                {
                    // Only the first response line is kept; ReadAll is called for the rest before
                    // the connection is closed in finally.
                    String readBuff = ReadLine();
                    ReadAll();
                    args.Result = readBuff;
                }
                else
                {
                    throw new System.Net.WebException("claim.cgi connect error");
                }
            }
            catch
            {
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

        private void ClaimWorkerCompleted(Object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                if (Cancelled != null)
                {
                    this.Cancelled();
                }
            }
            else if (args.Error != null)
            {
                if (Except != null)
                {
                    this.Except(args.Error);
                }
            }
            else
            {
                if (ClaimCompleted != null)
                {
                    String returnValue = String.Empty;
                    // Reduces the first line to one of three words by substring search, in this
                    // order: "enabled", then "waiting", otherwise "disabled". A line containing
                    // both "enabled" and "waiting" gives "enabled", and a result that is not a
                    // string leaves an empty string.
                    if (args.Result is String)
                    {
                        if (((String)args.Result).Contains("enabled"))
                        {
                            returnValue = "enabled";
                        }
                        else if (((String)args.Result).Contains("waiting"))
                        {
                            returnValue = "waiting";
                        }
                        else
                        {
                            returnValue = "disabled";
                        }
                    }
                    this.ClaimCompleted(returnValue);
                }
            }
        }

        private void YieldWorker(Object sender, DoWorkEventArgs args)
        {
            Object[] valueArray = args.Argument as Object[];
            String sessionID = valueArray[0] as String;
            RequestSettings requestSetting = valueArray[1] as RequestSettings;

            BackgroundWorker worker = (BackgroundWorker)sender;

            // Unlike ClaimWorker, Connect sits outside the try. A connect exception or a false
            // result therefore reaches Except even while a cancel is pending, and Disconnect runs
            // only after a successful Connect.
            if (Connect(@"-wvhttp-01-/yield.cgi?s=" + ((sessionID == null) ? String.Empty : sessionID), (requestSetting == null) ? new RequestSettings() : requestSetting))
            { 
                try
                {
                    // The yield response body is read and not kept; reaching YieldCompleted is the
                    // only sign of success.
                    ReadAll();
                }
                catch
                {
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
            else
            {
                throw new System.Net.WebException("yield.cgi connect error");
            }
        }

        private void YieldWorkerCompleted(Object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                if (Cancelled != null)
                {
                    this.Cancelled();
                }
            }
            else if (args.Error != null)
            {
                if (Except != null)
                {
                    this.Except(args.Error);
                }
            }
            else
            {
                // YieldCompleted carries no data; it is called only when the request finished
                // without an error or a cancel.
                if (YieldCompleted != null)
                {
                    this.YieldCompleted();
                }
            }
        }
        #endregion
    }
}


namespace Selnevel.Common.NetWork.WVData
{
    // A simple data structure class, declared "public".
    public class FileProperty
    {
        /// <summary>
        /// A file or directory entry whose time stamp and size are held as text; every field
        /// defaults to an empty string or false.
        /// </summary>
        public Boolean IsDirectory { get; set; }
        public String FileName { get; set; }
        public String TimeStamp { get; set; }
        public String FileSize { get; set; }
        
        public FileProperty()
        {
            IsDirectory = false;
            FileName = String.Empty;
            TimeStamp = String.Empty;
            FileSize = String.Empty;
        }
    }
}
