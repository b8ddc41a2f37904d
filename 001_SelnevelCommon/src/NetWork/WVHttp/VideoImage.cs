/*
 * Fetches single JPEG frames from the camera's image.cgi, either in the background through
 * StartVideoImage or synchronously through GetVideoImage. In the background path the worker reads
 * the bytes, copies them into an unmanaged CoTaskMem block and returns that pointer with the frame
 * number in a Response. The completed handler then either copies the block back into a byte array
 * and frees it, or hands the pointer itself to VideoImageCompletedPassedByPointer, or, with
 * neither delegate set, frees it. Both paths build the same query with GetCommandString and
 * always disconnect afterwards.
 */
using System.Runtime.InteropServices;
using Selnevel.Common.Tools;
namespace Selnevel.Common.NetWork.WVHttp
{
	/// <summary>
	/// JPEG静止画像配信クラス
	/// </summary>
	public class VideoImage : HttpProtocol
	{
		/// <summary>
		/// 型定義コールバック
		/// </summary>
		/// <param name="serialNumber">連番</param>
		/// <param name="jpegImageData">JPEG画像</param>
		public delegate void VideoImageCompletedDelegate(int serialNumber, byte[] jpegImageData);
		/// <summary>
		/// Receives the unmanaged block as it is. This code does not free a pointer passed this
		/// way, so the subscriber owns it and releases it with Marshal.FreeCoTaskMem.
		/// </summary>
		public delegate void VideoImageCompletedPassedByPointerDelegate(int serialNumber, System.IntPtr jpegImageData, int jpegDataSize);

		/// <summary>
		/// 取得完了通知
		/// </summary>
		public VideoImageCompletedDelegate VideoImageCompleted;
		/// <summary>
		/// When VideoImageCompleted is also set, only VideoImageCompleted is called and this
		/// delegate is skipped.
		/// </summary>
		public VideoImageCompletedPassedByPointerDelegate VideoImageCompletedPassedByPointer;

		/// <summary>
		/// 応答
		/// </summary>
		private class Response
		{
			/// <summary>
			/// Carries one frame from the worker thread to the completed handler: the frame number
			/// from the response header and the unmanaged copy of the frame's bytes.
			/// </summary>
			public int SerialNumber { get; set; }
			public System.IntPtr JpegImageData { get; set; }
			public int JpegDataSize { get; set; }

			public Response()
			{
				// -1, a zero pointer and -1 mark a response with no frame data, as when ReadAll
				// returned null.
				this.SerialNumber = -1;
				this.JpegImageData = new System.IntPtr();
				this.JpegDataSize = -1;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="connectionData">接続データ</param>
		public VideoImage(ConnectionData connectionData) : base(connectionData)
		{
		}

		/// <summary>
		/// JPEG静止画像配信
		/// </summary>
		/// <param name="videoParam">ビデオパラメータ</param>
		/// <returns>True=JPEG静止画像配信実行、False=未実行</returns>
		public bool StartVideoImage(VideoImageParameter videoParam)
		{
			return StartVideoImage(videoParam, null);
		}

		/// <summary>
		/// JPEG静止画像配信
		/// </summary>
		/// <param name="videoParam">ビデオパラメータ</param>
		/// <param name="requestSetting">要求設定</param>
		/// <returns>True=JPEG静止画像配信実行、False=未実行</returns>
		public bool StartVideoImage(VideoImageParameter videoParam, RequestSettings requestSetting)
		{
			// JPEG静止画像配信取得中はキャンセル
			if (this.backgroundWorker != null && this.backgroundWorker.IsBusy)
			{
				// Returns false instead of queuing while a request is running.
				return false;
			}

			if (videoParam == null)
			{
				return false;
			}

			// JPEG静止画像配信を非同期で開始
			this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.backgroundWorker.WorkerSupportsCancellation = true;
			this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.VideoImageWorker);
			this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.VideoImageWorkerCompleted);
			// The argument holds the parameters first and the settings second, matching the
			// unpacking in VideoImageWorker.
			this.backgroundWorker.RunWorkerAsync(new object[] { videoParam, requestSetting });
			return true;
		}

