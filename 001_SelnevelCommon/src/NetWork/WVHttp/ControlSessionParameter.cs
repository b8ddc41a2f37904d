/*
 * Holds the settings for opening a session and has no behaviour of its own. The constructor starts
 * every field at an unset value: empty strings, -1, None or null.
 */
namespace Selnevel.Common.NetWork.WVHttp
{
	/// <summary>
	/// ControlSessionParamのコマンド文字列作成用クラス
	/// </summary>
	public class ControlSessionParameter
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
		/// 優先度
		/// </summary>
		public int Priority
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
		/// 画像タイプ
		/// </summary>
		public OpenType OpnType
		{
			get;
			set;
		}

		/// <summary>
		/// 画像タイプの文字列表記 "open.cgi?t="が先頭に入ってしまう場合は本プロパティを使うこと
		/// 大体OpenType::IDCの場合は"open.cgi?t=idc"と入っていしまうのであらかじめセットする用
		/// </summary>
		public string OpnTypeString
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
		/// open.cgiの引数のtのタイプ
		/// </summary>
		public enum OpenType
		{
			/// <summary>
			/// None is the default and the only member that stands for no open type.
			/// </summary>
			None,
			Panorama,
			Admin,
			Mask,
			Preset,
			MD,
			IDC
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ControlSessionParameter()
		{
			this.SessionID = string.Empty;
			// -1 is the unset priority here, while SessionInformation starts Priority at 0.
			this.Priority = -1;
			VidType = null;
			this.OpnType = OpenType.None;
			this.OpnTypeString = string.Empty;
			this.VideoStreamInfoParam = null;
		}
	}
}
