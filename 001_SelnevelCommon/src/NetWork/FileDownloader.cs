/*
 * Fetches one file from the camera by its path relative to the camera's root (for example
 * "application/H264DecLib.dll"), on the caller's thread. Any failure gives null.
 */
namespace Selnevel.Common.NetWork
{
	/// <summary>
	/// ファイルダウンロードクラス
	/// </summary>
	public class FileDownloader : HttpProtocol
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="connectData">接続情報</param>
		public FileDownloader(ConnectionData connectData)
			: base(connectData)
		{
		}

		/// <summary>
		/// ファイルのダウンロード
		/// </summary>
		/// <param name="relativePath">カメラ上の相対パス</param>
		/// <returns>ファイルの内容。失敗時はnull</returns>
		public byte[] DownloadFile(string relativePath)
		{
			try
			{
				if (this.Connect(relativePath, new RequestSettings()))
				{
					return this.ReadAll();
				}
			}
			catch
			{
				// 例外 nullを返す
			}
			finally
			{
				this.Disconnect();
			}

			return null;
		}
	}
}
