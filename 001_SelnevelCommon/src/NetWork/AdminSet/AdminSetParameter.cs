/*
 * Holds the parameters for AdminSet's admin/-set- request. Each default (-1 for Pt and Em, 0 for
 * Pa, empty strings, no settings) makes the command builder leave that parameter out.
 */
namespace Selnevel.Common.NetWork.AdminSet
{
	/// <summary>
	/// AdminSetのコマンド文字列作成用クラス
	/// </summary>
	public class AdminSetParameter
	{
		/// <summary>
		/// パラメータpt
		/// </summary>
		public int Pt
		{
			get;
			set;
		}

		/// <summary>
		/// パラメータpa
		/// </summary>
		public int Pa
		{
			get;
			set;
		}

		/// <summary>
		/// パラメータel
		/// </summary>
		public string El
		{
			get;
			set;
		}

		/// <summary>
		/// パラメータtl
		/// </summary>
		public string Tl
		{
			get;
			set;
		}

		/// <summary>
		/// パラメータid
		/// </summary>
		public string Id
		{
			get;
			set;
		}

		/// <summary>
		/// パラメータem
		/// </summary>
		public int Em
		{
			get;
			set;
		}

		/// <summary>
		/// パラメータlg
		/// </summary>
		public string Lg
		{
			get;
			set;
		}

		/// <summary>
		/// 設定項目 (name=value)
		/// </summary>
		public string[] Settings
		{
			get;
			set;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AdminSetParameter()
		{
			this.Pt = -1;
			this.Pa = 0;
			this.El = string.Empty;
			this.Tl = string.Empty;
			this.Id = string.Empty;
			this.Em = -1;
			this.Lg = string.Empty;
			this.Settings = new string[0];
		}
	}
}
