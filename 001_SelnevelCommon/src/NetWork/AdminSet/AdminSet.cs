/*
 * Changes camera settings with one admin/-set- request built from an AdminSetParameter, either on
 * a BackgroundWorker or on the caller's thread. The background path packs the parameter and
 * settings into an object array, runs Connect and reads the whole reply on the worker. The
 * completion handler then reports success, failure or cancellation through AdminSetCompleted,
 * Except or Cancelled. The synchronous path makes the same request and returns false when it
 * threw or sent nothing. Both paths end with Disconnect.
 */
namespace Selnevel.Common.NetWork.AdminSet
{
	using System.ComponentModel;

	/// <summary>
	/// カメラパラメータ変更クラス
	/// </summary>
	public class AdminSet : HttpProtocol
	{
		/// <summary>
		/// AdminSet終了通知のdelegate
		/// </summary>
		/// <param name="param">通信成功したパラメータ</param>
		/// <param name="outputString">応答文字列</param>
		public delegate void AdminSetCompletedDelegate(AdminSetParameter param, string outputString);

		/// <summary>
		/// AdminSet終了通知用メソッド
		/// </summary>
		public AdminSetCompletedDelegate AdminSetCompleted;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="connectionData">接続情報</param>
		public AdminSet(ConnectionData connectionData)
			: base(connectionData)
		{
		}

		/// <summary>
		/// 非同期処理でカメラへAdminSetコマンドを送信し、カメラパラメータを変更する
		/// </summary>
		/// <param name="adminSetParam">パラメータ情報</param>
		/// <returns>開始成功true、通信中等はfalse</returns>
		/// <remarks>
		/// 1つのクラスにつき1つの通信のみ開始できる
		/// 通信終了判定はイベント内で行う。
		/// </remarks>
		public bool StartAdminSet(AdminSetParameter adminSetParam)
		{
			return this.StartAdminSet(adminSetParam, null);
		}

		/// <summary>
		/// 非同期処理でカメラへAdminSetコマンドを送信し、カメラパラメータを変更する
		/// </summary>
		/// <param name="adminSetParam">パラメータ情報</param>
		/// <param name="requestSetting">リクエスト設定</param>
		/// <returns>開始成功true、通信中等はfalse</returns>
		/// <remarks>
		/// 1つのクラスにつき1つの通信のみ開始できる
		/// 通信終了判定はイベント内で行う。		
		/// </remarks>
		public bool StartAdminSet(AdminSetParameter adminSetParam, RequestSettings requestSetting)
		{
			// Refuses to start while the previous worker is still busy. Each call creates a new
			// worker, and Cancel acts on the latest one.
			if (backgroundWorker != null && backgroundWorker.IsBusy)
			{
				return false;
			}
			if ( adminSetParam == null )
			{
				return false;
			}

			backgroundWorker = new BackgroundWorker();
			backgroundWorker.WorkerSupportsCancellation = true;
			backgroundWorker.DoWork += AdminSetWorker;
			backgroundWorker.RunWorkerCompleted += AdminSetWorkerCompleted;
			// The parameter and settings travel as a two-element array that AdminSetWorker unpacks
			// by position; null settings are passed on and replaced by defaults there.
			backgroundWorker.RunWorkerAsync(new object[] { adminSetParam, requestSetting });

			return true;
		}

		/// <summary>
		/// AdminSetCompletedイベント内容
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void AdminSetWorker(object sender, DoWorkEventArgs args)
		{
			object[] param = args.Argument as object[];
			AdminSetParameter adminSetParam = param[0] as AdminSetParameter;
			RequestSettings requestSettings = param[1] as RequestSettings;

			BackgroundWorker worker = (BackgroundWorker)sender;

			// Default RequestSettings are used when none were given; a Connect that returns false
			// sent nothing and is reported as an error.
			try
			{
				// カメラへの接続・要求実行
				if (this.Connect(this.GetCommandString(adminSetParam), requestSettings == null? new RequestSettings() : requestSettings))
				{
					// The whole reply is read before Disconnect in finally closes the stream;
					// Result pairs the parameter with that text.
					string outputString = this.ReadAllString();
					args.Result = new object[] { adminSetParam, outputString };
				}
				else
				{
					throw new System.Net.WebException("admin/-set- connect error");
				}
			}
			catch
			{
				// A failure while cancellation is pending is taken as the abort from Cancel and
				// swallowed. Any other failure escapes and reaches the completion handler as
				// args.Error.
				if (!worker.CancellationPending)
				{
					throw;
				}
			}
			finally
			{
				this.Disconnect();

				// The cancellation is flagged after Disconnect, so the handler reports
				// cancellation even if the request had already finished.
				if (worker.CancellationPending)
				{
					args.Cancel = true;
				}
			}
		}