		/// <summary>
		/// JPEG静止画像配信ワーカー
		/// </summary>
		/// <param name="sender">送信オブジェクト</param>
		/// <param name="args">引数</param>
		private void VideoImageWorker(object sender, System.ComponentModel.DoWorkEventArgs args)
		{
			// パラメータ取得
			object[] arg = args.Argument as object[];
			VideoImageParameter videoParam = arg[0] as VideoImageParameter;
			RequestSettings requestSetting = arg[1] as RequestSettings;
			// バックグラウンドワーカー取得
			System.ComponentModel.BackgroundWorker bgWorker = (System.ComponentModel.BackgroundWorker)sender;
			// Each worker serves a single request: it detaches its own DoWork handler here, and
			// the completed handler detaches itself and disposes the worker.
			bgWorker.DoWork -= new System.ComponentModel.DoWorkEventHandler(this.VideoImageWorker);
			try
			{
				// 接続先等の設定
				RequestSettings setting = requestSetting == null ? new RequestSettings() : requestSetting;

				// 接続
				if (this.Connect(this.GetCommandString(videoParam), setting))
				{
					// シリアルナンバー受信
					Response response = new Response();
					// A missing header gives frame number -1. A non-numeric one makes int.Parse
					// throw, which reaches the caller through Except.
					string temp = this.GetResponseHeader("Livescope-Frame-Number");
					response.SerialNumber = string.IsNullOrEmpty(temp) ? -1 : int.Parse(temp);
					// 内部ヒープへJPEGデータ受信
					byte[] inBuffer = this.ReadAll();
					if (inBuffer != null)
					{
						// The element count times the size of one byte gives a block of
						// inBuffer.Length bytes. The block belongs to the Response until the
						// completed handler frees it or passes it on.
						response.JpegImageData = Marshal.AllocCoTaskMem(inBuffer.Length * Marshal.SizeOf(inBuffer[0]));
						response.JpegDataSize = inBuffer.Length;
						Marshal.Copy(inBuffer, 0, response.JpegImageData, inBuffer.Length);
						inBuffer = null;
					}
					// 受信データをresult.Dataへ格納
					args.Result = response;
				}
				else
				{
					throw new System.Net.WebException("image.cgi connect error");
				}
			}
			catch
			{
				// エラー
				if (bgWorker.CancellationPending)
				{
					// キャンセルが飛んできたのでキャンセル
					args.Cancel = true;
				}
				else
				{
					// フォワード
					throw;
				}
			}
			finally
			{
				// 切断
				this.Disconnect();
			}
		}

		/// <summary>
		/// JPEG静止画像配信ワーカー完了
		/// </summary>
		/// <param name="sender">送信オブジェクト</param>
		/// <param name="args">引数</param>
		private void VideoImageWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args)
		{
			System.ComponentModel.BackgroundWorker bgWorker = (System.ComponentModel.BackgroundWorker)sender;
			bgWorker.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(this.VideoImageWorkerCompleted);
			// Exactly one branch runs: cancellation, error, the byte-array delegate, the pointer
			// delegate or, with neither delegate set, freeing the frame's block. The two delegates
			// exclude each other, and the byte-array one takes precedence.
			if (args.Cancelled)
			{
				// キャンセル通知
				if (this.Cancelled != null)
				{
					this.Cancelled();
				}
			}
			else if (args.Error != null)
			{
				// 例外通知
				if (this.Except != null)
				{
					this.Except(args.Error);
				}
			}
			else if (this.VideoImageCompleted != null)
			{
				// 返信取得
				Response response = args.Result as Response;
				// 完了通知
				if (response != null)
				{
					byte[] image = null;
					// Example: a 2048-byte frame is copied into a new 2048-byte array, the
					// unmanaged block is freed and the pointer zeroed, and the subscriber then
					// gets the frame number with the array. Without data the subscriber gets a
					// null array.
					if (response.JpegImageData != System.IntPtr.Zero && response.JpegDataSize > 0)
					{
						// 配列へ戻す
						image = new byte[response.JpegDataSize];
						Marshal.Copy(response.JpegImageData, image, 0, response.JpegDataSize);
						// 内部ヒープ開放
						Marshal.FreeCoTaskMem(response.JpegImageData);
						response.JpegImageData = System.IntPtr.Zero;
					}
					this.VideoImageCompleted(response.SerialNumber, image);
				}
				else
				{
					// A null Result is reported as frame -1 with no image.
					this.VideoImageCompleted(-1, null);
				}
			}
			else if (this.VideoImageCompletedPassedByPointer != null)
			{
				// 返信取得
				Response response = args.Result as Response;

				// 完了通知
				if (response != null)
				{
					// The pointer is passed on without copying or freeing.
					this.VideoImageCompletedPassedByPointer(response.SerialNumber, response.JpegImageData, response.JpegDataSize);
				}
				else
				{
					// With no response the subscriber gets a zero pointer and size -1.
					this.VideoImageCompletedPassedByPointer(-1, System.IntPtr.Zero, -1);
				}
			}
			else if (args.Result is Response)
			{
				// No subscriber takes the frame, so its unmanaged block is freed here.
				Marshal.FreeCoTaskMem(((Response)args.Result).JpegImageData);
			}
			// Runs on every path, after the notifications.
			bgWorker.Dispose();
		}

		/// <summary>
		/// JPEG静止画像配信取得
		/// </summary>
		/// <param name="videoParam">ビデオパラメータ</param>
		/// <returns>JPEG静止画像配信</returns>
		public byte[] GetVideoImage(VideoImageParameter videoParam)
		{
			return GetVideoImage(videoParam, null);
		}

