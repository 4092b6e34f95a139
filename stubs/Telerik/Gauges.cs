// Stand-in for Telerik UI for WPF: the gauges and their scales, shown plainly: each scale shows
// the values of its indicators.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Telerik.Windows.Controls
{
    public class RadSemicircleNorthGauge : ContentControl
    {
    }

    public class RadSemicircleSouthGauge : ContentControl
    {
    }

    public class RadSemicircleEastGauge : ContentControl
    {
    }

    public class RadRadialGauge : ContentControl
    {
    }

    public class RadVerticalLinearGauge : ContentControl
    {
    }
}

namespace Telerik.Windows.Controls.Gauge
{
    /// <summary>
    /// A scale: shows each of its indicators, side by side.
    /// </summary>
    public class GaugeScale : ContentControl
    {
        private readonly StackPanel panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        /// <summary>
        /// Unlike Telerik's scales, which draw ticks, labels and needles or bars, this stub shows
        /// each indicator only as its value in text, or as a progress bar over that text for the
        /// vertical linear scale.
        /// </summary>
        public GaugeScale()
        {
            Indicators = new ObservableCollection<GraphicIndicator>();
            Indicators.CollectionChanged += (sender, e) =>
            {
                panel.Children.Clear();
                foreach (GraphicIndicator indicator in Indicators)
                {
                    panel.Children.Add(Show(indicator));
                }
            };
            Content = panel;
        }

        public ObservableCollection<GraphicIndicator> Indicators { get; }

        /// <summary>
        /// The indicator's value as text.
        /// </summary>
        protected virtual FrameworkElement Show(GraphicIndicator indicator)
        {
            var text = new TextBlock { FontSize = 14, Margin = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, new Binding { Source = indicator, Path = new PropertyPath(GraphicIndicator.ValueProperty), StringFormat = "{0:g4}" });
            return text;
        }
    }

    public class SemicircleNorthScale : GaugeScale
    {
    }

    public class SemicircleSouthScale : GaugeScale
    {
    }

    public class SemicircleEastScale : GaugeScale
    {
    }

    public class RadialScale : GaugeScale
    {
    }

    public class VerticalLinearScale : GaugeScale
    {
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(double), typeof(VerticalLinearScale), new PropertyMetadata(0.0));

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof(double), typeof(VerticalLinearScale), new PropertyMetadata(100.0));

        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        /// <summary>
        /// A bar from Min to Max filled to the indicator's value, with the value under it.
        /// </summary>
        protected override FrameworkElement Show(GraphicIndicator indicator)
        {
            var bar = new ProgressBar { Orientation = Orientation.Vertical, Width = 16, Height = 120 };
            bar.SetBinding(RangeBase.MinimumProperty, new Binding { Source = this, Path = new PropertyPath(MinProperty) });
            bar.SetBinding(RangeBase.MaximumProperty, new Binding { Source = this, Path = new PropertyPath(MaxProperty) });
            bar.SetBinding(RangeBase.ValueProperty, new Binding { Source = indicator, Path = new PropertyPath(GraphicIndicator.ValueProperty) });

            var view = new StackPanel();
            view.Children.Add(bar);
            view.Children.Add(base.Show(indicator));
            return view;
        }
    }
}
