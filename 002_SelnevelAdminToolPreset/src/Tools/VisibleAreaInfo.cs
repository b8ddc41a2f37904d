/*
 * Holds the view restriction area set on the camera, using Int32.MinValue to mark any side not
 * set. IsApply tells whether the restriction is in use; the preset screen checks a preset's view
 * against the sides that are set only when it is.
 */
using System;

namespace Selnevel.AdminTool.Preset.Tools
{
    public class VisibleAreaInfo
    {
        /// <summary>
        /// Every side starts at Int32.MinValue, so a side the camera reply never set is not
        /// checked.
        /// </summary>
        public VisibleAreaInfo()
        {
            Top = Int32.MinValue;
            Bottom = Int32.MinValue;
            Left = Int32.MinValue;
            Right = Int32.MinValue;
            Tele = Int32.MinValue;
            Wide = Int32.MinValue;
        }

        public Boolean IsApply { get; set; }
        public Int32 Top { get; set; }
        public Int32 Bottom { get; set; }
        public Int32 Left { get; set; }
        public Int32 Right { get; set; }
        public Int32 Tele { get; set; }
        public Int32 Wide { get; set; }
    }
}
