/*
 * Requests camera settings from the camera's info.cgi on a background worker and keeps the last
 * reply, so callers can look up single values and who holds each parameter right.
 * StartCameraInformation puts a copied RequestInfo and optional RequestSettings into the worker
 * argument. CameraInformationWorker builds the query with GetCommandString, connects, and then
 * reads either one reply or a multipart stream until cancelled. Both paths write into
 * lastContents, which GetLastCameraInformation and GetLastCameraInformationArray parse line by
 * line. CameraInformationWorkerCompleted reports completion, cancellation and errors, while stream
 * mode also raises the completion delegates from the worker thread for every part.
 */
using System.Windows;
using System.ComponentModel;
using System.Collections;
using System;
using Selnevel.Common.Tools;
namespace Selnevel.Common.NetWork.WVHttp
{
	/// <summary>
	/// カメラ情報設定クラス
	/// </summary>
	public class CameraInformation : HttpProtocol
	{
		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="connectionData">接続データ</param>
		public CameraInformation(ConnectionData connectionData) : base(connectionData)
		{
			// 内部変数準備
			this.lastContents = new Contents();
		}
		#endregion

		#region カメラ情報設定	
		/// <summary>
		/// カメラ情報設定
		/// </summary>
		/// <param name="sessionID">セッションID</param>
		/// <param name="item">設定するカメラ・データソースの設定情報</param>
		/// <param name="type">要求種別</param>
		/// <param name="timeout">タイムアウト ？？？秒</param>
		/// <returns>True=CameraInformation処理を実行、False=未実行</returns>
		public bool StartCameraInformation(string sessionID, string[] item, CameraInformationType type, int timeout)
		{
			return StartCameraInformation(sessionID, item, type, timeout, null);
		}


		/// <summary>
		/// カメラ情報設定
		/// </summary>
		/// <param name="sessionID">セッションID</param>
		/// <param name="item">設定するカメラ・データソースの設定情報</param>
		/// <param name="type">要求種別</param>
		/// <param name="timeout">タイムアウト ？？？秒</param>
		/// <param name="requestSetting">要求設定</param>
		/// <returns>True=CameraInformation処理を実行、False=未実行</returns>
		public bool StartCameraInformation(string sessionID, string[] item, CameraInformationType type, int timeout, RequestSettings requestSetting)
		{
			// Only one request runs per instance; while the worker is busy the call returns false
			// without queuing, so callers must cancel or wait before starting another.
			if (this.backgroundWorker != null && this.backgroundWorker.IsBusy)
			{
				return false;
			}
			this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.backgroundWorker.WorkerSupportsCancellation = true;
			this.backgroundWorker.DoWork += new DoWorkEventHandler(CameraInformationWorker);
			this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CameraInformationWorkerCompleted);
			// The worker argument is an object array holding the request info first and the
			// settings second, matching the unpacking in CameraInformationWorker.
			this.backgroundWorker.RunWorkerAsync(new object[] { new RequestInfo(sessionID, item, type, timeout), requestSetting });
			return true;
		}

