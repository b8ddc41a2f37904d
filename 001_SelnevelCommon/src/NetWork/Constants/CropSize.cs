/*
 * The width and height of a crop area, as the camera's crop.area value gives them.
 */
namespace Selnevel.Common.NetWork.Constants
{
	/// <summary>
	/// 切り出し領域サイズ
	/// </summary>
	public class CropSize
	{
		public int x;

		public int y;
	}
}
