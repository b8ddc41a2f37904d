/*
 * Stores and reads the admin tools' display image size in the registry as "WIDTHxHEIGHT" text,
 * limited to two choices: small, 480x270, and large, 960x540. GetRecvImageSize pairs the chosen
 * display size with a video series to pick the received image size from per-series small and large
 * tables.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    public class ImageSizeForVBAdminTools
    {
        public enum VideoSeriesType
        {
            FullHD, HD720, QUAD_VGA, H264
        }

        private enum ImageSizeList
        {
            Small, Large
        }

        /// <summary>
        /// Index 0 is Small and index 1 is Large, matching ImageSizeList. The three RECEIVE tables
        /// use the same order.
        /// </summary>
        private static readonly Size[] DISPLAY_IMAGE_SIZE_LIST = new Size[] { new Size(480, 270), new Size(960, 540) };

        private static readonly Size[] RECEIVE_IMAGE_SIZE_LIST_FULLHD = new Size[] { new Size(480, 270), new Size(960, 540) };
        private static readonly Size[] RECEIVE_IMAGE_SIZE_LIST_HD720 = new Size[] { new Size(320, 180), new Size(640, 360) };
        private static readonly Size[] RECEIVE_IMAGE_SIZE_LIST_QUADVGA = new Size[] { new Size(320, 240), new Size(640, 480) };

        private const string REGISTRY_KEY_DISPLAY_STATUS = "DisplayStatusAdminTool";

        /// <summary>
        /// VB Admin Toolsの表示画面サイズを取得する
        /// </summary>
        public static Size GetDisplayImageSize()
        {
            // The `as` cast turns a missing or non-string registry value into null, which falls
            // through to Small.
            string rs = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_DISPLAY_STATUS) as string;
            if (!string.IsNullOrEmpty(rs))
            {
                // "960x540" splits into "960" and "540", and only an exact match with the large
                // size returns it. "1280x720", "960x540x1" and "axb" all give the small size; the
                // last one does so because its parse exception is swallowed.
                string[] sizeStr = rs.Split(new char[] { 'x' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (sizeStr.Length == 2 && DISPLAY_IMAGE_SIZE_LIST[(int)ImageSizeList.Large].Equals(new Size(int.Parse(sizeStr[0]), int.Parse(sizeStr[1]))))
                    {
                        return DISPLAY_IMAGE_SIZE_LIST[(int)ImageSizeList.Large];
                    }
                }
                catch
                {
                }
            }
            return DISPLAY_IMAGE_SIZE_LIST[(int)ImageSizeList.Small];
        }

        /// <summary>
        /// VB Admin Toolsの表示画面サイズを設定する
        /// </summary>
        /// <param name="displayImageSize">表示画面サイズ</param>
        public static void SetDisplayImageSize(Size displayImageSize)
        {
            Size sz;
            // Any size other than the two known ones is stored as the small size, so the stored
            // value always reads back as one of them.
            if(displayImageSize.Equals(DISPLAY_IMAGE_SIZE_LIST[(int)ImageSizeList.Small]) ||
                displayImageSize.Equals(DISPLAY_IMAGE_SIZE_LIST[(int)ImageSizeList.Large])){
                sz = displayImageSize;
            }else{
                sz = DISPLAY_IMAGE_SIZE_LIST[(int)ImageSizeList.Small];
            }
            // The (int) casts drop the fractional part of the Size values, so the stored text is
            // "480x270" or "960x540".
            RegistryControlForVBAdminTools.WriteRegistryValue(
            REGISTRY_KEY_DISPLAY_STATUS,
            string.Format("{0}x{1}", (int)sz.Width, (int)sz.Height),
            RegistryValueKind.String);
        }

        /// <summary>
        /// VB Admin Toolsで受信する映像と表示するビットマップの相関から受信映像サイズを取得する
        /// </summary>
        /// <param name="displayImageSize">表示画面サイズ</param>
        /// <param name="videoSeries">映像の種類</param>
        public static Size GetRecvImageSize(Size displayImageSize, VideoSeriesType videoSeries)
        {
            // Any display size not exactly equal to the large one, including a custom size,
            // selects the small index.
            int idx = ( displayImageSize.Equals( DISPLAY_IMAGE_SIZE_LIST[(int)ImageSizeList.Large] ) ? (int)ImageSizeList.Large : (int)ImageSizeList.Small ); 

            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    return RECEIVE_IMAGE_SIZE_LIST_FULLHD[idx];
                case VideoSeriesType.HD720:
                    return RECEIVE_IMAGE_SIZE_LIST_HD720[idx];
                // QUAD_VGA and H264 both reach the default case. So H264 with a large display
                // yields 640x480, while HD720 with a large display yields 640x360.
                default:
                    return RECEIVE_IMAGE_SIZE_LIST_QUADVGA[idx];
            }
        }
    }
}
