/*
 * Sends one HTTP or HTTPS request per connection to a camera and exposes the reply as a stream,
 * which subclasses read through the line, sized and whole-body read helpers. Connect builds the
 * request from the stored ConnectionData and a RequestSettings. On a 401 or 407 while the sign-in
 * method is still Unknown, it reads the challenge header, records Digest or Basic, reports the
 * choice through the change callbacks and connects again. Failed name lookups are also retried.
 * The request, response and stream fields are shared state that Disconnect and Cancel tear down
 * under one lock, so Connect must run before any read, and Disconnect should follow it.
 */
namespace Selnevel.Common.NetWork
{
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Cache;
	using System.Text;
	using System.Collections;
	using System.ComponentModel;

	/// <summary>
	/// HTTP通信クラス
	/// </summary>
	public class HttpProtocol
	{
		/// <summary>
		/// 認証方式変更デリゲート
		/// </summary>
		/// <param name="authenticMethod">認証方式</param>
		public delegate void AuthenticMethodChangedDelegate(RequestSettings.AuthenticMethodType authenticMethod);

		/// <summary>
		/// 通信キャンセルデリゲート
		/// </summary>
		public delegate void CancelDelegate();

		/// <summary>
		/// 例外発生デリゲート
		/// </summary>
		/// <param name="exception">例外</param>
		public delegate void ExceptionDelegate(System.Exception exception);

		/// <summary>
		/// 更新日時通知デリゲート
		/// </summary>
		/// <param name="lastModified">更新日時</param>
		public delegate void LastModifiedDelegate(DateTime lastModified);

		/// <summary>
		/// DNS解決リトライ回数
		/// </summary>
		private const int dnsRetryLimit = 3;

		/// <summary>
		/// 通信キャンセル時のデリゲートメソッド
		/// </summary>
		public CancelDelegate Cancelled;

		/// <summary>
		/// カメラ認証方式変更時のデリゲートメソッド
		/// </summary>
		public AuthenticMethodChangedDelegate CameraAuthenticMethodChanged;

		/// <summary>
		/// プロキシ認証方式変更時のデリゲートメソッド
		/// </summary>
		public AuthenticMethodChangedDelegate ProxyAuthenticMethodChanged;

		/// <summary>
		/// 例外発生時のデリゲートメソッド
		/// </summary>
		public ExceptionDelegate Except;

		/// <summary>
		/// 機器ファイルの更新日時通知デリゲートメソッド
		/// </summary>
		public LastModifiedDelegate LastModified;

		/// <summary>
		/// HTTPレスポンス
		/// </summary>
		protected HttpWebResponse httpWebResponse = null;

		/// <summary>
		/// 通信ストリーム
		/// </summary>
		private Stream responseStream = null;

		/// <summary>
		/// HTTPリクエスト
		/// </summary>
		private HttpWebRequest httpWebRequest;

		/// <summary>
		/// コネクション情報
		/// </summary>
		private ConnectionData connectionData = null;

		/// <summary>
		/// 通信スレッド
		/// </summary>
		protected BackgroundWorker backgroundWorker;

		/// <summary>
		/// DNS解決リトライ用カウント
		/// </summary>
		private int dnsRetryCount = 0;

		/// <summary>
		/// 排他用
		/// </summary>
		private object syncObject = new object();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="connectData">接続情報</param>
		public HttpProtocol(ConnectionData connectData)
		{
			connectionData = new ConnectionData(connectData);
		}

		/// <summary>
		/// デストラクタ
		/// </summary>
		~HttpProtocol()
		{
			// Releases any request, response or stream still held when the object is collected.
			this.Disconnect();
		}

