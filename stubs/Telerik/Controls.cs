// Stand-in for Telerik UI for WPF: theme, menu, tool bar, docking panes, grid view and property
// grid, built on the plain WPF controls.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Gauge")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.ChartView")]

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Keeps the application theme; the stand-in controls draw in WPF's own look.
    /// </summary>
    public static class StyleManager
    {
        public static Theme ApplicationTheme { get; set; }
    }

    public class Theme
    {
    }

    public class Office_BlackTheme : Theme
    {
    }

    public class RadMenu : Menu
    {
    }

    public class RadMenuItem : MenuItem
    {
    }

    public class RadToolBar : ToolBar
    {
    }

    public enum DockState
    {
        DockedRight = (int)Dock.Right
    }

    /// <summary>
    /// Docking area: the split containers dock at their edges and the document host fills the rest.
    /// </summary>
    public class RadDocking : DockPanel
    {
        public UIElement DocumentHost { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The dock panel fills with its last child, so the host goes in after the containers.
            if (DocumentHost != null)
            {
                Children.Add(DocumentHost);
            }
        }
    }

    /// <summary>
    /// Holds pane groups side by side, each at full height.
    /// </summary>
    public class RadSplitContainer : ItemsControl
    {
        public RadSplitContainer()
        {
            var panel = new FrameworkElementFactory(typeof(UniformGrid));
            panel.SetValue(UniformGrid.RowsProperty, 1);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }

        public DockState InitialPosition
        {
            get { return (DockState)DockPanel.GetDock(this); }
            set { DockPanel.SetDock(this, (Dock)value); }
        }
    }

    public delegate void RadSelectionChangedEventHandler(object sender, RadSelectionChangedEventArgs e);

    public class RadSelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Panes shown as tabs. Its SelectionChanged is its own event, raised when another pane is
    /// selected.
    /// </summary>
    [ContentProperty("Items")]
    public class RadPaneGroup : ContentControl
    {
        private readonly TabControl tabs = new TabControl();

        public RadPaneGroup()
        {
            tabs.SelectionChanged += Tabs_SelectionChanged;
            Content = tabs;
        }

        public event RadSelectionChangedEventHandler SelectionChanged;

        public ItemCollection Items
        {
            get { return tabs.Items; }
        }

        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of lists inside the panes bubble up here too; only the tabs' count.
            if (e.OriginalSource == tabs && SelectionChanged != null)
            {
                SelectionChanged(this, new RadSelectionChangedEventArgs());
            }
        }
    }

    /// <summary>
    /// A pane: a tab with a header, selected through IsSelected.
    /// </summary>
    public class RadPane : TabItem
    {
        public bool CanUserClose { get; set; }
    }

    /// <summary>
    /// A grid with a column for each property of the items.
    /// </summary>
    public class RadGridView : DataGrid
    {
    }

    /// <summary>
    /// Lists the public properties of Item, each with its DisplayName and an editor bound two-way.
    /// </summary>
    public class RadPropertyGrid : ContentControl
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
            "Item", typeof(object), typeof(RadPropertyGrid), new PropertyMetadata(null, ItemChanged));

        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        private static void ItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rows = new Grid();
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rows.ColumnDefinitions.Add(new ColumnDefinition());

            if (e.NewValue != null)
            {
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(e.NewValue))
                {
                    int row = rows.RowDefinitions.Count;
                    rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var label = new TextBlock { Text = property.DisplayName, ToolTip = property.Description, Margin = new Thickness(4, 2, 4, 2) };
                    Grid.SetRow(label, row);
                    rows.Children.Add(label);

                    var binding = new Binding(property.Name)
                    {
                        Source = e.NewValue,
                        Mode = property.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
                    };
                    FrameworkElement editor;
                    if (property.PropertyType == typeof(bool))
                    {
                        editor = new CheckBox { IsEnabled = !property.IsReadOnly };
                        editor.SetBinding(ToggleButton.IsCheckedProperty, binding);
                    }
                    else
                    {
                        editor = new TextBox { IsReadOnly = property.IsReadOnly };
                        editor.SetBinding(TextBox.TextProperty, binding);
                    }
                    editor.Margin = new Thickness(4, 2, 4, 2);
                    Grid.SetRow(editor, row);
                    Grid.SetColumn(editor, 1);
                    rows.Children.Add(editor);
                }
            }

            ((RadPropertyGrid)d).Content = new ScrollViewer { Content = rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }
}
