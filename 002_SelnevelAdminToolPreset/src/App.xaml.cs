/*
 * The application object. It holds what the screens read from Application.Current in their
 * constructors: the connected camera's type, the message box every dialog goes through and the
 * camera's video series. The startup code must set CameraType and VideoSeries before any screen
 * is built.
 */
using System.Windows;
using Selnevel.Common.Tools;
using static Selnevel.Common.NetWork.ConnectionData;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 接続カメラの機種（固定／ＰＴＺ、フォーカス対応）
        /// </summary>
        public CameraType CameraType { get; set; }

        /// <summary>
        /// メッセージボックス
        /// </summary>
        public MessageBoxEx MsgBoxEx { get; } = new MessageBoxEx();

        /// <summary>
        /// 接続カメラの映像の種類（画角の計算に使用）
        /// </summary>
        public ImageSizeForVBAdminTools.VideoSeriesType VideoSeries { get; set; }
    }
}