		/// <summary>
		/// 通信開始
		/// </summary>
		/// <param name="command">カメラに対するコマンド</param>
		protected bool Connect(string command, RequestSettings reqSettingsData)
		{
			try
			{
				// Without connection data or settings no request is built and false is returned;
				// this is the only path on which Connect returns false.
				if (connectionData == null || reqSettingsData == null)
				{
					return false;
				}

				// プロトコル(HTTP or HTTPS)の選択
				string protocol = (connectionData.ConnectType == ConnectionData.ConnectionType.SSL) ? "https://" : "http://";

				// 接続先の準備
				httpWebRequest = (HttpWebRequest)WebRequest.Create(
									protocol + 
									connectionData.HostName + "/" + 
									command);

				httpWebRequest.Method = reqSettingsData.Method.ToString();

				// Timeout covers the wait in GetRequestStream and GetResponse; the read and write
				// timeouts of the reply stream are set separately once the reply has arrived.
				httpWebRequest.Timeout = reqSettingsData.ConnectTimeout;
				httpWebRequest.CachePolicy = new RequestCachePolicy(reqSettingsData.CacheLevel);
				httpWebRequest.KeepAlive = reqSettingsData.KeepAlive;
				httpWebRequest.UserAgent = reqSettingsData.UserAgent;
				httpWebRequest.PreAuthenticate = reqSettingsData.PreAuthenticate;

				// MinValue means "not set", so only a real date adds If-Modified-Since. A 304
				// reply then arrives as a ProtocolError WebException and, not being 401 or 407, is
				// rethrown by the catch below.
				if (reqSettingsData.IfModifiedSince != DateTime.MinValue)
				{
					httpWebRequest.IfModifiedSince = reqSettingsData.IfModifiedSince;
				}

				// Camera credentials are attached only when a user name exists and the method is
				// already known. With Unknown the first request goes out without them, and the 401
				// handling below learns the method and reconnects.
				if (!string.IsNullOrEmpty(connectionData.UserName) && reqSettingsData.AuthenticMethodForCamera != RequestSettings.AuthenticMethodType.Unknown)
				{
					// Digest gets a bare NetworkCredential, which the framework offers to whatever
					// scheme the camera asks for. Other methods go into a CredentialCache under
					// the exact request URI and the enum's name, e.g. "Basic", so they are sent
					// only for that scheme.
					if (reqSettingsData.AuthenticMethodForCamera == RequestSettings.AuthenticMethodType.Digest)
					{
						httpWebRequest.Credentials = new NetworkCredential(connectionData.UserName, connectionData.Password);
					}
					else
					{
						CredentialCache credCache = new CredentialCache();
						credCache.Add(new Uri(protocol + connectionData.HostName + "/" + command), reqSettingsData.AuthenticMethodForCamera.ToString(), new NetworkCredential(connectionData.UserName, connectionData.Password));
						httpWebRequest.Credentials = credCache;
					}
				}

				// Follows the same rule for the proxy: credentials are attached only with a proxy
				// user name and a known method.
				if (!string.IsNullOrEmpty(connectionData.ProxyUserName) && reqSettingsData.AuthenticMethodForProxy != RequestSettings.AuthenticMethodType.Unknown)
				{
					// プロキシあり

					if (reqSettingsData.AuthenticMethodForProxy == RequestSettings.AuthenticMethodType.Digest)
					{
						httpWebRequest.Proxy.Credentials = new NetworkCredential(connectionData.ProxyUserName, connectionData.ProxyPassword);
					}
					else
					{
						CredentialCache credCache = new CredentialCache();
						// For non-Digest proxy sign-in, the system proxy settings are asked which
						// proxy serves this URI. The request's proxy is then replaced by a
						// WebProxy at that address, whose cache holds the credentials under the
						// chosen scheme.
						Uri uri = WebRequest.GetSystemWebProxy().GetProxy(new Uri(protocol + connectionData.HostName + "/" + command));
						credCache.Add(uri, reqSettingsData.AuthenticMethodForProxy.ToString(), new NetworkCredential(connectionData.ProxyUserName, connectionData.ProxyPassword));
						httpWebRequest.Proxy = new WebProxy { Address = uri, Credentials = credCache };
					}
				}

				if (reqSettingsData.Method == RequestSettings.MethodType.POST)
				{
					// POSTメソッドの場合は通信データの設定
					httpWebRequest.ContentType = reqSettingsData.ContentType;
					// ContentLength must equal the bytes written below; with no ContentData the
					// POST goes out with an empty body of length 0.
					httpWebRequest.ContentLength = reqSettingsData.ContentData == null ? 0 : reqSettingsData.ContentData.Length;
					// Expect100Continue応答を待たずにbodyを送信する
					httpWebRequest.ServicePoint.Expect100Continue = false;

					if (reqSettingsData.ContentData != null)
					{
						// Postデータを書き込む場合

						Stream reqStream = null;

						try
						{
							reqStream = httpWebRequest.GetRequestStream();
							reqStream.Write(reqSettingsData.ContentData, 0, reqSettingsData.ContentData.Length);
						}
						catch
						{
							throw;
						}
						finally
						{
							// The request stream is closed even when writing fails, which
							// completes the body before GetResponse. The failure itself still
							// propagates to the outer catch.
							if (reqStream != null)
							{
								reqStream.Close();
							}
						}
					}
				}

				// カメラからの応答
				httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

				if (httpWebResponse.StatusCode == HttpStatusCode.OK)
				{
					// A 200 reply can still carry a non-zero Livescope-Status header. It is turned
					// into a WebException with status Success, which matches none of the retry
					// cases in the catch and so ends in Disconnect and a rethrow.
					string liveScopeStatus = httpWebResponse.GetResponseHeader("Livescope-Status");

					// eCamControlへの応答内容に異常がある場合
					if (!string.IsNullOrEmpty(liveScopeStatus) && liveScopeStatus != "0")
					{
						// レスポンスヘッダに異常な値が入った状態で返ってくる場合があるので、その時は例外として通信を終了する
						throw new WebException("Livescope-Status:" + liveScopeStatus, null, WebExceptionStatus.Success, httpWebResponse);
					}
				}

				// The reply's Last-Modified time is reported for every successful reply, before
				// its stream is opened.
				if (LastModified != null)
				{
					LastModified(httpWebResponse.LastModified);
				}

				// 応答内容のStream取得
				responseStream = httpWebResponse.GetResponseStream();
				responseStream.ReadTimeout = reqSettingsData.ReadTimeout;
				responseStream.WriteTimeout = reqSettingsData.WriteTimeout;
				dnsRetryCount = 0;
			}
			catch (Exception exception)
			{
				// Only a ProtocolError carrying a response can be a sign-in challenge. That
				// response is stored in httpWebResponse first because GetAuthenticMethod reads the
				// challenge header from this field.
				if (exception is WebException &&
					((WebException)exception).Status == WebExceptionStatus.ProtocolError &&
					((WebException)exception).Response != null)
				{
					// 認証エラー
					httpWebResponse = (HttpWebResponse)((WebException)exception).Response;

					// Detection runs only while the camera method is Unknown. The reconnect
					// carries the learned method, so a second 401 skips this branch and is thrown
					// to the caller instead of looping.
					if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized &&
						reqSettingsData.AuthenticMethodForCamera == RequestSettings.AuthenticMethodType.Unknown)
					{
						// カメラ認証

						RequestSettings.AuthenticMethodType authenticMethod = RequestSettings.AuthenticMethodType.Unknown;

						// If the header offers neither Digest nor Basic, this case falls through
						// to Disconnect and a rethrow.
						if (this.GetAuthenticMethod(true, ref authenticMethod))
						{
							reqSettingsData.AuthenticMethodForCamera = authenticMethod;

							// The failed response is closed before the callback and the new
							// attempt. The learned method stays written into reqSettingsData, so
							// the caller's settings object keeps it for later requests.
							this.Disconnect();

							if (CameraAuthenticMethodChanged != null)
							{
								CameraAuthenticMethodChanged(reqSettingsData.AuthenticMethodForCamera);
							}

							// Any exception from the second attempt propagates out of this catch.
							// On success its response and stream replace the failed ones and true
							// is returned.
							this.Connect(command, reqSettingsData);
							return true;
						}
					}
					else if (httpWebResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired &&
						reqSettingsData.AuthenticMethodForProxy == RequestSettings.AuthenticMethodType.Unknown)
					{
						// プロキシ認証

						RequestSettings.AuthenticMethodType authenticMethod = RequestSettings.AuthenticMethodType.Unknown;

						// Mirrors the camera case, using the Proxy-Authenticate header and the
						// proxy method.
						if (this.GetAuthenticMethod(false, ref authenticMethod))
						{
							reqSettingsData.AuthenticMethodForProxy = authenticMethod;

							this.Disconnect();

							if (ProxyAuthenticMethodChanged != null)
							{
								ProxyAuthenticMethodChanged(reqSettingsData.AuthenticMethodForProxy);
							}

							this.Connect(command, reqSettingsData);
							return true;
						}
					}
				}
				else if (exception is WebException && ((WebException)exception).Status == WebExceptionStatus.NameResolutionFailure)
				{
					// リトライ回数内であれば
					if (dnsRetryCount < dnsRetryLimit)
					{
						// リトライカウントアップと再接続
						dnsRetryCount++;
						// With a limit of 3, a host that never resolves is tried four times: the
						// count goes 0, 1, 2, 3 over three nested reconnects, then the fourth
						// failure resets it to 0 and is thrown. A successful connect also resets
						// it, so the next Connect call gets its full retries.
						Disconnect();
						Connect(command, reqSettingsData);
						return true;
					}
					else
					{
						// リトライカウントリセット
						dnsRetryCount = 0;
					}
				}

				// Every other failure closes whatever was opened and rethrows.
				this.Disconnect();
				throw exception;
			}

