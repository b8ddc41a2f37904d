/*
 * Downloads a panorama image from the camera's panorama.cgi on a background worker and hands the
 * bytes to PanoramaImageCompleted. StartPanoramaImage refuses to start while an earlier download
 * runs or when no parameters are given. Otherwise it passes the parameters and optional request
 * settings to PanoramaImageWorker, which connects, reads the whole response and disconnects.
 * PanoramaImageWorkerCompleted then raises exactly one of Cancelled, Except or
 * PanoramaImageCompleted.
 */
using Selnevel.Common.Tools;
namespace Selnevel.Common.NetWork.WVHttp
{
	/// <summary>
	/// パノラマ画像取得クラス
	/// </summary>
	public class PanoramaImage : HttpProtocol
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="connectionData">接続データ</param>
		public PanoramaImage(ConnectionData connectionData) : base(connectionData)
		{
		}

		/// <summary>
		/// パノラマ画像取得
		/// </summary>
		/// <param name="panoramaParam">パノラマパラメータ</param>
		/// <returns>True=パノラマ画像取得実行、False=未実行</returns>
		public bool StartPanoramaImage(PanoramaImageParameter panoramaParam)
		{
			return StartPanoramaImage(panoramaParam, null);
		}

		/// <summary>
		/// パノラマ画像取得
		/// </summary>
		/// <param name="panoramaParam">パノラマパラメータ</param>
		/// <param name="requestSetting">要求設定</param>
		/// <returns>True=パノラマ画像取得実行、False=未実行</returns>
		public bool StartPanoramaImage(PanoramaImageParameter panoramaParam, RequestSettings requestSetting)
		{
			// パノラマ画像取得中はキャンセル
			if (this.backgroundWorker != null && this.backgroundWorker.IsBusy)
			{
				// Returns false instead of queuing, so only one download runs per instance.
				return false;
			}

			if (panoramaParam == null)
			{
				return false;
			}
			
			// パノラマ画像を非同期で開始
			this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.backgroundWorker.WorkerSupportsCancellation = true;
			this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.PanoramaImageWorker);
			this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.PanoramaImageWorkerCompleted);
			// The argument holds the parameters first and the settings second, matching the
			// unpacking in PanoramaImageWorker.
			this.backgroundWorker.RunWorkerAsync(new object[] { panoramaParam, requestSetting });
			return true;
		}

		/// <summary>
		/// パノラマ画像取得ワーカー
		/// </summary>
		/// <param name="sender">送信オブジェクト</param>
		/// <param name="args">引数</param>
		private void PanoramaImageWorker(object sender, System.ComponentModel.DoWorkEventArgs args)
		{
			// パラメータ取得
			object[] arg = args.Argument as object[];
			PanoramaImageParameter panoramaParam = arg[0] as PanoramaImageParameter;
			RequestSettings requestSetting = arg[1] as RequestSettings;
			// バックグラウンドワーカー取得
			System.ComponentModel.BackgroundWorker bgWorker = (System.ComponentModel.BackgroundWorker)sender;
			// If Connect returns false, nothing was sent, and that is an error. Errors count
			// as cancellation only when a cancel was requested;
			// otherwise they are rethrown into args.Error. The connection is closed on every path.
			try
			{
				// 接続先等の設定
				RequestSettings setting = requestSetting == null ? new RequestSettings() : requestSetting;

				// 接続
				if (this.Connect(this.GetCommandString(panoramaParam), setting))
				{
					// 画像取得
					args.Result = this.ReadAll();
				}
				else
				{
					throw new System.Net.WebException("panorama.cgi connect error");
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
		/// パノラマ画像取得ワーカー完了
		/// </summary>
		/// <param name="sender">送信オブジェクト</param>
		/// <param name="args">引数</param>
		private void PanoramaImageWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args)
		{
			// Checked in order: cancellation, then error, then success. A missing subscriber
			// simply drops that notification.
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
			else if (this.PanoramaImageCompleted != null)
			{
				// 完了通知
				this.PanoramaImageCompleted(args.Result as byte[]);
			}
		}


		/// <summary>
		/// コマンド文字列作成
		/// </summary>
		/// <param name="panoramaParam">パノラマパラメータ</param>
		private string GetCommandString(PanoramaImageParameter panoramaParam)
		{
			// panorama.cgi
			string ret = "-wvhttp-01-/panorama.cgi?";
			// Records whether a parameter has been written yet, so that '&' goes only between
			// parameters.
			bool commandFirst = true;
			if (panoramaParam != null)
			{
				if (string.IsNullOrEmpty(panoramaParam.SessionID) == false)
				{
					// session
					ret += "s=" + panoramaParam.SessionID;
					commandFirst = false;
				}
				// PanoramaNumber 0, the default, leaves out the panorama parameter.
				if (panoramaParam.PanoramaNumber > 0)
				{
					if (commandFirst == false)
					{
						ret += "&";
					}
					commandFirst = false;
					// panorama
					ret += "panorama=" + panoramaParam.PanoramaNumber.ToString();
				}
				if (panoramaParam.IsRandomSequence)
				{
					// seq
					if (commandFirst == false)
					{
						ret += "&";
					}
					commandFirst = false;
					// Example: session "abc", panorama 2 and the random sequence on give
					// "-wvhttp-01-/panorama.cgi?s=abc&panorama=2&seq=0.47..."; the random value
					// makes the URL differ on each call.
					ret += "seq=" + new System.Random().NextDouble().ToString();
				}
			}
			// With nothing set the string ends in '?'.
			return ret;
		}

		/// <summary>
		/// delegate
		/// </summary>
		/// <param name="panoramaImageData">パノラマ画像</param>
		public delegate void PanoramaImageCompletedDelegate(byte[] panoramaImageData);

		/// <summary>
		/// 取得完了通知
		/// </summary>
		public PanoramaImageCompletedDelegate PanoramaImageCompleted;
	}
}