		/// <summary>
		/// AdminSet終了通知内容
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void AdminSetWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
		{
			// Cancelled and Error are checked before Result, because reading Result throws when
			// either is set.
			if (args.Cancelled)
			{
				if (Cancelled != null)
				{
					// 中断
					Cancelled();
				}
			}
			else if (args.Error != null)
			{
				if (Except != null)
				{
					// 通信失敗
					Except(args.Error);
				}
			}
			else
			{
				// 通信成功
				if (this.AdminSetCompleted != null)
				{
					// A result that is not the two-element array is reported as (null, null).
					if(args.Result != null && args.Result is object[] && ((object[])args.Result).Length == 2)
					{
						object[] param = (object[])args.Result;

						this.AdminSetCompleted(param[0] as AdminSetParameter, param[1] as string);
					}
					else
					{
						// リザルトのパラメータが想定外
						this.AdminSetCompleted(null, null);
					}
				}
			}
		}

		/// <summary>
		/// AdminSetコマンドを用いたカメラのパラメータの同期的変更
		/// </summary>
		/// <param name="adminSetParam">AdminSet取得parameter</param>
		/// <returns>変更に成功したらtrue</returns>
		public bool DoAdminSetSync(AdminSetParameter adminSetParam)
		{
			return this.DoAdminSetSync(adminSetParam, null);
		}

		/// <summary>
		/// AdminSetコマンドを用いたカメラのパラメータの同期的変更
		/// </summary>
		/// <param name="adminSetParam">AdminSet取得parameter</param>
		/// <param name="requestSetting">リクエスト設定</param>
		/// <returns>変更に成功したらtrue</returns>
		public bool DoAdminSetSync(AdminSetParameter adminSetParam, RequestSettings requestSetting)
		{
			// A null parameter returns false without making a request.
			if ( adminSetParam == null )
			{
				return false;
			}

			try
			{
				// カメラへの接続・要求実行
				if (this.Connect(this.GetCommandString(adminSetParam), requestSetting == null? new RequestSettings() : requestSetting))
				{
					// The reply is read to its end but discarded; only the absence of an exception
					// decides the result.
					this.ReadAllString();
				}
				else
				{
					return false;
				}
			}
			catch
			{
				// Any failure returns false instead of throwing, including a sign-in method the
				// camera does not offer or a non-zero Livescope-Status.
				return false;
			}
			finally
			{
				this.Disconnect();
			}
			
			return true;
		}

		/// <summary>
		/// AdminSetコマンド文字列を組み立てる
		/// </summary>
		/// <param name="adminSetParam">パラメータ情報</param>
		/// <returns>組み立てられたコマンド文字列</returns>
		private string GetCommandString(AdminSetParameter adminSetParam)
		{
			// カメラコマンド作成
			string commandString = "admin/-set-?";

			// パラメータ判定用
			bool isFirstParam = true;

			// Each field is added only when set: Pt and Em from 0 up, Pa when non-zero, strings
			// when non-empty and URL-encoded, with '&' before every item but the first. E.g. Pt=0,
			// Pa=0, El="x y", Settings={"a=1"} gives "admin/-set-?pt=0&el=x%20y&a=1".
			if ( adminSetParam != null )
			{
				// 取得パラメータpt
				if (adminSetParam.Pt > -1)
				{
					commandString += "pt=" + adminSetParam.Pt.ToString();
					isFirstParam = false;
				}

				// 取得パラメータpa
				if (adminSetParam.Pa != 0)
				{
					if (!isFirstParam)
					{
						commandString += "&";
					}
					isFirstParam = false;
					commandString += "pa=" + adminSetParam.Pa.ToString();
				}

				// 取得パラメータel
				if (!string.IsNullOrEmpty(adminSetParam.El))
				{
					if (!isFirstParam)
					{
						commandString += "&";
					}
					isFirstParam = false;
					commandString += "el=" + System.Uri.EscapeDataString(adminSetParam.El);
				}

				// 取得パラメータtl
				if (!string.IsNullOrEmpty(adminSetParam.Tl))
				{
					if (!isFirstParam)
					{
						commandString += "&";
					}
					isFirstParam = false;
					commandString += "tl=" + System.Uri.EscapeDataString(adminSetParam.Tl);
				}

				// 取得パラメータid
				if (!string.IsNullOrEmpty(adminSetParam.Id))
				{
					if (!isFirstParam)
					{
						commandString += "&";
					}
					isFirstParam = false;
					commandString += "id=" + System.Uri.EscapeDataString(adminSetParam.Id);
				}

				// 取得パラメータem
				if (adminSetParam.Em > -1)
				{
					if (!isFirstParam)
					{
						commandString += "&";
					}
					isFirstParam = false;
					commandString += "em=" + adminSetParam.Em.ToString();
				}

				// 取得パラメータlg
				if (!string.IsNullOrEmpty(adminSetParam.Lg))
				{
					if (!isFirstParam)
					{
						commandString += "&";
					}
					isFirstParam = false;
					commandString += "lg=" + System.Uri.EscapeDataString(adminSetParam.Lg);
				}

				// 対象パラメータ群
				if (adminSetParam.Settings.Length > 0)
				{
					// Settings entries are appended as given, so each must already be a complete
					// name=value item with its value URL-encoded by the caller; with nothing set the
					// command ends at '?'.
					foreach (string set in adminSetParam.Settings)
					{
						if (!isFirstParam)
						{
							commandString += "&";
						}
						isFirstParam = false;
						commandString += set;
					}
				}
			}

			return commandString;
		}
	}
}