		/// <summary>
		/// カメラ情報設定ワーカー
		/// </summary>
		/// <param name="sender">送信オブジェクト</param>
		/// <param name="args">引数</param>
		private void CameraInformationWorker(object sender, DoWorkEventArgs args)
		{
			// パラメータ取得
			object[] arg = args.Argument as object[];
			// A null requestSetting arrives here as null and is replaced with default settings
			// below.
			RequestInfo info = arg[0] as RequestInfo;
			RequestSettings setting = arg[1] as RequestSettings;
			// バックグラウンドワーカー取得
			BackgroundWorker bgWorker = (BackgroundWorker)sender;

			// A failure counts as cancellation only when CancellationPending is set; otherwise it
			// is rethrown so the completed handler sees it as args.Error. The finally block
			// disconnects on every exit path, including the early return on the closing boundary.
			try
			{
				// 接続先等の設定
				if (setting == null)
				{
					setting = new RequestSettings();
				}
				// A stream stays open between parts, so a finite read timeout would end it with an
				// error; this changes the caller's settings object in place when one was passed.
				if (info.Type == CameraInformationType.Stream)
				{
					// Streamの場合はReadTimeoutを無限に
					setting.ReadTimeout = System.Threading.Timeout.Infinite;
				}

				// 接続
				if (this.Connect(this.GetCommandString(info), setting))
				{
					//(bool)nullable = boolean型の変数に無効な値(null)を代入できる
					bool? firstBoundary = null;
					// Collects every raw line of the current part (boundary, headers, timestamp
					// line and body) for the raw-stream callback.
					ArrayList partLines = new ArrayList();
					if (info.Type == CameraInformationType.Stream)
					{
						// キャンセル待ち
						while (!bgWorker.CancellationPending)
						{
							// 送信データ長
							int sendDateLength = -1;

							// シーケンス1 --boundaryとヘッダ
							string line = string.Empty;
							// Reads header lines up to the blank line that ends them. A closing
							// boundary ends the worker normally, so the completed handler then
							// takes its success path.
							while (string.IsNullOrEmpty(line = this.ReadLine()) == false)
							{
								// 行取得
								partLines.Add(line);
								// バウンド判定
								if (line.StartsWith("--boundary--"))
								{
									return;
								}
								else if (line.StartsWith("--boundary"))
								{
									// Becomes true on the first boundary and false on every later
									// one, because only the first assignment sees HasValue as
									// false.
									firstBoundary = firstBoundary.HasValue == false;
									sendDateLength = -1;

									// SessionIDチェック
									bool haveSessionID = (this.lastContents.CanSpecifyOperator == false && string.IsNullOrEmpty(info.SessionID) == false);
									// From the second part on, and only when a session ID was
									// sent, ':=' values are treated as belonging to another
									// client; before that their owner stays Unknown.
									if (firstBoundary.Value == false && haveSessionID)
									{
										this.lastContents.CanSpecifyOperator = true;
									}
								}
								// 送信データ(ボディ)長
								else if (line.StartsWith("Content-Length: "))
								{
									// int.Parse throws on a malformed length, and that exception
									// reaches the catch below.
									sendDateLength = int.Parse(line.Replace("Content-Length: ", ""));
								}
							}

							// シーケンス2
							if (sendDateLength < 0)
							{
								// データ長不正
								throw new System.Net.WebException("info.cgi read error", System.Net.WebExceptionStatus.ReceiveFailure);
							}
							// The first body line carries the timestamp, and Content-Length counts
							// it together with the rest of the body.
							line = this.ReadLine(); // 行取得 末尾に\n
							partLines.Add(line);
							// Example: Content-Length 120 and the line "timestamp=1234567" (17
							// characters) leave 120 - (17 + 1) = 102 characters of body, where the
							// 1 counts the line's newline. A part whose first line is not a
							// timestamp is skipped.
							if (line.StartsWith("timestamp="))
							{
								// Timestampを保存
								this.lastContents.Timestamp = line.Substring("timestamp=".Length);
								// ボディデータ長
								int bodyLength = sendDateLength - (line.Length + "\n".Length);
								// 文字列読み込み
								partLines.Add(this.lastContents.Information = bodyLength > 0 ? this.ReadString(bodyLength) : string.Empty);
								// コールバック設定
								if (this.CameraInformationCompleted != null)
								{
									// Runs on the worker thread once per part, not on the UI
									// thread, so subscribers that touch WPF objects have to
									// marshal to the dispatcher.
									this.CameraInformationCompleted(this);
								}
								// コールバック設定
								if (partLines.Count > 0 && this.CameraInformationForRawStreamCompleted != null)
								{
									// Passes the whole part as one string, with its lines joined
									// by CR LF.
									this.CameraInformationForRawStreamCompleted(string.Join("\r\n", (string[])partLines.ToArray(typeof(string))));
								}

							}
							// Clearing here limits each raw callback to one part, including parts
							// that carried no timestamp.
							partLines.Clear();
						}
						// Leaving the loop means a cancellation was requested, so the result is
						// reported as cancelled and not as completed.
						args.Cancel = true;
					}
					else
					{
						// 一行読み込み
						string line = this.ReadLine();
						// Timestampを保存
						if (line.StartsWith("timestamp="))
						{
							// A one-shot reply is the timestamp line followed by the rest of the
							// body, which is read in full as the information text. A reply that
							// does not start with a timestamp leaves lastContents unchanged.
							this.lastContents.Timestamp = line.Substring("timestamp=".Length);
							this.lastContents.Information = this.ReadAllString();
						}
					}
				}
				else
				{
					throw new System.Net.WebException("info.cgi connect error");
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
		/// カメラ情報設定ワーカー完了
		/// </summary>
		/// <param name="sender">送信オブジェクト</param>
		/// <param name="args">引数</param>
		private void CameraInformationWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
		{
			// Exactly one notification is raised, checked in this order. In stream mode success comes
			// only after the closing boundary, so CameraInformationCompleted fires once more after
			// the per-part calls.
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
			else if (this.CameraInformationCompleted != null)
			{
				// 完了通知
				this.CameraInformationCompleted(this);
			}
		}
		#endregion

		/// <summary>
		/// コマンド文字列作成
		/// </summary>
		/// <param name="info">リクエスト情報</param>
		private string GetCommandString(RequestInfo info)
		{
			// info.cgi
			string ret = "-wvhttp-01-/info.cgi?";
			// With a null request the string keeps its trailing '?'.
			if (info != null)
			{
				// Example: session "abc", items {"a","b"}, Stream and timeout 30 give
				// "-wvhttp-01-/info.cgi?s=abc&item=a&item=b&type=stream&timeout=30". Each
				// parameter appends its own '&', and the last one is trimmed below.
				if (string.IsNullOrEmpty(info.SessionID) == false)
				{
					// sパラメータ
					ret += "s=" + info.SessionID;
					ret += "&";
				}
				if (info.Item != null && info.Item.Length > 0)
				{
					foreach (string parameter in info.Item)
					{
						// itemパラメータ
						ret += "item=" + parameter;
						ret += "&";
					}
				}
				if (info.Type == CameraInformationType.Stream)
				{
					// typeパラメータ
					ret += "type=stream";
					ret += "&";
				}

				// A negative timeout leaves the parameter out.
				if (info.Timeout >= 0)
				{
					// timeoutパラメータ
					ret += "timeout=" + info.Timeout.ToString();
					ret += "&";
				}

                // 最後の&を削る
				if (ret.EndsWith("?") || ret.EndsWith("&"))
				{
					// Drops the trailing '&', or the '?' when no parameter was added, which leaves
					// "-wvhttp-01-/info.cgi".
					ret = ret.Remove(ret.Length - 1);
				}
			}
			return ret;
		}

		/// <summary>
		/// delegate
		/// </summary>
		/// <param name="cameraInfo">カメラ情報</param>
		public delegate void InfoCompletedDelegate(CameraInformation cameraInfo);

		/// <summary>
		/// Timestampの値の取得
		/// </summary>
		/// <returns>Timestampの値(+-Infinityもあり得る)</returns>
		public double GetLastTimestampDouble()
		{
			double result = -1;
			// Parses the timestamp text stored by the last reply, using the current culture's
			// number format; no reply yet or text that does not parse gives -1.
			if (!double.TryParse(this.lastContents.Timestamp, out result))
			{
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// 最後に受信したカメラ情報取得
		/// </summary>
		/// <param name="parameter">パラメータ名</param>
		/// <param name="type">型情報</param>
		/// <param name="camOperator">パラメータ権</param>
		/// <returns>カメラ情報の値</returns>
		public object GetLastCameraInformation(string parameter, Type type, out CameraOperator camOperator)
		{
			// カメラ情報
			string[] contents = this.lastContents.Information.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
			// デフォルトではパラメータ権不明
			camOperator = CameraOperator.Unknown;

			// カメラ情報ループ
			foreach (string content in contents)
			{
				// Lines come from splitting the information on "\n" with empty lines dropped.
				// Matching is by prefix, so a longer name that starts with the requested one also
				// matches here. It is skipped below because the two characters after the prefix
				// are not "==" or ":=". The first line with an operator wins.
				if (content.StartsWith(parameter))
				{
					// パラメータ権/値チェック
					string eqCheck = content.Substring(parameter.Length, 2);
					string value = null;
					// "==" means this client holds the parameter right. ":=" means another client
					// holds it, but only once the stream has set CanSpecifyOperator.
					if (eqCheck.CompareTo("==") == 0)
					{
						// パラメータ権アリ
						camOperator = CameraOperator.Me;
						value = content.Substring(parameter.Length + "==".Length);
					}
					else if (eqCheck.CompareTo(":=") == 0)
					{
						if (this.lastContents.CanSpecifyOperator)
						{
							// パラメータ権ナシ
							camOperator = CameraOperator.AnotherClient;
						}
						else
						{
							// パラメータ権不明
							camOperator = CameraOperator.Unknown;
						}
						value = content.Substring(parameter.Length + ":=".Length);
					}

					// パラメータ発見
					if (value != null)
					{
						// A failed conversion also returns null, so null alone does not tell a
						// missing parameter from an unconvertible one.
						return ChangeTypeFromString(value, type);
					}
				}
			}

			contents = null;
			// Not found: camOperator stays Unknown.
			return null;
		}

		/// <summary>
		/// 配列戻しバージョン
		/// 最後に受信したカメラ情報取得
		/// </summary>
		/// <param name="parameters">パラメータ名</param>
		/// <param name="types">型情報</param>
		/// <param name="camOperators">パラメータ権配列　初期化不要</param>
		/// <returns>カメラ情報の値</returns>
		public object[] GetLastCameraInformationArray(string[] parameters, Type[] types, out CameraOperator[] camOperators)
		{
			// null check
			if (parameters == null || types == null || parameters.Length != types.Length)
			{
				// 引数が異常
				camOperators = null;
				// Null or mismatched arrays return null with camOperators also null, so callers
				// must check before indexing.
				return null;
			}

			// カメラ情報
			string[] contents = lastContents.Information.Split(new string[] {"\n"}, System.StringSplitOptions.RemoveEmptyEntries);
			// カメラ情報配列
			object[] ret = new object[parameters.Length];
			// Parameters that are never found stay null in the result and Unknown, the enum's
			// first value, in camOperators.
			camOperators = new CameraOperator[parameters.Length];

			// カメラ情報ループ
			foreach (string content in contents)
			{
				// Every line is tested against every name, so a name that appears on several lines
				// takes the value of the last one, whereas the single-value version stops at the
				// first.
				for (int i=0; i<parameters.Length; i++)
				{
					if (content.StartsWith(parameters[i]))
					{
						// パラメータ権/値チェック
						string eqCheck = content.Substring(parameters[i].Length, 2);
						string value = null;
						if (eqCheck.CompareTo("==") == 0)
						{
							// パラメータ権アリ
							camOperators[i] = CameraOperator.Me;
							value = content.Substring(parameters[i].Length + "==".Length);
						}
						else if (eqCheck.CompareTo(":=") == 0)
						{
							if (this.lastContents.CanSpecifyOperator)
							{
								// パラメータ権ナシ
								camOperators[i] = CameraOperator.AnotherClient;
							}
							else
							{
								// パラメータ権不明
								camOperators[i] = CameraOperator.Unknown;
							}
							value = content.Substring(parameters[i].Length + ":=".Length);
						}
						// パラメータ発見
						if (value != null)
						{
							ret[i] = ChangeTypeFromString(value, types[i]);
						}
					}
				}
			}
			contents = null;
			return ret;
		}


		/// <summary>
		/// 文字列を変数のタイプに変換
		/// </summary>
		/// <param name="str">文字列</param>
		/// <param name="type">型情報</param>
		private object ChangeTypeFromString(string str, Type type)
		{
			try
			{
				// Only the words enabled, on, disabled and off convert to bool; any other text
				// falls through to the final null.
				if (type.Equals(typeof(bool)))
				{
					switch (str) {
						case "enabled":
						case "on":
							return true;
						case "disabled":
						case "off":
							return false;
						default:
							break;
					}
				}
				else if (type.Equals(typeof(int[])))
				{
					string[] strs = str.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
					// "1,2,3" becomes {1,2,3} and "5" becomes {5}; an empty list ends as null.
					if (strs.Length > 0)
					{
						int[] retints = new int[strs.Length];
						for (int i = 0; i < strs.Length; i++)
						{
							retints[i] = int.Parse(strs[i]);
						}
						return retints;
					}
				}
				else if (type.Equals(typeof(Rect)))
				{
					// Example: "10:20:300:200" becomes Rect(10, 20, 300, 200). Any count other
					// than four parts gives null. A negative width or height makes the Rect
					// constructor throw, and the catch turns that into null.
					string[] strs = str.Split(new string[] { ":" }, System.StringSplitOptions.RemoveEmptyEntries);
					if (strs.Length == 4)
					{			
						double left = DoubleForVBAdminTools.Parse(strs[0]);
						double top = DoubleForVBAdminTools.Parse(strs[1]);
						double width = DoubleForVBAdminTools.Parse(strs[2]);
						double height = DoubleForVBAdminTools.Parse(strs[3]);

						return new Rect(left, top, width, height);
					}
				}
				else
				{
					// ParseがあればParseで、なければConvertで変換
					var mi = type.GetMethod("Parse", new Type[] { typeof(string) });
					// Types with a public static Parse(string), such as int or double, are parsed
					// through reflection; others, such as string, go through Convert.ChangeType.
					// Exceptions thrown inside Parse come wrapped by Invoke but are still caught
					// below.
					if (mi != null)
					{
						return mi.Invoke(null, new object[] { str });
					}
					else
					{
						return Convert.ChangeType(str, type);
					}
				}
			}
			catch
			{
				// 例外はnullを返す
				return null;
			}
			return null;
		}

		/// <summary>
		/// 受信内容クラス
		/// </summary>
		private class Contents : ICloneable
		{
			/// <summary>
			/// Each reply replaces Timestamp and Information together. Once the stream sets
			/// CanSpecifyOperator to true, nothing in this class resets it.
			/// </summary>
			public string Timestamp { get; set; }
			public string Information { get; set; }
			public bool CanSpecifyOperator { get; set; }

			public Contents()
			{
				this.Timestamp = string.Empty;
				this.Information = string.Empty;
				this.CanSpecifyOperator = false;
			}
			public object Clone()
			{
				Contents content = new Contents();
				content.Timestamp = this.Timestamp;
				content.Information = this.Information;
				content.CanSpecifyOperator = this.CanSpecifyOperator;
				return content;
			}
		}
		
		/// <summary>
		/// 要求内容クラス
		/// </summary>
		private class RequestInfo
		{
			public string SessionID { get; set; }
			public string[] Item { get; set; }
			public CameraInformationType Type { get; set; }
			public int Timeout { get; set; }
			
			public RequestInfo(string sessionID, string[] item, CameraInformationType type, int timeout)
			{
				this.SessionID = sessionID == null ? null : string.Copy(sessionID);
				if (item == null)
				{
					this.Item = null;
				}
				else
				{
					// Copying the array keeps the worker's query fixed even if the caller edits or
					// reuses its array after StartCameraInformation returns.
					this.Item = new string[item.Length];
					item.CopyTo(this.Item, 0);
				}

				this.Type = type;
				this.Timeout = timeout;
			}
		}

		/// <summary>
		/// 要求種別
		/// </summary>
		public enum CameraInformationType
		{
			/// <summary>
			/// None sends no type parameter and reads a single reply. Stream adds type=stream and
			/// keeps reading parts until cancelled.
			/// </summary>
			None,		/// 指定なし
			Stream		/// ストリームで取得
		}

		/// <summary>
		/// カメラ情報データソース所有権フラグ
		/// </summary>
		public enum CameraOperator
		{
			/// <summary>
			/// Unknown is also the value given for parameters that were not found.
			/// </summary>
			Unknown,			/// 不明
			Me,					/// 自分
			AnotherClient		/// 自分ではない
		}

		/// <summary>
		/// delegate
		/// </summary>
		/// <param name="cameraInfo">カメラ情報データ</param>
		public delegate void InfoForRawStreamCompletedDelegate(string cameraInfo);

		/// <summary>
		/// 取得完了通知
		/// </summary>
		public InfoCompletedDelegate CameraInformationCompleted;
		
		/// <summary>
		/// 取得完了通知(Streamオプション利用時用)
		/// </summary>
		public InfoForRawStreamCompletedDelegate CameraInformationForRawStreamCompleted;

		/// <summary>
		/// 最後に取得したカメラ情報内容
		/// </summary>
		private Contents lastContents;
	}
}