			return true;
		}

		/// <summary>
		/// 通信終了
		/// </summary>
		protected void Disconnect()
		{
			// Uses the same lock as Cancel, so a cancel from another thread and this teardown do
			// not close the same objects at once. Each field is nulled, so repeated calls do
			// nothing.
			lock (syncObject)
			{
				if (responseStream != null)
				{
					responseStream.Close();
					responseStream.Dispose();
					responseStream = null;
				}

				if (httpWebResponse != null)
				{
					httpWebResponse.Close();
					httpWebResponse = null;
				}

				if (httpWebRequest != null)
				{
					httpWebRequest.Abort();
					httpWebRequest = null;
				}
			}
		}

		/// <summary>
		/// 通信キャンセル
		/// </summary>
		public void Cancel()
		{
			// Acts only while a background operation runs. CancelAsync only sets a flag, so the
			// request, response and stream are also closed here; a worker blocked in GetResponse
			// or Read then fails, and the worker treats that failure as a cancellation.
			if (backgroundWorker != null && backgroundWorker.IsBusy)
			{
				backgroundWorker.CancelAsync();

				lock (syncObject)
				{
					if (httpWebRequest != null)
					{
						httpWebRequest.Abort();
						httpWebRequest = null;
					}

					if (httpWebResponse != null)
					{
						httpWebResponse.Close();
						httpWebResponse = null;
					}

					if (responseStream != null)
					{
						responseStream.Close();
						responseStream = null;
					}
				}
			}
		}

