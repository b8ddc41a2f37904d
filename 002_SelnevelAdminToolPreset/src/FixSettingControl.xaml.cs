/*
 * The fixed-camera sibling of PTZSettingControl. A fixed camera's preset keeps only pan, tilt and
 * zoom, which are not typed in: they are taken from the camera and shown as text. Camera readings
 * arrive through CameraInformationCompleted, which fills the camera's current position and its
 * movement limits; SetCameraSettingToPreset copies the position into CurrentPresetPTZInfo, clamped
 * into the limits, or int.MinValue (not set) while the position or the limits are unknown. Pan,
 * tilt and zoom are integers in hundredths, as in PTZInfo. The owner reads results through
 * IsInputEffectiveValue, IsCurrentSettingOK, IsSettingPTZOKEasy and IsEqualValue; none of them
 * shows a message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.AdminTool.Preset.Tools;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// 固定カメラ設定コントロールクラス
    /// </summary>
    public partial class FixSettingControl : UserControl
    {
        #region Control パブリックプロパティ

        /// <summary>
        /// プリセットのPTZ情報
        /// </summary>
        public PresetPTZInfo CurrentPresetPTZInfo { get; set; }

        /// <summary>
        /// プリセット現在情報を設定する通知
        /// </summary>
        public SettingControl.SetCurrentPresetInfoDelegate SetCurrentPresetInfo;

        /// <summary>
        /// ボタンの状態を設定する委譲です。
        /// </summary>
        public SettingControl.SetButtonStatusDelegate SetButtonStatus;

        /// <summary>
        /// PTZ値が設定されていないかどうか（全項目未設定）
        /// </summary>
        public bool IsCameraValueAllEmpty
        {
            get
            {
                return int.MinValue == this.CurrentPresetPTZInfo.Pan
                    && int.MinValue == this.CurrentPresetPTZInfo.Tilt
                    && int.MinValue == this.CurrentPresetPTZInfo.Zoom;
            }
        }

        /// <summary>
        /// PTZ値が設定されているかどうか（全項目設定）
        /// </summary>
        public bool IsCameraValueAllSetting
        {
            get
            {
                return int.MinValue != this.CurrentPresetPTZInfo.Pan
                    && int.MinValue != this.CurrentPresetPTZInfo.Tilt
                    && int.MinValue != this.CurrentPresetPTZInfo.Zoom;
            }
        }

        #endregion

        #region メンバ変数

        /// <summary>
        /// Indexes into cameraInfoParameters; the enum and the key array keep the same order.
        /// </summary>
        private enum CameraInfoParameter
        {
            Pan = 0, Tilt, Zoom, PanLimitMin, PanLimitMax, TiltLimitMin, TiltLimitMax, ZoomLimitMin, ZoomLimitMax
        };

        /// <summary>
        /// カメラ情報
        /// </summary>
        private string[] cameraInfoParameters = { "c.1.pan", "c.1.tilt", "c.1.zoom"
                                                , "c.1.pan.limit.min", "c.1.pan.limit.max", "c.1.tilt.limit.min"
                                                , "c.1.tilt.limit.max", "c.1.zoom.limit.min", "c.1.zoom.limit.max" };

        /// <summary>
        /// カメラ情報のタイプ（すべて int）
        /// </summary>
        private Type[] cameraInfoParametersType = { typeof(int), typeof(int), typeof(int), typeof(int), typeof(int)
                                                  , typeof(int), typeof(int), typeof(int), typeof(int) };

        /// <summary>
        /// 可動領域情報
        /// </summary>
        private MovableAreaInfo movableAreaInfo = new MovableAreaInfo();

        /// <summary>
        /// カメラの現在のPTZ値（未取得は int.MinValue）
        /// </summary>
        private PTZInfo currentCameraValue = new PTZInfo();

        #endregion

        #region コンストラクタ

        /// <summary>
        /// 初期化処理を実行します。
        /// </summary>
        public FixSettingControl()
        {
            InitializeComponent();

            // 初期化
            this.CurrentPresetPTZInfo = new PresetPTZInfo();
        }

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// カメラ情報設定を実行します。
        /// </summary>
        /// <remarks>※WVHttpからのコールバック</remarks>
        /// <param name="cameraInfo">カメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] cameraOperators;
            object[] value = cameraInfo.GetLastCameraInformationArray(this.cameraInfoParameters, this.cameraInfoParametersType, out cameraOperators);
            for (int i = 0; i < value.Length; i++)
            {
                // A missing or unparsable value leaves the one stored before.
                if (value[i] != null)
                {
                    int n = (int)value[i];
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.Pan: this.currentCameraValue.Pan = n; break;
                        case CameraInfoParameter.Tilt: this.currentCameraValue.Tilt = n; break;
                        case CameraInfoParameter.Zoom: this.currentCameraValue.Zoom = n; break;
                        case CameraInfoParameter.PanLimitMin: this.movableAreaInfo.PanMin = n; break;
                        case CameraInfoParameter.PanLimitMax: this.movableAreaInfo.PanMax = n; break;
                        case CameraInfoParameter.TiltLimitMin: this.movableAreaInfo.TiltMin = n; break;
                        case CameraInfoParameter.TiltLimitMax: this.movableAreaInfo.TiltMax = n; break;
                        case CameraInfoParameter.ZoomLimitMin: this.movableAreaInfo.ZoomMin = n; break;
                        case CameraInfoParameter.ZoomLimitMax: this.movableAreaInfo.ZoomMax = n; break;
                    }
                }
            }
        }

        /// <summary>
        /// カメラの設定をプリセットに反映します。
        /// </summary>
        public void SetCameraSettingToPreset()
        {
            this.CurrentPresetPTZInfo.Pan = this.GetCameraValue(this.currentCameraValue.Pan, this.movableAreaInfo.PanMin, this.movableAreaInfo.PanMax);
            this.CurrentPresetPTZInfo.Tilt = this.GetCameraValue(this.currentCameraValue.Tilt, this.movableAreaInfo.TiltMin, this.movableAreaInfo.TiltMax);
            this.CurrentPresetPTZInfo.Zoom = this.GetCameraValue(this.currentCameraValue.Zoom, this.movableAreaInfo.ZoomMin, this.movableAreaInfo.ZoomMax);
        }

        /// <summary>
        /// プリセット一覧からの選択状態に応じて各コントロールの表示状態を切り替えます。
        /// </summary>
        /// <param name="isSelectedPreset">プリセット一覧から選択されているかどうか</param>
        public void SetStatusByCurrentPresetInfo(bool isSelectedPreset)
        {
            // As in PTZSettingControl, the check box follows IsApply and can be toggled only for a
            // preset; a change of IsChecked runs its handler, which writes the same IsApply back.
            this.Control_CheckBox_UsesViewer.IsChecked = this.CurrentPresetPTZInfo.IsApply;
            this.Control_CheckBox_UsesViewer.IsEnabled = isSelectedPreset;
            this.SetPTZValue(this.CurrentPresetPTZInfo);
        }

        /// <summary>
        /// ＰＴＺ情報から画面に表示するＰＴＺ情報を設定します。
        /// </summary>
        /// <param name="info">ＰＴＺ情報</param>
        public void SetPTZValue(PresetPTZInfo info)
        {
            if (null != info)
            {
                this.Control_Label_PanValue.Content = this.GetDisplayText(info.Pan);
                this.Control_Label_TiltValue.Content = this.GetDisplayText(info.Tilt);
                this.Control_Label_ZoomValue.Content = this.GetDisplayText(info.Zoom);
            }
        }

        /// <summary>
        /// 入力項目をチェックします。
        /// </summary>
        /// <param name="isSelectedPreset">プリセットがプリセット一覧から選択されているか</param>
        /// <returns>true：OK／false：NG</returns>
        public bool IsInputEffectiveValue(bool isSelectedPreset)
        {
            // All set, or none set unless a selected preset is marked for use; part set is never
            // effective.
            return this.IsCameraValueAllSetting
                || (this.IsCameraValueAllEmpty && !(isSelectedPreset && this.CurrentPresetPTZInfo.IsApply));
        }

        /// <summary>
        /// 現在の設定が保存できるかどうか
        /// </summary>
        /// <returns>true：OK／false：NG</returns>
        public bool IsCurrentSettingOK()
        {
            // All set values must lie within the movable area once its limits are known.
            PresetPTZInfo info = this.CurrentPresetPTZInfo;
            MovableAreaInfo area = this.movableAreaInfo;
            return this.IsCameraValueAllEmpty
                || (this.IsCameraValueAllSetting
                    && (!area.IsFillFix
                        || (area.PanMin <= info.Pan && info.Pan <= area.PanMax
                            && area.TiltMin <= info.Tilt && info.Tilt <= area.TiltMax
                            && area.ZoomMin <= info.Zoom && info.Zoom <= area.ZoomMax)));
        }

        /// <summary>
        /// プレビューに使用できるかどうか
        /// </summary>
        /// <returns>PTZ値がすべて設定されている場合 true</returns>
        public bool IsSettingPTZOKEasy()
        {
            return this.IsCameraValueAllSetting;
        }

        /// <summary>
        /// 編集前の値と編集後の値が同じかどうか
        /// </summary>
        /// <param name="baseInfo">編集前の値</param>
        /// <returns>編集前の値と編集後の値が同じかどうか</returns>
        public bool IsEqualValue(PTZInfo baseInfo)
        {
            return null != baseInfo
                && baseInfo.Pan == this.CurrentPresetPTZInfo.Pan
                && baseInfo.Tilt == this.CurrentPresetPTZInfo.Tilt
                && baseInfo.Zoom == this.CurrentPresetPTZInfo.Zoom;
        }

        #endregion

        #region イベントハンドラ

        /// <summary>
        /// この プリセット情報を使用するに変更されたときに、要素は通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_CheckBox_UsesViewer_Checked(object sender, RoutedEventArgs e)
        {
            this.CurrentPresetPTZInfo.IsApply = this.Control_CheckBox_UsesViewer.IsChecked.Value;
            if (null != this.SetButtonStatus)
            {
                this.SetButtonStatus();
            }
        }

        /// <summary>
        /// カメラのパラメータを取得し、表示するボタンが押されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生元の状態</param>
        private void Control_Button_GetCameraParameter_Click(object sender, RoutedEventArgs e)
        {
            // As in PTZSettingControl, the owner must have assigned both delegates; passing false
            // keeps the names typed in the owner.
            this.SetCameraSettingToPreset();
            this.SetCurrentPresetInfo(false);
            this.SetButtonStatus();
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// Clamps a camera value into min..max; an unknown value, or limits not yet received,
        /// give int.MinValue.
        /// </summary>
        private int GetCameraValue(int value, int min, int max)
        {
            return (int.MinValue == value || !this.movableAreaInfo.IsFillFix) ? int.MinValue : Math.Min(Math.Max(value, min), max);
        }

        /// <summary>
        /// int.MinValue shows as empty text; other values are hundredths, so 4500 shows as 45.00.
        /// </summary>
        private string GetDisplayText(int value)
        {
            return int.MinValue == value ? string.Empty : DoubleForVBAdminTools.ConvertString(value / 100d, true);
        }

        #endregion
    }
}