		/// <summary>
		/// JPEG静止画像配信取得
		/// </summary>
		/// <param name="videoParam">ビデオパラメータ</param>
		/// <param name="requestSetting">要求設定</param>
		/// <returns>JPEG静止画像配信</returns>
		public byte[] GetVideoImage(VideoImageParameter videoParam, RequestSettings requestSetting)
		{
			byte[] videoImage = null;

			if (videoParam == null)
			{
				return null;
			}

			// Synchronous counterpart that runs on the calling thread and returns the raw bytes
			// without the unmanaged copy. Any exception or a failed Connect yields null.
			try
			{
				// 接続先等の設定
				RequestSettings setting = requestSetting == null ? new RequestSettings() : requestSetting;

				// 接続
				if (this.Connect(this.GetCommandString(videoParam), setting))
				{
					// 画像取得
					videoImage = this.ReadAll();
				}
			}
			catch
			{
				// 例外 nullを返す
				return null;
			}
			finally
			{
				// 切断
				this.Disconnect();
			}
			return videoImage;
		}

		/// <summary>
		/// コマンド文字列作成
		/// </summary>
		/// <param name="videoParam">ビデオパラメータ</param>
		private string GetCommandString(VideoImageParameter videoParam)
		{
			// image.cgi
			string ret = "-wvhttp-01-/image.cgi?";
			// Records whether a parameter has been written yet, so that '&' goes only between
			// parameters.
			bool commandFirst = true;
			if (videoParam != null)
			{
				if (string.IsNullOrEmpty(videoParam.SessionID) == false)
				{
					// session
					ret += "s=" + videoParam.SessionID;
					commandFirst = false;
				}
				// The v parameter is written only when at least one of width, height, quality or
				// frame rate is positive; the type name is never sent on its own.
				if ((videoParam.VidType != null) &&
					(videoParam.VidType.Width > 0 || videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0))
				{
					if (commandFirst == false)
					{
						ret += "&";
					}
					commandFirst = false;
					// viewsize
					ret += "v=" + videoParam.VidType.Type;
					// Colons keep each field at its position even when earlier fields are empty.
					// With T as the type: width 640, height 480, quality 80 give "v=T:640x480:80";
					// only height 480 gives "v=T:x480"; only quality 50 gives "v=T::50"; only
					// frame rate 15 gives "v=T:::15".
					if (videoParam.VidType.Width > 0 || videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
					{
						ret += ":";
						if (videoParam.VidType.Width > 0)
						{
							ret += videoParam.VidType.Width.ToString();
						}
					}
					if (videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
					{
						if (videoParam.VidType.Height > 0)
						{
							ret += "x" + videoParam.VidType.Height.ToString();
						}
					}
					if (videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
					{
						ret += ":";
						if (videoParam.VidType.Q > 0)
						{
							ret += videoParam.VidType.Q.ToString();
						}
					}
					if (videoParam.VidType.FrameRate > 0)
					{
						ret += ":" + videoParam.VidType.FrameRate.ToString();
					}
				}
				if (videoParam.VideoStreamInfoParam != null)
				{
					// Example: stream 2 with frame rate 10 adds "w=2&w.2.frate=10"; a frame rate
					// of 0 or less adds only "w=2".
					if (videoParam.VideoStreamInfoParam.StreamNumber > -1)
					{
						if (commandFirst == false)
						{
							ret += "&";
						}
						commandFirst = false;
						// w.*パラメータ
						ret += "w=" + videoParam.VideoStreamInfoParam.StreamNumber;
						if (videoParam.VideoStreamInfoParam.FrameRate > 0)
						{
							ret += "&w." + videoParam.VideoStreamInfoParam.StreamNumber + ".frate=" + videoParam.VideoStreamInfoParam.FrameRate;
						}
					}
				}

				// Pan, tilt and zoom text is appended exactly as given, and an empty value leaves
				// the parameter out.
				if (string.IsNullOrEmpty(videoParam.Pan) == false)
				{
					if (commandFirst == false)
					{
						ret += "&";
					}
					commandFirst = false;
					// pan
					ret += "pan=" + videoParam.Pan;
				}
				if (string.IsNullOrEmpty(videoParam.Tilt) == false)
				{
					if (commandFirst == false)
					{
						ret += "&";
					}
					commandFirst = false;
					// tilt
					ret += "tilt=" + videoParam.Tilt;
				}
				if (string.IsNullOrEmpty(videoParam.Zoom) == false)
				{
					if (commandFirst == false)
					{
						ret += "&";
					}
					commandFirst = false;
					// zoom
					ret += "zoom=" + videoParam.Zoom;
				}
				// The enum member's name is what gets sent, so on gives "cache=on" and off gives
				// "cache=off".
				if (videoParam.Cache != VideoImageParameter.OnOff.none)
				{
					if (commandFirst == false)
					{
						ret += "&";
					}
					commandFirst = false;
					// cache
					ret += "cache=" + videoParam.Cache;
				}
			}
			// With nothing set the string keeps its trailing '?'.
			return ret;
		}
	}
}