		/// <summary>
		/// 認証方式取得
		/// </summary>
		/// <param name="isCameraAuthentication">カメラ認証かどうか</param>
		/// <param name="authenticMethod">認証方式</param>
		/// <returns>取得に成功したらtrue</returns>
		private bool GetAuthenticMethod(bool isCameraAuthentication, ref RequestSettings.AuthenticMethodType authenticMethod)
		{
			// Reads the challenge from the response held in httpWebResponse, so it gives a result
			// only after the catch in Connect has stored the failed reply.
			string headerString = GetResponseHeader(isCameraAuthentication ? "WWW-Authenticate" : "Proxy-Authenticate");

			if (!string.IsNullOrEmpty(headerString))
			{
				string[] methodArray = headerString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

				// Two passes make Digest win over Basic whatever order the challenge lists them
				// in. Each comma-separated piece is tested by its leading text, trimmed and ignoring case,
				// e.g. "basic realm=x" gives Basic.
				foreach (string method in methodArray)
				{
					if (method.Trim().StartsWith(RequestSettings.AuthenticMethodType.Digest.ToString(), StringComparison.OrdinalIgnoreCase))
					{
						authenticMethod = RequestSettings.AuthenticMethodType.Digest;
						return true;
					}
				}
				foreach (string method in methodArray)
				{
					if (method.Trim().StartsWith(RequestSettings.AuthenticMethodType.Basic.ToString(), StringComparison.OrdinalIgnoreCase))
					{
						authenticMethod = RequestSettings.AuthenticMethodType.Basic;
						return true;
					}
				}
			}

			// Returning false leaves authenticMethod unchanged.
			return false;
		}

		/// <summary>
		/// 応答ヘッダの文字列取得
		/// </summary>
		/// <param name="headerName">応答ヘッダ名</param>
		/// <returns>取得できた文字列（取得不可の場合はEmpty）</returns>
		protected string GetResponseHeader(string headerName)
		{
			// Gives Empty when no response is held, e.g. after Disconnect.
			if (httpWebResponse != null)
			{
				return httpWebResponse.GetResponseHeader(headerName);
			}

			return string.Empty;
		}

		/// <summary>
		/// \nを区切りとして読出し
		/// </summary>
		/// <returns>読出した文字列（区分なしはEmpty）</returns>
		protected string ReadLine()
		{
			// Reads one byte at a time so nothing past the '\n' is taken from the stream, leaving
			// the rest for the next read. '\r' bytes are dropped and the '\n' itself is not kept.
			if (responseStream == null)
			{
				return string.Empty;
			}

			ArrayList data = new ArrayList();
			byte[] buffer = new byte[1];
			Encoding encodingObj = Encoding.GetEncoding("utf-8");

			// ストリーム書き込み
			while (responseStream.Read(buffer, 0, 1) != 0)
			{
				if ('\n' == buffer[0])
				{
					break;
				}

				if ('\r' != buffer[0])
				{
					data.Add(buffer[0]);
				}
			}

			// 必ず末尾に\nが付いている事を保証する。
			// ネットワーク死等で通信が切断された場合に発生
			if (buffer[0] != '\n')
			{
				// When the loop ended because the stream ran out, buffer holds the last byte read,
				// or 0 if none was read, so a '\n' is appended; an exhausted stream thus yields a
				// list holding only that '\n'.
				data.Add((byte)'\n');
			}

			// 実データが存在する場合は
			if (data.Count > 1 || (data.Count == 1 && buffer[0] == '\n'))
			{
				// Text is returned when bytes were gathered, a one-byte line included; the lone
				// appended '\n' of an empty read comes back as Empty.
				return encodingObj.GetString((byte[])data.ToArray(typeof(byte)));
			}

			return string.Empty;
		}

