/*
 * Holds the parameters for PanoramaImage's request. The defaults (empty session, number 0, no
 * random value) each make the query builder leave that parameter out.
 */
namespace Selnevel.Common.NetWork.WVHttp
{
	/// <summary>
	/// PanoramaImageのコマンド文字列作成用クラス
	/// </summary>
	public class PanoramaImageParameter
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
		/// パノラマ番号
		/// </summary>
		public int PanoramaNumber
		{
			get;
			set;
		}

		/// <summary>
		/// ランダム値使用フラグ
		/// </summary>
		public bool IsRandomSequence
		{
			get;
			set;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public PanoramaImageParameter()
		{
			this.SessionID = string.Empty;
			this.PanoramaNumber = 0;
			this.IsRandomSequence = false;
		}
	}
}
