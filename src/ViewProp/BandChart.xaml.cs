using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ViewProp
{
    /// <summary>
    /// One chart of the Charts tab: a header with the chart's label and the 48 half-hour counts of
    /// its TimeCountSeries, top to bottom, each drawn as a bar as long as its share of the series
    /// maximum.
    /// </summary>
    public partial class BandChart : ItemsControl
    {
        /// <summary>
        /// Height of the label above the bars; ChartLabel leaves the same space so its rows line up.
        /// </summary>
        public const double HeaderHeight = 20;

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(BandChart));
        public string Label { get { return (string)GetValue(LabelProperty); } set { SetValue(LabelProperty, value); } }

        public static readonly DependencyProperty BarBrushProperty = DependencyProperty.Register("BarBrush", typeof(Brush), typeof(BandChart));
        public Brush BarBrush { get { return (Brush)GetValue(BarBrushProperty); } set { SetValue(BarBrushProperty, value); } }

        ChartInfo _ChartInfo;
        /// <summary>
        /// The filter or band this chart shows; setting it redraws the label and colours.
        /// </summary>
        public ChartInfo ChartInfo
        {
            get { return _ChartInfo; }
            set
            {
                _ChartInfo = value;
                if (value != null)
                {
                    Label = value.Label;
                    Background = new SolidColorBrush(value.WMColor);
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(value.ChartFontColor));
                    BarBrush = new LinearGradientBrush((Color)ColorConverter.ConvertFromString(value.GradientStartColor),
                        (Color)ColorConverter.ConvertFromString(value.GradientStopColor), 0);
                }
            }
        }

        public BandChart()
        {
            InitializeComponent();
            SizeChanged += BandChart_SizeChanged;
        }

        void BandChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (MainWindow.Model != null && MainWindow.Model.Main != null)
                UpdateTimeBar();
        }

        /// <summary>
        /// Moves the time bars of both chart grids to the row of the current UTC half-hour.
        /// </summary>
        public static void UpdateTimeBar()
        {
            int slot = (int)DateTime.UtcNow.TimeOfDay.TotalSeconds / TimeCountSeries.SecondsPerInterval;
            MoveTimeBar(MainWindow.Model.Main.BandChartTimeRect, slot);
            MoveTimeBar(MainWindow.Model.Main.AzmChartTimeRect, slot);
        }

        static void MoveTimeBar(Rectangle rect, int slot)
        {
            FrameworkElement grid = rect.Parent as FrameworkElement;
            double rowHeight = Math.Max(0, (grid.ActualHeight - HeaderHeight) / TimeCountSeries.SeriesLength);
            rect.Height = rowHeight;
            rect.Margin = new Thickness(0, HeaderHeight + slot * rowHeight, 0, 0);
        }
    }
}
