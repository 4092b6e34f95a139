// Stand-in for Telerik UI for WPF: the cartesian and polar charts and the sparkline, drawn
// plainly: each series as its points, each plot band as a shaded strip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A chart drawing its series. Its parts are its logical children, so their bindings find
    /// names, and a change in a part redraws it.
    /// </summary>
    [ContentProperty("Series")]
    public class RadChartBase : FrameworkElement
    {
        public RadChartBase()
        {
            Series = Parts<ChartSeries>();
        }

        public ObservableCollection<ChartSeries> Series { get; }

        protected ObservableCollection<T> Parts<T>() where T : ChartElement
        {
            var parts = new ObservableCollection<T>();
            parts.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (T part in e.NewItems)
                    {
                        Adopt(part);
                    }
                }
            };
            return parts;
        }

        protected void Adopt(ChartElement part)
        {
            AddLogicalChild(part);
            InvalidateVisual();
        }
    }

    public class RadCartesianChart : RadChartBase
    {
        public static readonly DependencyProperty HorizontalZoomRangeStartProperty = DependencyProperty.Register(
            "HorizontalZoomRangeStart", typeof(double), typeof(RadCartesianChart),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HorizontalZoomRangeEndProperty = DependencyProperty.Register(
            "HorizontalZoomRangeEnd", typeof(double), typeof(RadCartesianChart),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        private CartesianAxis horizontalAxis;
        private CartesianAxis verticalAxis;

        public RadCartesianChart()
        {
            Annotations = Parts<CartesianPlotBandAnnotation>();
        }

        public CartesianAxis HorizontalAxis
        {
            get { return horizontalAxis; }
            set { horizontalAxis = value; Adopt(value); }
        }

        public CartesianAxis VerticalAxis
        {
            get { return verticalAxis; }
            set { verticalAxis = value; Adopt(value); }
        }

        public ObservableCollection<CartesianPlotBandAnnotation> Annotations { get; }

        /// <summary>
        /// Start of the shown part of the horizontal range, as a fraction of it.
        /// </summary>
        public double HorizontalZoomRangeStart
        {
            get { return (double)GetValue(HorizontalZoomRangeStartProperty); }
            set { SetValue(HorizontalZoomRangeStartProperty, value); }
        }

        public double HorizontalZoomRangeEnd
        {
            get { return (double)GetValue(HorizontalZoomRangeEndProperty); }
            set { SetValue(HorizontalZoomRangeEndProperty, value); }
        }

        /// <summary>
        /// Unlike Telerik's cartesian chart, this stub draws no axis lines, ticks, labels or grid
        /// lines: only a white frame, the visible plot bands and one polyline per series, with the
        /// vertical range always running from the data's lowest to its highest value.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var frame = new Rect(RenderSize);
            dc.DrawRectangle(Brushes.White, Plot.FramePen, frame);
            if (HorizontalAxis == null || VerticalAxis == null)
            {
                return;
            }

            var lines = Series.Select(s => s.Points(HorizontalAxis.Position, VerticalAxis.Position)).ToList();
            var all = lines.SelectMany(line => line).ToList();
            if (all.Count == 0)
            {
                return;
            }

            // The horizontal range is the time axis' Minimum to Maximum when they are set, else
            // the data's; the zoom then picks the part of it shown.
            var time = HorizontalAxis as DateTimeContinuousAxis;
            double x0 = all.Min(p => p.X);
            double x1 = all.Max(p => p.X);
            if (time != null && time.Maximum > time.Minimum)
            {
                x0 = time.Minimum.Ticks;
                x1 = time.Maximum.Ticks;
            }
            double span = x1 - x0;
            x1 = x0 + span * HorizontalZoomRangeEnd;
            x0 = x0 + span * HorizontalZoomRangeStart;
            double y0 = all.Min(p => p.Y);
            double y1 = all.Max(p => p.Y);

            double X(double x)
            {
                return frame.Width * Plot.Fraction(x, x0, x1);
            }

            double Y(double y)
            {
                return frame.Height * (1 - Plot.Fraction(y, y0, y1));
            }

            dc.PushClip(new RectangleGeometry(frame));
            foreach (CartesianPlotBandAnnotation band in Annotations)
            {
                if (band.Visibility == Visibility.Visible && band.Axis != null && band.From != null && band.To != null)
                {
                    double from = band.Axis.Position(band.From);
                    double to = band.Axis.Position(band.To);
                    if (band.Axis == HorizontalAxis)
                    {
                        dc.DrawRectangle(Plot.BandBrush, null, new Rect(new Point(X(from), 0), new Point(X(to), frame.Height)));
                    }
                    else if (band.Axis == VerticalAxis)
                    {
                        dc.DrawRectangle(Plot.BandBrush, null, new Rect(new Point(0, Y(from)), new Point(frame.Width, Y(to))));
                    }
                }
            }
            foreach (List<Point> line in lines)
            {
                Plot.DrawLine(dc, line.Select(p => new Point(X(p.X), Y(p.Y))).ToList());
            }
            dc.Pop();
        }
    }

    /// <summary>
    /// Points by angle and value: the angle a bearing (0 at the top, clockwise), the value the
    /// distance from the centre.
    /// </summary>
    public class RadPolarChart : RadChartBase
    {
        public PolarAxis PolarAxis { get; set; }

        public NumericRadialAxis RadialAxis { get; set; }

        /// <summary>
        /// Unlike Telerik's polar chart, this stub draws its axes as only a circle, a cross and a
        /// half-radius ring, with no labels or ticks, and each point as a dot of radius 2.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var centre = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
            double radius = Math.Max(0, Math.Min(centre.X, centre.Y) - 4);
            dc.DrawRectangle(Brushes.White, null, new Rect(RenderSize));
            dc.DrawEllipse(null, Plot.FramePen, centre, radius, radius);
            if (PolarAxis != null)
            {
                dc.DrawLine(Plot.FramePen, new Point(centre.X, centre.Y - radius), new Point(centre.X, centre.Y + radius));
                dc.DrawLine(Plot.FramePen, new Point(centre.X - radius, centre.Y), new Point(centre.X + radius, centre.Y));
            }
            if (RadialAxis != null)
            {
                dc.DrawEllipse(null, Plot.FramePen, centre, radius / 2, radius / 2);
            }

            var all = Series.SelectMany(s => s.Points(Plot.Number, Plot.Number)).ToList();
            if (all.Count == 0)
            {
                return;
            }
            double low = Math.Min(0, all.Min(p => p.Y));
            double high = all.Max(p => p.Y);
            foreach (Point p in all)
            {
                double r = radius * Plot.Fraction(p.Y, low, high);
                double angle = p.X * Math.PI / 180;
                dc.DrawEllipse(Plot.LinePen.Brush, null, new Point(centre.X + r * Math.Sin(angle), centre.Y - r * Math.Cos(angle)), 2, 2);
            }
        }
    }

    /// <summary>
    /// A small line of the items' values over MinXValue to MaxXValue.
    /// </summary>
    public class RadLinearSparkline : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(RadLinearSparkline),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty MinXValueProperty = DependencyProperty.Register(
            "MinXValue", typeof(double), typeof(RadLinearSparkline),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty MaxXValueProperty = DependencyProperty.Register(
            "MaxXValue", typeof(double), typeof(RadLinearSparkline),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public double MinXValue
        {
            get { return (double)GetValue(MinXValueProperty); }
            set { SetValue(MinXValueProperty, value); }
        }

        public double MaxXValue
        {
            get { return (double)GetValue(MaxXValueProperty); }
            set { SetValue(MaxXValueProperty, value); }
        }

        /// <summary>
        /// Unlike Telerik's sparkline, which takes its member names from XValuePath and YValuePath,
        /// this stub always reads Key and Value from each item.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // The app's sparkline items are sorted-list nodes: time in Key, reading in Value.
            var points = Plot.Points(ItemsSource, "Key", "Value", Plot.Number, Plot.Number);
            if (points.Count == 0)
            {
                return;
            }

            double x0 = MinXValue;
            double x1 = MaxXValue;
            if (x1 <= x0)
            {
                x0 = points.Min(p => p.X);
                x1 = points.Max(p => p.X);
            }
            double y0 = points.Min(p => p.Y);
            double y1 = points.Max(p => p.Y);

            var frame = new Rect(RenderSize);
            dc.PushClip(new RectangleGeometry(frame));
            Plot.DrawLine(dc, points.Select(p => new Point(frame.Width * Plot.Fraction(p.X, x0, x1), frame.Height * (1 - Plot.Fraction(p.Y, y0, y1)))).ToList());
            dc.Pop();
        }
    }
}

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>
    /// A part of a chart (axis, series, annotation): any change to it redraws its chart.
    /// </summary>
    public class ChartElement : FrameworkElement
    {
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            Redraw();
        }

        protected void Redraw()
        {
            var chart = Parent as UIElement;
            if (chart != null)
            {
                chart.InvalidateVisual();
            }
        }
    }

    public class CartesianAxis : ChartElement
    {
        /// <summary>
        /// Where a value lies along the axis.
        /// </summary>
        internal virtual double Position(object value)
        {
            return Plot.Number(value);
        }
    }

    public class DateTimeContinuousAxis : CartesianAxis
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(DateTime), typeof(DateTimeContinuousAxis));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(DateTime), typeof(DateTimeContinuousAxis));

        public DateTime Minimum
        {
            get { return (DateTime)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public DateTime Maximum
        {
            get { return (DateTime)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
    }

    /// <summary>
    /// Has none of Telerik's LinearAxis range settings such as Minimum and Maximum, so a chart
    /// using it as the vertical axis always scales to its data.
    /// </summary>
    public class LinearAxis : CartesianAxis
    {
    }

    /// <summary>
    /// Empty, unlike Telerik's PolarAxis; the polar chart in this stub only checks whether one is
    /// set.
    /// </summary>
    public class PolarAxis
    {
    }

    /// <summary>
    /// Empty, unlike Telerik's NumericRadialAxis; the polar chart in this stub only checks whether
    /// one is set.
    /// </summary>
    public class NumericRadialAxis
    {
    }

    /// <summary>
    /// A series of points read from its items. A collection that reports its changes redraws the
    /// chart as it changes.
    /// </summary>
    public class ChartSeries : ChartElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(ChartSeries), new PropertyMetadata(null, ItemsSourceChanged));

        private readonly string xMember;
        private readonly string yMember;

        protected ChartSeries(string xMember, string yMember)
        {
            this.xMember = xMember;
            this.yMember = yMember;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        internal List<Point> Points(Func<object, double> x, Func<object, double> y)
        {
            return Plot.Points(ItemsSource, xMember, yMember, x, y);
        }

        private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (ChartSeries)d;
            var old = e.OldValue as INotifyCollectionChanged;
            if (old != null)
            {
                old.CollectionChanged -= series.Items_CollectionChanged;
            }
            var items = e.NewValue as INotifyCollectionChanged;
            if (items != null)
            {
                items.CollectionChanged += series.Items_CollectionChanged;
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Redraw();
        }
    }

    /// <summary>
    /// Unlike Telerik's LineSeries, which reads its points through CategoryBinding and
    /// ValueBinding, this stub always reads the members Key and Value of each item.
    /// </summary>
    public class LineSeries : ChartSeries
    {
        // The app's line items are sorted-list nodes: time in Key, reading in Value.
        public LineSeries()
            : base("Key", "Value")
        {
        }
    }

    /// <summary>
    /// Unlike Telerik's PolarPointSeries, which reads its points through AngleBinding and
    /// ValueBinding, this stub always reads the members Azm and dBsnr of each item.
    /// </summary>
    public class PolarPointSeries : ChartSeries
    {
        // The app's polar items are spots: bearing in Azm, signal in dBsnr.
        public PolarPointSeries()
            : base("Azm", "dBsnr")
        {
        }
    }

    /// <summary>
    /// A strip across the chart from From to To along Axis.
    /// </summary>
    public class CartesianPlotBandAnnotation : ChartElement
    {
        public static readonly DependencyProperty AxisProperty =
            DependencyProperty.Register("Axis", typeof(CartesianAxis), typeof(CartesianPlotBandAnnotation));

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(object), typeof(CartesianPlotBandAnnotation));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(object), typeof(CartesianPlotBandAnnotation));

        public CartesianAxis Axis
        {
            get { return (CartesianAxis)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }

        public object From
        {
            get { return GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public object To
        {
            get { return GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }
    }

    internal static class Plot
    {
        public static readonly Pen FramePen = new Pen(Brushes.Gray, 1);
        public static readonly Pen LinePen = new Pen(Brushes.RoyalBlue, 1.5);
        public static readonly Brush BandBrush = new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0xA5, 0x00));

        /// <summary>
        /// A value as a number; times count in ticks, as the app's sparkline ranges do.
        /// </summary>
        public static double Number(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).Ticks;
            }
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The items as points. The app's XAML names no value bindings, so each point is read from
        /// the item's members of the given names; points that land off the scale are left out.
        /// </summary>
        public static List<Point> Points(IEnumerable items, string xMember, string yMember, Func<object, double> x, Func<object, double> y)
        {
            var points = new List<Point>();
            if (items != null)
            {
                foreach (object item in items)
                {
                    Type type = item.GetType();
                    var point = new Point(x(type.GetProperty(xMember).GetValue(item, null)), y(type.GetProperty(yMember).GetValue(item, null)));
                    if (!double.IsNaN(point.X) && !double.IsInfinity(point.X) && !double.IsNaN(point.Y) && !double.IsInfinity(point.Y))
                    {
                        points.Add(point);
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Where value lies from low (0) to high (1); the middle when the range is empty.
        /// </summary>
        public static double Fraction(double value, double low, double high)
        {
            return high > low ? (value - low) / (high - low) : 0.5;
        }

        public static void DrawLine(DrawingContext dc, IList<Point> points)
        {
            if (points.Count == 0)
            {
                return;
            }
            var geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(points[0], false, false);
                context.PolyLineTo(points.Skip(1).ToList(), true, false);
            }
            dc.DrawGeometry(null, LinePen, geometry);
        }
    }
}
