/*
 * Delegate types shared by the camera setting controls.
 */
namespace Selnevel.Common.WVAdmin
{
    using Selnevel.Common.NetWork.WVHttp;

    /// <summary>
    /// カメラ制御コントロールの共通定義
    /// </summary>
    public static class Control
    {
        /// <summary>
        /// カメラ制御要求デリゲート
        /// </summary>
        /// <param name="isSync">The bool the controls pass first (false from ShadeCorrectionControl's clicks).</param>
        /// <param name="controlCameraParameter">変更するカメラ制御設定</param>
        public delegate void ControlCameraDelegate(bool isSync, ControlCameraParameter controlCameraParameter);
    }
}
