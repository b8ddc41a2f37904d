/*
 * Builds a control.cgi request from a camera-control parameter object, sends it through the
 * connection inherited from HttpProtocol, and turns the camera's line-based reply into a new
 * parameter object. The synchronous path connects, reads and discards the whole reply, and reports
 * only success or failure. The asynchronous path hands the request to a new BackgroundWorker. Its
 * worker method parses reply lines of the form key==value or key:=value, and its completion
 * handler raises Cancelled, Except or one of the two completed delegates. Connect, ReadLine,
 * ReadAll and Disconnect take no connection argument, so they work on state held by the instance;
 * every request therefore ends with Disconnect, and only one background request may run at a time.
 */
namespace Selnevel.Common.NetWork.WVHttp {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.ComponentModel;

	/// <summary>
	/// Class for controlling camera control CGI command
	/// control.cgi
	/// </summary>
	public class ControlCamera : HttpProtocol {
		#region constructor

		/// <summary>
		/// class constructor
		/// </summary>
		/// <param name="connectionData">connection data</param>
		public ControlCamera(ConnectionData connectionData) : base(connectionData) {
		}

		#endregion

		#region public
		/// <summary>
		/// delegate about control camera completing
		/// </summary>
		/// <param name="cameraParam">status of camera control CGI</param>
		public delegate void ControlCameraCompletedDelegate(ControlCameraParameter cameraParam);

		/// <summary>
		/// delegate about day/night camera control completing
		/// </summary>
		/// <param name="operateDNCCParam">status of day/night camera control CGI</param>
		public delegate void OperateDayNightCameraControlCompletedDelegate(OperateDayNightCameraControlParameter operateDNCCParam);

		/// <summary>
		/// control camera completed event of asynchronous mode
		/// </summary>
		public ControlCameraCompletedDelegate ControlCameraCompleted;

		/// <summary>
		/// day/night camera control completed event of asynchronous mode
		/// </summary>
		public OperateDayNightCameraControlCompletedDelegate OperateDayNightCameraControlCompleted;

		/// <summary>
		/// control camera asynchronously
		/// </summary>
		/// <param name="controlCameraParam">camera control CGI setting</param>
		/// <returns>true for starting, false for canceling</returns>
		public bool StartControlCamera(ControlCameraParameter controlCameraParam) {
			// Passing null for the request settings makes the worker fall back to a default
			// RequestSettings instance.
			return StartControlCamera(controlCameraParam, null);
		}

		/// <summary>
		///  control camera asynchronously
		/// </summary>
		/// <param name="controlCameraParam">camera control CGI setting</param>
		/// <param name="requestSetting">HTTP request setting</param>
		/// <returns>true for starting, false for canceling</returns>
		public bool StartControlCamera(ControlCameraParameter controlCameraParam, RequestSettings requestSetting) {
            // Only one background request runs per instance: while the last worker is still busy,
            // this call returns false and starts nothing, and the running request is left alone.
            if (backgroundWorker != null && backgroundWorker.IsBusy) { return false; }
            // A null parameter is rejected here rather than in the worker, so no completion,
            // cancel or error event is raised for it.
            if (controlCameraParam == null) { return false; }

            // A new worker is created for each request, so handlers from an earlier finished
            // request are never attached to it; the field keeps the latest worker so that the busy
            // check above can see it.
            backgroundWorker = new BackgroundWorker();
            // Cancellation must be enabled, or CancelAsync on this worker would throw; the worker
            // method polls CancellationPending once per reply line.
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(ControlCameraWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ControlCameraWorkerCompleted);
            // Both values travel as one object array, and the worker reads index 0 as the
            // parameter and index 1 as the settings, so the order here must match.
            backgroundWorker.RunWorkerAsync(new object[] { controlCameraParam, requestSetting });

            // True only means the request was started; its outcome arrives later through the
            // completion handler.
            return true;
        }

