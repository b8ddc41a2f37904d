/*
 * Bundles the HTTP options for one camera request, with defaults set in the constructor. Callers
 * pass an instance to the Start methods, and passing null makes the worker create a default one.
 * All options are plain settable properties, so an instance reused across requests carries changes
 * from one to the next, as when CameraInformation sets ReadTimeout to infinite for a stream.
 */
using System.Net.Cache;
using System;
namespace Selnevel.Common.NetWork
{
	/// <summary>
	/// リクエスト設定
	/// </summary>
	public class RequestSettings
	{
		/// <summary>
		/// メソッド認証種別
		/// </summary>
		public enum AuthenticMethodType
		{
			NotUse,	// 認証を試みない
			Unknown, // 認証を試みるが種別不明 通信にはBasicを使用
			Basic,	// Basic認証
			Digest	// Digest認証
		}

		/// <summary>
		/// メソッド種別
		/// </summary>
		public enum MethodType
		{
			GET,
			POST
		}

		public MethodType Method { get; set; }
		public RequestCacheLevel CacheLevel { get; set; }
		public int ConnectTimeout { get; set; }
		public int ReadTimeout { get; set; }
		public int WriteTimeout { get; set; }
		public bool KeepAlive { get; set; }
		public string UserAgent { get; set; }
		public string ContentType { get; set; }
		public byte[] ContentData { get; set; }
		public bool PreAuthenticate { get; set; }
		public DateTime IfModifiedSince { get; set; }
		public AuthenticMethodType AuthenticMethodForCamera { get; set; }
		public AuthenticMethodType AuthenticMethodForProxy { get; set; }
		
		/// <summary>
		/// デフォルトの接続タイムアウト値(msec)
		/// </summary>
		public const int DEFAULT_CONNECT_TIMEOUT = 30 * 1000;
		
		/// <summary>
		/// デフォルトの読み込みタイムアウト値(msec)
		/// </summary>
		public const int DEFAULT_READ_TIMEOUT = 20 * 1000;
		
		/// <summary>
		/// デフォルトの書き込みタイムアウト値(msec)
		/// </summary>
		public const int DEFAULT_WRITE_TIMEOUT = 20 * 1000;
		
		/// <summary>
		/// デフォルトのユーザーエージェント
		/// </summary>
		public const string DEFAULT_USERAGENT = "VB Administrator Tools";
		
		/// <summary>
		/// コンストラクタ 初期化
		/// </summary>
		public RequestSettings()
		{
			Method = MethodType.GET;
			CacheLevel = RequestCacheLevel.Default;
			// Timeouts are in milliseconds: 30000 for connecting, and 20000 each for reading and
			// writing.
			ConnectTimeout = DEFAULT_CONNECT_TIMEOUT;
			ReadTimeout = DEFAULT_READ_TIMEOUT;
			WriteTimeout = DEFAULT_WRITE_TIMEOUT;
			KeepAlive = true;
			UserAgent = DEFAULT_USERAGENT;
			ContentType = "text/plain";
			ContentData = null;
			PreAuthenticate = true;
			IfModifiedSince = DateTime.MinValue;
			// Authentication stays off for both the camera and the proxy until the caller chooses
			// a method.
			AuthenticMethodForCamera = AuthenticMethodType.NotUse;
			AuthenticMethodForProxy = AuthenticMethodType.NotUse;
		}
	}
}
