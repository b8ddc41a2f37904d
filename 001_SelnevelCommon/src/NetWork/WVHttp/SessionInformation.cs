/*
 * Holds one session's details and has no logic of its own. Numbers start at 0, strings start
 * empty, and the stream settings start null.
 */
namespace Selnevel.Common.NetWork.WVHttp
{
	/// <summary>
	/// セッション情報
	/// </summary>
	public class SessionInformation
	{
		/// <summary>
		/// セッションID
		/// </summary>
		public string SessionID
		{
			get;
			set;
		}

		/// <summary>
		/// ホスト
		/// </summary>
		public string Host
		{
			get;
			set;
		}

		/// <summary>
		/// 期限残り時間
		/// </summary>
		public int Duration
		{
			get;
			set;
		}

		/// <summary>
		/// 優先度
		/// </summary>
		public int Priority
		{
			get;
			set;
		}

		/// <summary>
		/// ビデオストリームの設定情報
		/// </summary>
		public VideoStreamInfoParameter VideoStreamInfoParam
		{
			get;
			set;
		}
		/// <summary>
		/// A public field, unlike the other members, and set at its declaration instead of in the
		/// constructor.
		/// </summary>
		public string VideoStream = string.Empty;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SessionInformation()
		{
			this.SessionID = string.Empty;
			this.Host = string.Empty;
			this.Duration = 0;
			this.Priority = 0;
			this.VideoStreamInfoParam = null;
		}
	}
}
