/*
 * Holds the parameters for a video stream request and has no logic of its own.
 */
namespace Selnevel.Common.NetWork.WVHttp
{
	/// <summary>
	/// VideoStreamのコマンド文字列作成用クラス
	/// </summary>
	public class VideoStreamParameter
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
		/// 画像形式
		/// </summary>
		public VideoType VidType
		{
			get;
			set;
		}

		/// <summary>
		/// 継続時間
		/// </summary>
		public int Duration
		{
			get;
			set;
		}

		/// <summary>
		/// ビデオストリーム変更用コマンド追加
		/// </summary>
		public VideoStreamInfoParameter VideoStreamInfoParam
		{
			get;
			set;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public VideoStreamParameter()
		{
			this.SessionID = string.Empty;
			this.VidType = null;
			// Duration starts at -1, and the session ID, video type and stream settings start
			// empty or null, all as unset values.
			this.Duration = -1;
			this.VideoStreamInfoParam = null;
		}
	}
}
