/*
 * This Slider moves Value to the clicked point when the left button is released outside a thumb
 * drag. The flag set in OnThumbDragStarted tells the two cases apart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;

namespace Selnevel.Common.Control
{
    public class Slider : System.Windows.Controls.Slider
    {
        public const double SLIDER_THUMB_SIZE = 11d;

        private bool isThumbDragging;

        public bool IsThumbDragging
        {
            get { return isThumbDragging; }
            set { isThumbDragging = value; }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // A release that ends a thumb drag only clears the flag, so the dragged value stands.
            if (this.isThumbDragging == true)
            {
                this.isThumbDragging = false;
                return;
            }

            if (this.Orientation == Orientation.Horizontal)
            {
                // Maps the click onto the track less one thumb width. With Minimum -2468, Maximum
                // 2686 and ActualWidth 320, a click at X 160.5 gives 5154 / 309 × 155 ≈ 2585;
                // reversed, Value becomes 2686 − 2585 ≈ 101.
                double value = (Math.Abs(this.Maximum - this.Minimum) / (this.ActualWidth - SLIDER_THUMB_SIZE)) * (e.GetPosition(this).X - (SLIDER_THUMB_SIZE / 2));
                if (this.IsDirectionReversed == true)
                    this.Value = this.Maximum - value;
                else
                    this.Value = this.Minimum + value;
            }
            else
            {
                // Y grows downward, so an unreversed vertical slider counts down from Maximum at
                // the top.
                double value = (Math.Abs(this.Maximum - this.Minimum) / (this.ActualHeight - SLIDER_THUMB_SIZE)) * (e.GetPosition(this).Y - (SLIDER_THUMB_SIZE / 2));
                if (this.IsDirectionReversed == true)
                    this.Value = this.Minimum + value;
                else
                    this.Value = this.Maximum - value;
            }
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            this.isThumbDragging = true;
        }
    }
}