        //main operation of control camera CGI(asynchronous)
		private void ControlCameraWorker(object sender, DoWorkEventArgs args) {
            // Runs on the worker's background thread. Results leave only through args.Result or
            // args.Cancel, and any exception that escapes is captured by the worker and shows up
            // as args.Error in the completion handler.
            object[] objArray = (args.Argument as object[]);
            ControlCameraParameter controlCameraParam = objArray[0] as ControlCameraParameter;
            // A null second element is allowed; it makes the Connect call below use a default
            // RequestSettings.
            RequestSettings requestSetting = objArray[1] as RequestSettings;
            // The sender is the worker created in StartControlCamera; it is kept so that
            // cancellation can be checked between lines.
            BackgroundWorker myWorker = (BackgroundWorker)sender;            
            try {
                // GetCommandString builds the query from the parameter. When Connect returns
                // false, nothing was sent, and the error reaches the completion handler.
                if (Connect(GetCommandString(controlCameraParam),
                   (requestSetting == null)
                       ? new RequestSettings()
                       : requestSetting)) {

                    // There are two result holders because the reply may carry ordinary control
                    // keys or day/night keys. Each is created lazily on the first line of its
                    // kind, so a reply with no usable lines leaves both null.
                    ControlCameraParameter retControlCameraParam = null;
                    OperateDayNightCameraControlParameter retOperateDNCCParam = null;
                    string strLine = string.Empty;
                    // Both separators are accepted, and the split drops empty pieces, so a line is
                    // used only when it gives exactly two parts. Example: "c.1.zoom==3000" gives
                    // "c.1.zoom" and "3000". "c.1.zoom==" gives one part and "a==b==c" gives
                    // three, and both of those lines are skipped.
                    string[] separators = new string[] { "==", ":=" };
                    // The loop ends at the first line that ReadLine returns as empty; nothing
                    // after that line is read.
                    while (string.Empty != (strLine = ReadLine())) {
                        // Cancellation is checked once per line, so a pending cancel takes effect
                        // before the next line is parsed. Whatever was parsed so far is still
                        // stored as the result below, but the completion handler checks Cancelled
                        // first and never reads it.
                        if (myWorker.CancellationPending) {
                            args.Cancel = true;
                            break;
                        }

                        string[] strArray = strLine.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                        if (strArray.Length != 2) {
                            continue;
                        } else if (strArray[0].StartsWith("daynight.")) {// 昼夜切替カメラ制御CGIからの場合
                            // The day/night object is created once and reused, so values from many
                            // lines merge into it, and a later line with the same suffix
                            // overwrites an earlier one.
                            if (retOperateDNCCParam == null) {
                                retOperateDNCCParam = new OperateDayNightCameraControlParameter();
                            }
                            // The second dot-separated segment is the setting number:
                            // "daynight.2.exp" sets ParamNum to 2. int.Parse throws on a
                            // non-numeric segment, and that ends the whole request through the
                            // outer catch.
                            string[] str = strArray[0].Split('.');
                            if (str.Length >= 2) {
                                // ParamNum is rewritten from every day/night line, so if lines
                                // carry different numbers, the last one read is kept.
                                retOperateDNCCParam.ParamNum = int.Parse(str[1]);
                                // Only a key with exactly two segments, such as
                                // "daynight.2==save1", carries the command; an unknown command
                                // name falls back to save1.
                                if (str.Length == 2) {
                                    try {
                                        retOperateDNCCParam.Command = (OperateDayNightCameraControlParameter.CommandList)Enum.Parse(typeof(OperateDayNightCameraControlParameter.CommandList), strArray[1], true);
                                    } catch {
                                        retOperateDNCCParam.Command = OperateDayNightCameraControlParameter.CommandList.save1;
                                    }
                                }
                            }
                            // The remaining keys are matched by suffix in this order, and the
                            // first match wins. No suffix here is the tail of another, so ".wb"
                            // never catches "daynight.1.wb.value" and ".dn" never catches
                            // ".dn.mode". Enum values are parsed case-insensitively, and an
                            // unknown name falls back to a fixed default instead of failing.
                            if (strArray[0].EndsWith(".exp")) {
                                try {
                                    retOperateDNCCParam.Exposure = (ControlCameraParameter.ExposureMode)Enum.Parse(typeof(ControlCameraParameter.ExposureMode), strArray[1], true);
                                } catch {
                                    retOperateDNCCParam.Exposure = ControlCameraParameter.ExposureMode.auto;
                                }
                            } else if (strArray[0].EndsWith(".autoss")) {
                                // Numeric keys use TryParse and assign only on success, so a
                                // non-numeric value leaves the property unchanged instead of
                                // failing.
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retOperateDNCCParam.AutoSS = n;
                                }
                            } else if (strArray[0].EndsWith(".brightness")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retOperateDNCCParam.Brightness = n;
                                }
                            } else if (strArray[0].EndsWith(".photometry")) {
                                try {
                                    retOperateDNCCParam.Photometry = (ControlCameraParameter.PhotometryMode)Enum.Parse(typeof(ControlCameraParameter.PhotometryMode), strArray[1], true);
                                } catch {
                                    retOperateDNCCParam.Photometry = ControlCameraParameter.PhotometryMode.average;
                                }
                            } else if (strArray[0].EndsWith(".shutter")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retOperateDNCCParam.SS = n;
                                }
                            } else if (strArray[0].EndsWith(".iris")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retOperateDNCCParam.Iris = n;
                                }
                            } else if (strArray[0].EndsWith(".gain")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retOperateDNCCParam.Gain = n;
                                }
                            } else if (strArray[0].EndsWith(".dn")) {
                                try {
                                    retOperateDNCCParam.DayNight = (ControlCameraParameter.OnOff)Enum.Parse(typeof(ControlCameraParameter.OnOff), strArray[1], true);
                                } catch {
                                    retOperateDNCCParam.DayNight = ControlCameraParameter.OnOff.on;
                                }
                            } else if (strArray[0].EndsWith(".dn.mode")) {
                                try {
                                    retOperateDNCCParam.DayNightChange = (ControlCameraParameter.DayNightChangeMode)Enum.Parse(typeof(ControlCameraParameter.DayNightChangeMode), strArray[1], true);
                                } catch {
                                    retOperateDNCCParam.DayNightChange = ControlCameraParameter.DayNightChangeMode.manual;
                                }
                            } else if (strArray[0].EndsWith(".wb")) {
                                try {
                                    retOperateDNCCParam.WhiteBlance = (ControlCameraParameter.WhiteBalanceMode)Enum.Parse(typeof(ControlCameraParameter.WhiteBalanceMode), strArray[1], true);
                                } catch {
                                    retOperateDNCCParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.auto;
                                }
                            } else if (strArray[0].EndsWith(".wb.value")) {
                                // The white balance value arrives as two gains joined by '-', the
                                // same form GetCommandString sends. "10-20" gives an R gain of 10
                                // and a B gain of 20; a value that does not split into exactly two
                                // pieces is ignored.
                                string[] tmpStr = strArray[1].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                                if (tmpStr.Length == 2) {
                                    int n = 0;
                                    if (int.TryParse(tmpStr[0], out n)) {
                                        retOperateDNCCParam.WhiteBlanceRGain = n;
                                    }
                                    n = 0;
                                    if (int.TryParse(tmpStr[1], out n)) {
                                        retOperateDNCCParam.WhiteBlanceBGain = n;
                                    }
                                }
                            } else if (strArray[0].EndsWith(".is")) {
                                try {
                                    retOperateDNCCParam.IS = (ControlCameraParameter.ISType)Enum.Parse(typeof(ControlCameraParameter.ISType), strArray[1], true);
                                } catch {
                                    retOperateDNCCParam.IS = ControlCameraParameter.ISType.Off;
                                }
                            } else if (strArray[0].EndsWith(".nr")) {
                                // Unlike the keys above, these three use int.Parse, so a
                                // non-numeric value throws and ends the request with an error
                                // instead of being skipped.
                                retOperateDNCCParam.NoiseReduction = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".ac")) {
                                retOperateDNCCParam.ApertureCompensation = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".saturation")) {
                                retOperateDNCCParam.Saturation = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".shade")) {
                                try {
                                    retOperateDNCCParam.Shade = (ControlCameraParameter.ShadeCorrectionMode)Enum.Parse(typeof(ControlCameraParameter.ShadeCorrectionMode), strArray[1], true);
                                } catch {
                                    retOperateDNCCParam.Shade = ControlCameraParameter.ShadeCorrectionMode.off;
                                }
                            } else if (strArray[0].EndsWith(".shade.param")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retOperateDNCCParam.ShadeParam = n;
                                }
                            } else if (strArray[0].EndsWith(".focus")) {
                                try {
                                    retOperateDNCCParam.Focus = (ControlCameraParameter.FocusMode)Enum.Parse(typeof(ControlCameraParameter.FocusMode), strArray[1], true);
                                } catch {
                                    retOperateDNCCParam.Focus = ControlCameraParameter.FocusMode.auto;
                                }
                            } else if (strArray[0].EndsWith(".focus.value")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retOperateDNCCParam.FocusValue = n;
                                }
                            } else if (strArray[0].EndsWith(".zoom")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retOperateDNCCParam.ResultZoom = n;
                                }
                            } else if (strArray[0].EndsWith(".pan")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retOperateDNCCParam.ResultPan = n;
                                }
                            } else if (strArray[0].EndsWith(".tilt")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retOperateDNCCParam.ResultTilt = n;
                                }
                            }
                        } else {// else of "昼夜切替カメラ制御CGIからの場合"
                            // Every other two-part line goes to the ordinary result, which is
                            // created even when none of its keys is recognised.
                            if (retControlCameraParam == null) {
                                retControlCameraParam = new ControlCameraParameter();
                            }
                            // The bare key "c" carries the camera number, read with int.Parse, so
                            // a non-numeric value throws. All other keys are matched by suffix in
                            // order, and the first match wins.
                            if (strArray[0].CompareTo("c") == 0) {
                                retControlCameraParam.ChangeCameraNumber = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".exp")) {
                                try {
                                    retControlCameraParam.Exposure = (ControlCameraParameter.ExposureMode)Enum.Parse(typeof(ControlCameraParameter.ExposureMode), strArray[1], true);
                                } catch {
                                    retControlCameraParam.Exposure = ControlCameraParameter.ExposureMode.auto;
                                }
                            } else if (strArray[0].EndsWith(".ae.autoss")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retControlCameraParam.AEAutoSS = n;
                                }
                            } else if (strArray[0].EndsWith(".ae.shutter")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retControlCameraParam.AESS = n;
                                }
                            } else if (strArray[0].EndsWith(".ae.brightness")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retControlCameraParam.AEBrightness = n;
                                }
                            } else if (strArray[0].EndsWith(".ae.photometry")) {
                                try {
                                    retControlCameraParam.AEPhotometry = (ControlCameraParameter.PhotometryMode)Enum.Parse(typeof(ControlCameraParameter.PhotometryMode), strArray[1], true);
                                } catch {
                                    retControlCameraParam.AEPhotometry = ControlCameraParameter.PhotometryMode.average;
                                }
                            } else if (strArray[0].EndsWith(".me.shutter")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retControlCameraParam.MESS = n;
                                }
                            } else if (strArray[0].EndsWith(".me.iris")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retControlCameraParam.MEIris = n;
                                }
                            } else if (strArray[0].EndsWith(".me.gain")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retControlCameraParam.MEGain = n;
                                }
                            } else if (strArray[0].EndsWith(".wb")) {
                                try {
                                    retControlCameraParam.WhiteBlance = (ControlCameraParameter.WhiteBalanceMode)Enum.Parse(typeof(ControlCameraParameter.WhiteBalanceMode), strArray[1], true);
                                } catch {
                                    retControlCameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.auto;
                                }
                            } else if (strArray[0].EndsWith(".wb.value")) {
                                string[] tmpStr = strArray[1].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                                if (tmpStr.Length == 2) {
                                    int n = 0;
                                    if (int.TryParse(tmpStr[0], out n)) {
                                        retControlCameraParam.WhiteBlanceRGain = n;
                                    }
                                    n = 0;
                                    if (int.TryParse(tmpStr[1], out n)) {
                                        retControlCameraParam.WhiteBlanceBGain = n;
                                    }
                                }
                            } else if (strArray[0].EndsWith(".shade")) {
                                try {
                                    retControlCameraParam.Shade = (ControlCameraParameter.ShadeCorrectionMode)Enum.Parse(typeof(ControlCameraParameter.ShadeCorrectionMode), strArray[1], true);
                                } catch {
                                    retControlCameraParam.Shade = ControlCameraParameter.ShadeCorrectionMode.off;
                                }
                            } else if (strArray[0].EndsWith(".shade.param")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retControlCameraParam.ShadeParam = n;
                                }
                            } else if (strArray[0].EndsWith(".focus")) {
                                try {
                                    retControlCameraParam.Focus = (ControlCameraParameter.FocusMode)Enum.Parse(typeof(ControlCameraParameter.FocusMode), strArray[1], true);
                                } catch {
                                    retControlCameraParam.Focus = ControlCameraParameter.FocusMode.auto;
                                }
                            } else if (strArray[0].EndsWith(".focus.value")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retControlCameraParam.FocusValue = n;
                                }
                            } else if (strArray[0].EndsWith(".pan")) {
                                // A pan value that is not an integer is kept as text in
                                // ResultPanString, and ResultPan stays unchanged; tilt and zoom
                                // follow the same rule.
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retControlCameraParam.ResultPan = n;
                                } else {
                                    retControlCameraParam.ResultPanString = strArray[1];
                                }
                            } else if (strArray[0].EndsWith(".pan.speed")) {
                                int n = 0;
                                // The TryParse result is ignored for all pan speed keys, so a
                                // non-numeric value stores 0 rather than leaving the property
                                // unchanged.
                                int.TryParse(strArray[1], out n);
                                retControlCameraParam.PanSpeed = n;
                            } else if (strArray[0].EndsWith(".pan.speed.pos")) {
                                int n = 0;
                                int.TryParse(strArray[1], out n);
                                retControlCameraParam.PanSpeedPosition = n;
                            } else if (strArray[0].EndsWith(".pan.speed.ratio.pos")) {
                                int n = 0;
                                int.TryParse(strArray[1], out n);
                                retControlCameraParam.PanSpeedPositionProportionalToAngle = n;
                            } else if (strArray[0].EndsWith(".pan.speed.dir")) {
                                int n = 0;
                                int.TryParse(strArray[1], out n);
                                retControlCameraParam.PanSpeedDirection = n;
                            } else if (strArray[0].EndsWith(".pan.speed.ratio.dir")) {
                                int n = 0;
                                int.TryParse(strArray[1], out n);
                                retControlCameraParam.PanSpeedDirectionProportionalToAngle = n;
                            } else if (strArray[0].EndsWith(".tilt")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retControlCameraParam.ResultTilt = n;
                                } else {
                                    retControlCameraParam.ResultTiltString = strArray[1];
                                }
                            } else if (strArray[0].EndsWith(".tilt.speed")) {
                                // The tilt and zoom speed keys, apart from the tilt direction
                                // ratio, use int.Parse, so a non-numeric value throws and the
                                // request ends with an error.
                                retControlCameraParam.TiltSpeed = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".tilt.speed.pos")) {
                                retControlCameraParam.TiltSpeedPosition = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".tilt.speed.ratio.pos")) {
                                retControlCameraParam.TiltSpeedPositionProportionalToAngle = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".tilt.speed.dir")) {
                                retControlCameraParam.TiltSpeedDirection = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".tilt.speed.ratio.dir")) {
                                int n = 0;
                                int.TryParse(strArray[1], out n);
                                retControlCameraParam.TiltSpeedDirectionProportionalToAngle = n;
                            } else if (strArray[0].EndsWith(".zoom")) {
                                int n = 0;
                                if (int.TryParse(strArray[1], out n)) {
                                    retControlCameraParam.ResultZoom = n;
                                } else {
                                    retControlCameraParam.ResultZoomString = strArray[1];
                                }
                            } else if (strArray[0].EndsWith(".zoom.speed")) {
                                retControlCameraParam.ZoomSpeed = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".zoom.speed.pos")) {
                                retControlCameraParam.ZoomSpeedPosition = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".zoom.speed.dir")) {
                                retControlCameraParam.ZoomSpeedDirection = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".dn")) {
                                try {
                                    retControlCameraParam.DayNight = (ControlCameraParameter.OnOff)Enum.Parse(typeof(ControlCameraParameter.OnOff), strArray[1], true);
                                } catch {
                                    retControlCameraParam.DayNight = ControlCameraParameter.OnOff.on;
                                }
                            } else if (strArray[0].EndsWith(".dn.mode")) {
                                try {
                                    retControlCameraParam.DayNightChange = (ControlCameraParameter.DayNightChangeMode)Enum.Parse(typeof(ControlCameraParameter.DayNightChangeMode), strArray[1], true);
                                } catch {
                                    retControlCameraParam.DayNightChange = ControlCameraParameter.DayNightChangeMode.manual;
                                }
                            } else if (strArray[0].EndsWith(".nr")) {
                                // Like the day/night branch, these three image settings use
                                // int.Parse and throw on a non-numeric value.
                                retControlCameraParam.NoiseReduction = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".ac")) {
                                retControlCameraParam.ApertureCompensation = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".saturation")) {
                                retControlCameraParam.Saturation = int.Parse(strArray[1]);
                            } else if (strArray[0].EndsWith(".view.restriction")) {
                                try {
                                    retControlCameraParam.ViewRestriction = (ControlCameraParameter.OnOff)Enum.Parse(typeof(ControlCameraParameter.OnOff), strArray[1], true);
                                } catch {
                                    retControlCameraParam.ViewRestriction = ControlCameraParameter.OnOff.on;
                                }
                            } else if (strArray[0].StartsWith("o.")) {
                                retControlCameraParam.OutputDeviceNumber = int.Parse(strArray[0].Remove(0, "o.".Length));
                                try {
                                    retControlCameraParam.OutputDeviceControl = (ControlCameraParameter.OnOff)Enum.Parse(typeof(ControlCameraParameter.OnOff), strArray[1], true);
                                } catch {
                                    retControlCameraParam.OutputDeviceControl = ControlCameraParameter.OnOff.on;
                                }
                            }
                            // Until a camera number is found, every line, recognised or not, tries
                            // to take it from its key: "c.2.pan==100" splits into c, 2 and pan and
                            // sets CameraNumber to 2. The bare key "c" has one segment and is
                            // skipped here. Once a non-zero number is set, later lines do not
                            // change it.
                            if (retControlCameraParam.CameraNumber == 0) {
                                string[] str = strArray[0].Split('.');
                                if ((str.Length >= 2) && (str[0].CompareTo("c") == 0)) {
                                    retControlCameraParam.CameraNumber = int.Parse(str[1]);
                                }
                            }
                        }// end of else of "昼夜切替カメラ制御CGIからの場合"
                    }// end of while

                        // If the reply held both kinds of keys, the ordinary control result wins
                        // and the day/night values are dropped. This step also runs after a cancel
                        // break, but the completion handler checks Cancelled before it looks at
                        // the result.
                        if (retControlCameraParam != null) {
                            args.Result = retControlCameraParam;
                        } else if (retOperateDNCCParam != null) {
                            args.Result = retOperateDNCCParam;
                        }
                } else {
                    throw new System.Net.WebException("control.cgi connect error");
                }
            } catch {
                // A failure while a cancel is pending is reported as a cancellation. Any other
                // failure is rethrown, so the worker passes it to the completion handler as
                // args.Error.
                if (myWorker.CancellationPending) {
                    args.Cancel = true;
                } else {
                    throw;
                }
            } finally {
                // The connection is closed on every path: success, cancel, parse failure or a
                // failed Connect.
                Disconnect();
            }
        }

		//an event of control camera completed(asynchronous)
		private void ControlCameraWorkerCompleted(object sender, RunWorkerCompletedEventArgs args) {
            // Runs after the worker finishes, on the thread that started it when that thread has a
            // synchronization context, as a WPF UI thread does. Exactly one outcome is reported,
            // checked in this order: cancel, then error, then result. The callbacks are plain
            // delegate fields, so each one is invoked only if something has been assigned to it.
            if (args.Cancelled) {
                if (this.Cancelled != null) {
                    this.Cancelled();
                }
            } else if (args.Error != null) {
                if (this.Except != null) {
                    this.Except(args.Error);
                }
            } else {
                // A null result, from a reply with no usable lines, raises
                // nothing. The day/night test is nested inside this one and tried first. A
                // day/night result therefore reaches OperateDayNightCameraControlCompleted only
                // when it is also a ControlCameraParameter, and it then never reaches
                // ControlCameraCompleted.
                if (args.Result as ControlCameraParameter != null) {
                    if (args.Result as OperateDayNightCameraControlParameter != null) {
                        if (this.OperateDayNightCameraControlCompleted != null) {
                            this.OperateDayNightCameraControlCompleted((OperateDayNightCameraControlParameter)args.Result);
                        }
                    } else {
                        if (this.ControlCameraCompleted != null) {
                            this.ControlCameraCompleted((ControlCameraParameter)args.Result);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// control camera 
		/// </summary>
		/// <param name="controlCameraParam">camera control CGI setting</param>
		public bool DoControlCameraSync(ControlCameraParameter controlCameraParam) {
			// Delegates to the two-argument form with no request settings, so default
			// RequestSettings are used.
			return DoControlCameraSync(controlCameraParam, null);
		}

		/// <summary>
		/// control camera 
		/// </summary>
		/// <param name="controlCameraParam">camera control CGI setting</param>
		/// <param name="requestSetting">HTTP request setting</param>
		public bool DoControlCameraSync(ControlCameraParameter controlCameraParam, RequestSettings requestSetting) {
			// A null parameter returns false without connecting.
			if (controlCameraParam == null) {
				return false;
			}

			try{
				// The reply is read in full and thrown away; nothing in it is parsed or returned.
				if (Connect(GetCommandString(controlCameraParam), 
					(requestSetting == null) ? new RequestSettings() : requestSetting)) {
					ReadAll();
				} else {
					return false;
				}
			} catch {
                // Any exception from building the command, connecting or reading becomes false;
                // the finally block still disconnects first.
                return false;
            } finally {
				Disconnect();
			}

            // True is returned when the command was sent and nothing threw.
            return true;
		}
        #endregion

        #region private
        /// <summary>
        /// build the camera control CGI command string
        /// </summary>
        private string GetCommandString(object param){
			// Every request starts with this fixed prefix and path. Parameters follow the '?' and
			// are joined by '&'.
			string strCommand = "-wvhttp-01-" + "/control.cgi?";

			// Tracks whether any parameter has been written yet, so that '&' goes only between
			// parameters and never right after the '?'.
			bool isFirst = true;

			// Only ControlCameraParameter objects add parameters; any other object, or null,
			// yields just the prefix and path. The day/night type is tested first, so it gets its
			// own, much shorter query.
			if (param is ControlCameraParameter) {
				if (param is OperateDayNightCameraControlParameter) {
					OperateDayNightCameraControlParameter paramOpeDNCC = (OperateDayNightCameraControlParameter)param;
					// The session ID, when present, always comes first in the query.
					if (!string.IsNullOrEmpty(paramOpeDNCC.SessionID)) {
						strCommand += "s=" + paramOpeDNCC.SessionID;
						isFirst = false;
					}
					if (paramOpeDNCC != null) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						// A day/night request sends only the session and one "daynight.N=Command"
						// pair; ParamNum 2 with Command save1 gives "daynight.2=save1". The
						// object's exposure, gain and other properties are not sent.
						strCommand += "daynight." + paramOpeDNCC.ParamNum.ToString()
							+ "=" + paramOpeDNCC.Command.ToString();
					}
				} else {
					ControlCameraParameter paramCCC = (ControlCameraParameter)param;
					if (!string.IsNullOrEmpty(paramCCC.SessionID)) {
						strCommand += "s=" + paramCCC.SessionID;
						isFirst = false;
					}
					// Each block below adds one parameter only when its property differs from its
					// "not set" marker. The markers are 0 or below for the camera number, a
					// negative value for most counts, -1 for speeds and image settings, and none
					// for enums. Example: ChangeCameraNumber 1, Exposure auto and everything else
					// unset gives "-wvhttp-01-/control.cgi?c=1&exp=auto".
					if (paramCCC.ChangeCameraNumber > 0) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "c=" + paramCCC.ChangeCameraNumber.ToString();
					}
					// Priority 0 is a real value and is sent; only negative values are left out.
					if (paramCCC.Priority >= 0) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "s.priority=" + paramCCC.Priority.ToString();
					}
					// Enum settings are sent by member name through ToString, which are the same
					// names the reply parser reads back case-insensitively.
					if (paramCCC.Exposure != ControlCameraParameter.ExposureMode.none) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "exp=" + paramCCC.Exposure.ToString();
					}
					// Auto shutter, manual shutter, iris, gain, shade parameter and focus value
					// also treat 0 as a real value and skip only negatives.
					if (paramCCC.AEAutoSS >= 0) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "ae.autoss=" + paramCCC.AEAutoSS.ToString();
					}
					if (paramCCC.AESS >= 0) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "ae.shutter=" + paramCCC.AESS.ToString();
					}
					// Brightness uses int.MinValue as its "not set" marker, so zero and negative
					// brightness values are still sent.
					if (paramCCC.AEBrightness != int.MinValue) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "ae.brightness=" + paramCCC.AEBrightness.ToString();
					}
					if (paramCCC.AEPhotometry != ControlCameraParameter.PhotometryMode.none) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "ae.photometry=" + paramCCC.AEPhotometry.ToString();
					}
					if (paramCCC.MESS >= 0) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "me.shutter=" + paramCCC.MESS.ToString();
					}
					if (paramCCC.MEIris >= 0) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "me.iris=" + paramCCC.MEIris.ToString();
					}
					if (paramCCC.MEGain >= 0) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "me.gain=" + paramCCC.MEGain.ToString();
					}
					if (paramCCC.WhiteBlance != ControlCameraParameter.WhiteBalanceMode.none) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "wb=" + paramCCC.WhiteBlance.ToString();
					}
					// Both gains must be set for either to be sent. They are joined as "R-B", so
					// 10 and 20 give "wb.value=10-20".
					if ((paramCCC.WhiteBlanceRGain >= 0) && (paramCCC.WhiteBlanceBGain >= 0)) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "wb.value=" + paramCCC.WhiteBlanceRGain.ToString()
							+ "-" + paramCCC.WhiteBlanceBGain.ToString();
					}
					if (paramCCC.Shade != ControlCameraParameter.ShadeCorrectionMode.none) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "shade=" + paramCCC.Shade.ToString();
					}
					if (paramCCC.ShadeParam >= 0) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "shade.param=" + paramCCC.ShadeParam.ToString();
					}
					if (paramCCC.Focus != ControlCameraParameter.FocusMode.none) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "focus=" + paramCCC.Focus.ToString();
					}
					if (paramCCC.FocusValue >= 0) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "focus.value=" + paramCCC.FocusValue.ToString();
					}
					// Pan, tilt and zoom are strings and are appended as given. When WNumber is
					// above 0, the key gets a "w.N." prefix, so WNumber 2 and Pan "1000" give
					// "w.2.pan=1000".
					if (!string.IsNullOrEmpty(paramCCC.Pan)) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						if (paramCCC.WNumber > 0) {
							strCommand += "w." + paramCCC.WNumber.ToString() + ".";
						}
						strCommand += "pan=" + paramCCC.Pan;
					}
					// Speed values use -1 alone as "not set", so any other negative number is
					// still sent.
					if (paramCCC.PanSpeed != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "pan.speed=" + paramCCC.PanSpeed.ToString();
					}
					if (paramCCC.PanSpeedPosition != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "pan.speed.pos=" + paramCCC.PanSpeedPosition.ToString();
					}
					// ConcatenateCommandParameter handles the separator the same way as the inline
					// blocks. isFirst must still be cleared here, because the helper gets the flag
					// by value and cannot change it.
					if (paramCCC.PanSpeedPositionProportionalToAngle != -1) {
						strCommand = ConcatenateCommandParameter(strCommand
							, "pan.speed.ratio.pos=" + paramCCC.PanSpeedPositionProportionalToAngle.ToString()
							, isFirst);
						isFirst = false;
					}
					if (paramCCC.PanSpeedDirection != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "pan.speed.dir=" + paramCCC.PanSpeedDirection.ToString();
					}
					if (paramCCC.PanSpeedDirectionProportionalToAngle != -1) {
						strCommand = ConcatenateCommandParameter(strCommand
							, "pan.speed.ratio.dir=" + paramCCC.PanSpeedDirectionProportionalToAngle.ToString()
							, isFirst);
						isFirst = false;
					}
					if (!string.IsNullOrEmpty(paramCCC.Tilt)) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						if (paramCCC.WNumber > 0) {
							strCommand += "w." + paramCCC.WNumber.ToString() + ".";
						}
						strCommand += "tilt=" + paramCCC.Tilt;
					}
					if (paramCCC.TiltSpeed != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "tilt.speed=" + paramCCC.TiltSpeed.ToString();
					}
					if (paramCCC.TiltSpeedPosition != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "tilt.speed.pos=" + paramCCC.TiltSpeedPosition.ToString();
					}
					if (paramCCC.TiltSpeedPositionProportionalToAngle != -1) {
						strCommand = ConcatenateCommandParameter(strCommand
							, "tilt.speed.ratio.pos=" + paramCCC.TiltSpeedPositionProportionalToAngle.ToString()
							, isFirst);
						isFirst = false;
					}
					if (paramCCC.TiltSpeedDirection != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "tilt.speed.dir=" + paramCCC.TiltSpeedDirection.ToString();
					}
					if (paramCCC.TiltSpeedDirectionProportionalToAngle != -1) {
						strCommand = ConcatenateCommandParameter(strCommand
							, "tilt.speed.ratio.dir=" + paramCCC.TiltSpeedDirectionProportionalToAngle.ToString()
							, isFirst);
						isFirst = false;
					}
					if (!string.IsNullOrEmpty(paramCCC.Zoom)) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						if (paramCCC.WNumber > 0) {
							strCommand += "w." + paramCCC.WNumber.ToString() + ".";
						}
						strCommand += "zoom=" + paramCCC.Zoom;
					}
					if (paramCCC.ZoomSpeed != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "zoom.speed=" + paramCCC.ZoomSpeed.ToString();
					}
					if (paramCCC.ZoomSpeedPosition != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "zoom.speed.pos=" + paramCCC.ZoomSpeedPosition.ToString();
					}
					if (paramCCC.ZoomSpeedDirection != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "zoom.speed.dir=" + paramCCC.ZoomSpeedDirection.ToString();
					}
					if (paramCCC.DayNight != ControlCameraParameter.OnOff.none) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "dn=" + paramCCC.DayNight.ToString();
					}
					if (paramCCC.DayNightChange != ControlCameraParameter.DayNightChangeMode.none) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "dn.mode=" + paramCCC.DayNightChange.ToString();
					}
					// Noise reduction, aperture compensation and saturation also use -1 alone as
					// "not set".
					if (paramCCC.NoiseReduction != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "nr=" + paramCCC.NoiseReduction.ToString();
					}
					if (paramCCC.ApertureCompensation != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "ac=" + paramCCC.ApertureCompensation.ToString();
					}
					if (paramCCC.Saturation != -1) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "saturation=" + paramCCC.Saturation.ToString();
					}
					if (paramCCC.ViewRestriction != ControlCameraParameter.OnOff.none) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "view.restriction=" + paramCCC.ViewRestriction.ToString();
					}
					// An output is switched only when both a state and a device number above 0 are
					// given; device 2 set to on gives "o.2=on".
					if ((paramCCC.OutputDeviceControl != ControlCameraParameter.OnOff.none)
						&& (paramCCC.OutputDeviceNumber > 0)) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += string.Format("o.{0}={1}"
							, paramCCC.OutputDeviceNumber, paramCCC.OutputDeviceControl.ToString());
					}
					// r.meta and r.restart are sent only for values above 0, so 0 and negatives
					// both mean "not set".
					if (paramCCC.RMeta > 0) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "r.meta=" + paramCCC.RMeta.ToString();
					}
					if (paramCCC.RRestart > 0) {
						if (!isFirst) {
							strCommand += "&";
						}
						isFirst = false;
						strCommand += "r.restart=" + paramCCC.RRestart.ToString();
					}
					// The four speed-mode strings come last, after every numeric parameter, and
					// are sent only when not null or empty.
					if (!String.IsNullOrEmpty(paramCCC.PanSpeedModePosition)) {
						strCommand = ConcatenateCommandParameter(strCommand, "pan.speed.mode.pos=" + paramCCC.PanSpeedModePosition, isFirst);
						isFirst = false;
					}
					if (!String.IsNullOrEmpty(paramCCC.TiltSpeedModePosition)) {
						strCommand = ConcatenateCommandParameter(strCommand, "tilt.speed.mode.pos=" + paramCCC.TiltSpeedModePosition, isFirst);
						isFirst = false;
					}
					if (!String.IsNullOrEmpty(paramCCC.PanSpeedModeDirection)) {
						strCommand = ConcatenateCommandParameter(strCommand, "pan.speed.mode.dir=" + paramCCC.PanSpeedModeDirection, isFirst);
						isFirst = false;
					}
					if (!String.IsNullOrEmpty(paramCCC.TiltSpeedModeDirection)) {
						strCommand = ConcatenateCommandParameter(strCommand, "tilt.speed.mode.dir=" + paramCCC.TiltSpeedModeDirection, isFirst);
						isFirst = false;
					}
				}
			}

            // No trailing '&' is ever produced, because a separator is written only before a
            // parameter.
            return strCommand;
		}

        /// <summary>
        /// Returns command with parameter appended, with '&amp;' in front unless isFirst is true;
        /// ("x?a=1", "b=2", false) gives "x?a=1&amp;b=2". The caller keeps its own isFirst flag and
        /// must clear it afterwards.
        /// </summary>
        private string ConcatenateCommandParameter(string command, string parameter, bool isFirst) {
            StringBuilder sb = new StringBuilder(command);
            if (!isFirst) {
                sb.Append("&");
            }
            sb.Append(parameter);
            return sb.ToString();
        }
        #endregion
    }
}
