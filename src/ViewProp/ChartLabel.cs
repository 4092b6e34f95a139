using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ViewProp
{
    /// <summary>
    /// The time column beside the charts: the 48 half-hour labels, in rows that line up with the
    /// BandChart bars.
    /// </summary>
    public class ChartLabel : ItemsControl
    {
        public ChartLabel()
        {
            Padding = new Thickness(2, BandChart.HeaderHeight, 2, 0);
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(UniformGrid));
            panel.SetValue(UniformGrid.ColumnsProperty, 1);
            ItemsPanel = new ItemsPanelTemplate(panel);

            for (int i = 0; i < TimeCountSeries.SeriesLength; i++)
            {
                int minutes = i * TimeCountSeries.SecondsPerInterval / 60;
                Items.Add(new Viewbox() { Child = new TextBlock() { Text = string.Format("{0:D2}:{1:D2}", minutes / 60, minutes % 60) } });
            }
        }
    }
}
