/*
 * Holds the parameters for VideoImage's image.cgi request. Each default (empty strings, null
 * objects, Cache none) makes the query builder leave that parameter out.
 */
namespace Selnevel.Common.NetWork.WVHttp
{
	/// <summary>
	/// VideoImageのコマンド文字列作成用クラス
	/// </summary>
	public class VideoImageParameter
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
		/// 水平FOV
		/// </summary>
		public string Pan
		{
			get;
			set;
		}

		/// <summary>
		/// 垂直FOV
		/// </summary>
		public string Tilt
		{
			get;
			set;
		}

		/// <summary>
		/// 倍率
		/// </summary>
		public string Zoom
		{
			get;
			set;
		}

		/// <summary>
		/// キャッシュ
		/// </summary>
		public OnOff Cache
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
		/// The query builder sends member names as text, so renaming on or off changes the request;
		/// none (-1) leaves cache out.
		/// </summary>
		public enum OnOff
		{
			on, off, none = -1,
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public VideoImageParameter()
		{
			this.SessionID = string.Empty;
			this.VidType = null;
			this.Pan = string.Empty;
			this.Tilt = string.Empty;
			this.Zoom = string.Empty;
			this.Cache = OnOff.none;
			this.VideoStreamInfoParam = null;
		}
	}
}
