/*
 * Holds video-stream settings that request builders turn into query parameters. VideoImage, for
 * one, writes w=StreamNumber whenever it is above -1, and a frame-rate entry only for a positive
 * FrameRate.
 */
using System.Windows;
namespace Selnevel.Common.NetWork.WVHttp
{
	/// <summary>
	/// VideoStreamInfoのコマンド文字列作成用クラス
	/// </summary>
	public class VideoStreamInfoParameter
	{
		/// <summary>
		/// ストリーム番号
		/// </summary>
		public int StreamNumber
		{
			get;
			set;
		}

		/// <summary>
		/// 画像の種類
		/// </summary>
		public string ImageType
		{
			get;
			set;
		}

		/// <summary>
		/// 画像サイズ
		/// </summary>
		public Size ImageSize
		{
			get;
			set;
		}

		/// <summary>
		/// 画像の画質
		/// </summary>
		public int ImageQuality
		{
			get;
			set;
		}

		/// <summary>
		/// フレームレート
		/// </summary>
		public int FrameRate
		{
			get;
			set;
		}

		/// <summary>
		/// クロップモード
		/// </summary>
		public OnOff CropMode
		{
			get;
			set;

		}

		/// <summary>
		/// クロップサイズ
		/// </summary>
		public Size CropAreaSize
		{
			get;
			set;
		}

		public enum OnOff
		{
			/// <summary>
			/// none (-1) is the unset value the constructor gives CropMode.
			/// </summary>
			on, off, none = -1,
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public VideoStreamInfoParameter()
		{
			// 必須パラメータは-1で初期化
			this.StreamNumber = -1;
			this.ImageType = string.Empty;
			this.ImageQuality = 0;
			// With StreamNumber -1 and FrameRate -1, VideoImage's request gets neither "w" nor a
			// frame-rate entry.
			this.FrameRate = -1;
			this.CropMode = OnOff.none;

			ImageSize = new Size();
			CropAreaSize = new Size();
		}
	}
}
