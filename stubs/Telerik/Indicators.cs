// Stand-in for Telerik UI for WPF: the gauge indicators (needles, markers) and the map location.
// Only WindowsBase types here, so the solar feeds and spots load where WPF's UI assemblies do not.
using System.Windows;

namespace Telerik.Windows.Controls.Gauge
{
    /// <summary>
    /// An indicator on a gauge scale; the scale shows its value.
    /// </summary>
    public class GraphicIndicator : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(GraphicIndicator), new PropertyMetadata(0.0));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    public class Needle : GraphicIndicator
    {
    }

    public class Marker : GraphicIndicator
    {
    }

    public class LinearScaleMarker : GraphicIndicator
    {
    }
}

namespace Telerik.Windows.Controls.Map
{
    /// <summary>
    /// A point on the map in degrees.
    /// </summary>
    public struct Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }
}
