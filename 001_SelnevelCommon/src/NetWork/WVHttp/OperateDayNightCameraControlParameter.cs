/*
 * Holds the values for one day/night camera control command, extending ControlCameraParameter, and
 * builds no request itself.
 */
namespace Selnevel.Common.NetWork.WVHttp
{
	/// <summary>
	/// OperateDayNightCameraCameraコマンド文字列作成用クラス
	/// </summary>
	public class OperateDayNightCameraControlParameter : ControlCameraParameter
	{
		public enum CommandList { save1, save2, show, clear, apply }

		public int ParamNum { get; set; }
		public CommandList Command { get; set; }
		public int AutoSS { get; set; }
		public int Brightness { get; set; }
		public PhotometryMode Photometry { get; set; }
		public int SS { get; set; }
		public int Iris { get; set; }
		public int Gain { get; set; }
		public ISType IS { get; set; }

		public OperateDayNightCameraControlParameter()
		{
			// 必須パラメータは初期化
			this.ParamNum = 1;
			this.Command = CommandList.save1;
			// 必須でない物でdefault指定が事実上かなわないものは-1や最小値で初期化しておく
			this.AutoSS = -1;
			// Brightness uses int.MinValue instead of -1 as its unset mark, so -1 stays available
			// as a value that can be set.
			this.Brightness = int.MinValue;
			this.Photometry = PhotometryMode.none;
			this.SS = -1;
			this.Iris = -1;
			this.Gain = -1;
			// デフォルトのISの値はOff
			this.IS = ISType.Off;
		}
	}
}