		/// <summary>
		/// 指定サイズ分文字列を読出し
		/// </summary>
		/// <param name="size">読出すバイト数</param>
		/// <returns>読出した文字列（負のサイズはEmpty）</returns>
		protected string ReadString(int size)
		{
			// Decodes up to size bytes as UTF-8, fewer if the stream ends first. A '\n' is added
			// when the last byte is not one, e.g. "ab" becomes "ab\n".
			if (size > 0)
			{
				byte[] data = this.ReadByte(size);
				Encoding encodingObj = Encoding.GetEncoding("utf-8");

				if (data != null)
				{
					// 終端に\nが付いていない場合はつける（ネットワーク通信の最後により得る問題への対処）
					if (data[data.Length - 1] != '\n')
					{
						Array.Resize(ref data, data.Length + 1);
						data[data.Length - 1] = (byte)'\n';
					}

					return encodingObj.GetString(data);
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// すべての文字列を読出し
		/// </summary>
		/// <returns>残りすべての文字列（終端まで読出した場合はEmpty）</returns>
		protected string ReadAllString()
		{
			// Decodes the rest of the stream the same way; null from ReadAll, meaning nothing was
			// left, gives Empty.
			byte[] data = this.ReadAll();
			Encoding encodingObj = Encoding.GetEncoding("utf-8");

			if (data != null)
			{
				// 終端に\nが付いていない場合はつける（ネットワーク通信の最後により得る問題への対処）
				if (data[data.Length - 1] != '\n')
				{
					Array.Resize(ref data, data.Length + 1);
					data[data.Length - 1] = (byte)'\n';
				}

				return encodingObj.GetString(data);
			}

			return string.Empty;
		}

		/// <summary>
		/// 指定サイズ分データを読出し
		/// </summary>
		/// <param name="size">読出すバイト数</param>
		/// <returns>読出したバイト配列（負のサイズまたは終端に到達した場合はnull）</returns>
		protected byte[] ReadByte(int size)
		{
			// Returns null when no stream is open.
			if (responseStream == null)
			{
				return null;
			}
			if (size <= 0)
			{
				return null;
			}

			// 戻り値用の配列
			byte[] retData = new byte[size];
			// readData is always sized to the bytes still wanted, so copying all of it at offset
			// recvSize ends exactly at the end of retData.
			byte[] readData = new byte[size];
			int recvSize = 0;
			int readSize = 0;

			Array.Clear(retData, 0, size);

			do
			{
				// recvSizeは受信した合計バイト数
				Array.Clear(readData, 0, size - recvSize);

				// readSizeはストリーム受信した時のバイト数
				readSize = responseStream.Read(readData, 0, size - recvSize);

				// readSizeを利用できない理由は、バッファが小さく、分割して受信
				// した場合にバグが発生するため。
				readData.CopyTo(retData, recvSize);
				recvSize += readSize;
				readData = new byte[size - recvSize];
			}
			while (readSize > 0 && recvSize < size);

			// Trims to the bytes actually received; e.g. size 1024 with 600 bytes and then end of
			// stream gives a 600-byte array.
			Array.Resize(ref retData, recvSize);

			// A stream already at its end gives null rather than an empty array, and ReadAll uses
			// that null as its stop signal.
			if (recvSize <= 0)
			{
				return null;
			}

			return retData;
		}

		/// <summary>
		/// すべてのデータを読出し
		/// </summary>
		/// <returns>読出したバイト配列（終端に到達した場合はnull）</returns>
		protected byte[] ReadAll()
		{
			// 戻り値用の配列
			byte[] retData = null;
			byte[] data = null;
			int index = 0;

			/// ストリームの残りをすべて読出す
			while ((data = ReadByte(1024)) != null)
			{
				// Grows the result by each chunk and copies it at index; 2500 remaining bytes
				// arrive as 1024, 1024 and 452. If the first call gives null, retData stays null.
				Array.Resize(ref retData, (retData == null ? 0 : retData.Length) + data.Length);
				data.CopyTo(retData, index);
				index += data.Length;
			}

			return retData;
		}
	}
}
