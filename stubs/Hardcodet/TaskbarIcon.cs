// Stand-in for the Hardcodet tray icon: keeps its tool tip text and shows custom balloons in a
// popup at the bottom right of the screen, closing each after its timeout.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement
    {
        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register("ToolTipText", typeof(string), typeof(TaskbarIcon), new PropertyMetadata(string.Empty));

        private Popup balloonPopup;
        private DispatcherTimer balloonTimer;

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        /// <summary>
        /// Shows the balloon, replacing any balloon still open. A null timeout leaves it open.
        /// </summary>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            CloseBalloon();

            balloon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Rect area = SystemParameters.WorkArea;
            balloonPopup = new Popup
            {
                Child = balloon,
                AllowsTransparency = true,
                PopupAnimation = animation,
                Placement = PlacementMode.AbsolutePoint,
                HorizontalOffset = area.Right - balloon.DesiredSize.Width,
                VerticalOffset = area.Bottom - balloon.DesiredSize.Height,
                StaysOpen = true
            };
            balloonPopup.IsOpen = true;

            if (timeout.HasValue)
            {
                balloonTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
                balloonTimer.Tick += (sender, e) => CloseBalloon();
                balloonTimer.Start();
            }
        }

        private void CloseBalloon()
        {
            if (balloonTimer != null)
            {
                balloonTimer.Stop();
                balloonTimer = null;
            }
            if (balloonPopup != null)
            {
                balloonPopup.IsOpen = false;
                balloonPopup.Child = null;
                balloonPopup = null;
            }
        }
    }
}
