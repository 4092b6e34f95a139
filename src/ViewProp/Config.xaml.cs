/*
 * Settings window for map, QRZ login, band and chart options, whose handlers push each edit on to
 * the main window's map, work queue, legend and charts. A counter, IsSelecting, goes up around
 * every programmatic DataContext or selection change, so the change handlers that check it ignore
 * events raised while controls are being rebound. Band edits mostly queue an Update request to
 * redraw map shapes. Chart edits rebind the affected chart's ChartInfo, or reorder Filter.Filters
 * and Model.ChartArray together. Closing is cancelled and the window hidden, so one instance and
 * its bindings are reused each time it is shown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ViewProp
{
    /// <summary>
    /// Interaction logic for Config.xaml
    /// </summary>
    public partial class Config : Window
    {
        /// <summary>
        /// Gives the handlers access to the main window's Model, ConsumerWorkItemQueue and
        /// LegendDialog.
        /// </summary>
        public MainWindow MainWindow { get; set; }

        /// <summary>
        /// A counter rather than a flag: a guarded section entered while another is open only
        /// brings it back to the outer value, and the guarded handlers act only when it is exactly
        /// zero.
        /// </summary>
        short IsSelecting { get; set; }

        /// <summary>
        /// Static, so it is shared by every Config instance; it stays null until a constructor
        /// assigns it, and several handlers use that null to skip work.
        /// </summary>
        public static Model Model { get; set; }

        /// <summary>
        /// Binds the band info grid to a placeholder "xTotal" band until ConfigWindow_Loaded
        /// rebinds it to Band.Bands[0], and hooks the Loaded and Closing handlers.
        /// </summary>
        public Config(MainWindow mainWindow)
        {
            InitializeComponent();

            MainWindow = mainWindow;

            Model = MainWindow.Model;

            // create the first item to be selected in the band list box and set its info grid
            var first = new Band() { Color = System.Drawing.Color.Black, Label = "xTotal" };
            // The guard stops band handlers from reacting to the placeholder binding as if the
            // user had edited a band.
            IsSelecting++;
            BandInfoGrid.DataContext = first;
            IsSelecting--;

            Loaded += ConfigWindow_Loaded;
            Closing += Config_Closing;
        }

        /// <summary>
        /// Cancelling the close and hiding instead keeps this instance alive, so the main window
        /// can show it again with its state intact.
        /// </summary>
        private void Config_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// The whole body is guarded, so setting SelectedIndex and DataContext here raises no
        /// redraw requests or confirmation prompts.
        /// </summary>
        private void ConfigWindow_Loaded(object sender, RoutedEventArgs e)
        {
            IsSelecting++;

            BandColor.ItemsSource = Colors.AllColorsList;
            BandInfoGrid.DataContext = Band.Bands[0];
            BandListBox.SelectedIndex = 0;
            BandTabLayout.DataContext = State.Root;

            ChartColor.ItemsSource = Colors.AllColorsList;
            ChartInfoGrid.DataContext = Filter.Filters[0][0];
            ChartListBox.SelectedIndex = 0;
            ChartTabLayout.DataContext = State.Root;
            // Assigning Text raises ChartTabName_Changed, which is not guarded and writes the text
            // back into the header setting of whichever page the page combo box reports.
            ChartTabName.Text = Properties.Settings.Default.ChartFirstHeader;

            // The window-level DataContext is the shared Model, which controls without their own
            // DataContext bind against.
            this.DataContext = Model;

            IsSelecting--;
        }

        private void HomeLocationChecked(object sender, RoutedEventArgs e)
        {
            // update the map center if enough info is available (window fully loaded)
            if (Model != null)
            {
                // Recenters on the stored home coordinates; the Model check skips this when the
                // event fires before the constructor has assigned Model.
                Map.UpdateCenter(Map.HomeLatitude, Map.HomeLongitude);
            }
        }

        private void MapProjection_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Only an added ComboBoxItem is handled; its Content string is the projection name
            // that is saved and applied.
            ComboBoxItem comboBox = e.AddedItems[0] as ComboBoxItem;
            if (comboBox != null)
            {
                // save the projection setting
                Properties.Settings.Default.MapProjection = comboBox.Content as string;

                // update the projection if enough info is available (window fully loaded)
                if (Model != null)
                {
                    Map.SetMapProjection(Properties.Settings.Default.MapProjection);
                }
            }
        }

        private void QrzPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property and cannot be data-bound, so the
            // value is copied on LostFocus.
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox != null)
            {
                Qrz.Pass = passwordBox.Password;
            }
        }

        private void QrzLoginTest_Click(object sender, RoutedEventArgs e)
        {
            // The displayed subscription expiry and lookup count are cleared before the login, so
            // previous values are not left showing while Qrz.Login runs.
            Model.QrzSubExp = "";
            Model.QrzCount = "";
            Qrz.Login();
        }

        private void ConfigOK_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Provide a band settings page for the app's bands.
        /// After item selection, set the page's DataContext to the item class object.
        /// </summary>
        private void BandListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // get the current selected class
            ListBox listBox = (ListBox)sender;
            // Items are matched by Label rather than by reference, so the grid edits the instance
            // held in Band.Bands, not merely whatever object the list box supplied.
            Band band = listBox.SelectedItem as Band;

            // set the info grid to the corresponding copy in Band.Bands
            foreach (Band item in Band.Bands)
            {
                // The first band with a matching label wins; if none matches, the grid keeps its
                // previous DataContext.
                if (item.Label == band.Label)
                {
                    IsSelecting++;
                    BandInfoGrid.DataContext = item;
                    IsSelecting--;
                    break;
                }
            }
        }

        /// <summary>
        /// When a band is disabled, offers to remove that band's spots from the Path Grid.
        /// Be sure not to do this automatically when settings are set as the app starts up.
        /// </summary>
        private void BandEnable_Checked(object sender, RoutedEventArgs e)
        {
            // Acts only on user changes, and then only when the box ends up cleared, because that
            // is when a band's spots become removable.
            if (IsSelecting == 0)
            {
                CheckBox checkBox = sender as CheckBox;
                Band band = BandListBox.SelectedItem as Band;
                if (checkBox != null && band != null && checkBox.IsChecked.HasValue && !checkBox.IsChecked.Value)
                {
                    MessageBoxResult result = System.Windows.MessageBox.Show
                        ("Remove current " + band.BandName + " spots from the Path Grid?", "Confirm", MessageBoxButton.YesNo);

                    if (result == MessageBoxResult.Yes)
                    {
                        // Matching spots are collected first and removed afterwards, since
                        // removing from a collection while enumerating it with foreach throws.
                        var toBeRemoved = new List<Spot>();
                        // The write lock keeps any other code that takes SpotLock from seeing a
                        // partial removal, and the finally block releases it even if a Remove
                        // throws.
                        MainWindow.Model.SpotLock.EnterWriteLock();
                        try
                        {
                            foreach (var spot in MainWindow.Model.SpotCollection)
                            {
                                if (spot.Band == band.BandName)
                                {
                                    toBeRemoved.Add(spot);
                                }

                            }
                            foreach (var item in toBeRemoved)
                            {
                                MainWindow.Model.SpotCollection.Remove(item);
                            }
                        }
                        finally
                        {
                            MainWindow.Model.SpotLock.ExitWriteLock();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sets the band's layer color, redraws the map shapes and refreshes the legend.
        /// </summary>
        private void BandColor_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (IsSelecting == 0)
            {
                ComboBox comboBox = sender as ComboBox;
                Band band = BandListBox.SelectedItem as Band;

                if (comboBox != null && band != null)
                {
                    // The band's layer takes the band's DxColor; the queued Update then redraws
                    // shapes with it and the legend is refreshed to match.
                    band.Layer.SetColor(band.DxColor);

                    // point chart at the new data collection (redraw shapes)
                    RequestInfo request = new RequestInfo(ViewProp.ActionType.Update, null);
                    // The redraw goes to the main window's consumer queue as an Update request
                    // with no payload instead of being drawn inside this handler.
                    MainWindow.ConsumerWorkItemQueue.QueueRequest(request, 1, 1000);

                    // update the legend
                    MainWindow.LegendDialog.Refresh();
                }
            }
        }

        /// <summary>
        /// Redraws the map shapes whenever a text item has been changed. 
        /// Be sure not to do this automatically when settings are set as the app starts up.
        /// </summary>
        private void MapUpdate_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Any edit in a bound text box queues the same Update redraw, but only when the change
            // did not come from a guarded rebinding.
            if (IsSelecting == 0)
            {
                RequestInfo request = new RequestInfo(ViewProp.ActionType.Update, null);
                MainWindow.ConsumerWorkItemQueue.QueueRequest(request, 1, 1000);
            }
        }

        /// <summary>
        /// Enforces that slices show for one band at a time, then queues a redraw whether the box
        /// was checked or cleared.
        /// </summary>
        private void ShowSlices_Checked(object sender, RoutedEventArgs e)
        {
            if (IsSelecting == 0)
            {
                CheckBox checkBox = sender as CheckBox;
                if (checkBox != null && checkBox.IsChecked.HasValue && checkBox.IsChecked.Value)
                {
                    // only allow slices to be shown for one band at a time
                    Band band = BandListBox.SelectedItem as Band;
                    if (band != null)
                    {
                        foreach (Band item in Band.Bands)
                        {
                            // Each other band already showing slices prompts separately. Example:
                            // checking 20m while 40m shows slices; Yes turns 40m off and keeps
                            // 20m, No turns 20m back off.
                            if (item.BandName != band.BandName && item.ShowSlices == true)
                            {
                                if (MessageBox.Show("You can show slices for only one band at a time. Disable slices for " + item.BandName 
                                    + "?", "ViewProp Warning", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    item.ShowSlices = false;
                                }
                                else
                                {
                                    band.ShowSlices = false;
                                }
                            }
                        }
                    }
                }

                // point chart at the new data collection (redraw shapes)
                RequestInfo request = new RequestInfo(ViewProp.ActionType.Update, null);
                MainWindow.ConsumerWorkItemQueue.QueueRequest(request, 1, 1000);
            }
        }

        /// <summary>
        /// Sets EnableLines only when the box is checked; clearing it leaves the setting unchanged
        /// but still queues a redraw.
        /// </summary>
        private void ShowLines_Checked(object sender, RoutedEventArgs e)
        {
            if (IsSelecting == 0)
            {
                CheckBox checkBox = sender as CheckBox;
                if (checkBox != null && checkBox.IsChecked.HasValue && checkBox.IsChecked.Value)
                {
                    Properties.Settings.Default.EnableLines = true;
                }

                // point chart at the new data collection (redraw shapes)
                RequestInfo request = new RequestInfo(ViewProp.ActionType.Update, null);
                MainWindow.ConsumerWorkItemQueue.QueueRequest(request, 1, 1000);
            }
        }

        /// <summary>
        /// Whenever the near-side distance is changed, redraw all slices and line shapes.
        /// </summary>
        private void NearSideDistance_Changed(object sender, RoutedEventArgs e)
        {
            // This handler has no IsSelecting guard; instead it checks MainWindow and its queue
            // for null, since the event can fire before the constructor assigns MainWindow.
            if (MainWindow != null && MainWindow.ConsumerWorkItemQueue != null)
            {
                RequestInfo request = new RequestInfo(ViewProp.ActionType.Update, null);
                MainWindow.ConsumerWorkItemQueue.QueueRequest(request, 1, 1000);
            }
        }

        private void ChartListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // get the current selected class
            ListBox listBox = (ListBox)sender;
            // When nothing is selected, filter is null and the grid is bound to null.
            Filter filter = listBox.SelectedItem as Filter;

            IsSelecting++;
            ChartInfoGrid.DataContext = filter;
            IsSelecting--;
        }

        private void ChartEnable_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void ChartName_Changed(object sender, TextChangedEventArgs e)
        {
        }


        /// <summary>
        /// Setting ChartInfo to null and then back to the same filter makes the chart see a change,
        /// so it rereads the edited label; reassigning the same object alone would not count as a
        /// change.
        /// </summary>
        private void ChartLabel_Changed(object sender, TextChangedEventArgs e)
        {
            if (IsSelecting == 0)
            {
                TextBox textBox = sender as TextBox;
                Filter filter = ChartListBox.SelectedItem as Filter;
                if (textBox != null && filter != null)
                {
                    // ChartArray is indexed like Filter.Filters, by page number and then chart
                    // number, so a filter locates its own series.
                    var timeCountSeries = Model.ChartArray[filter.PageNumber][filter.ChartNumber];
                    if ((timeCountSeries != null) && (timeCountSeries.BandChart != null))
                    {
                        timeCountSeries.BandChart.ChartInfo = null;
                        timeCountSeries.BandChart.ChartInfo = filter;
                    }

                }
            }
        }


        /// <summary>
        /// Both checks pass into an empty block, so a group edit updates no chart from here.
        /// </summary>
        private void ChartGroup_Changed(object sender, TextChangedEventArgs e)
        {
            if (IsSelecting == 0)
            {
                TextBox textBox = sender as TextBox;
                Filter filter = ChartListBox.SelectedItem as Filter;
                if (textBox != null && filter != null )
                {
                }
            }
        }

        private void ChartColor_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (IsSelecting == 0)
            {
                ComboBox comboBox = sender as ComboBox;
                Filter filter = ChartListBox.SelectedItem as Filter;

                if (comboBox != null && filter != null)
                {
                    // Same null-then-filter rebinding as a label edit, so the chart picks up the
                    // new color.
                    var timeCountSeries = Model.ChartArray[filter.PageNumber][filter.ChartNumber];
                    if ((timeCountSeries != null) && (timeCountSeries.BandChart != null))
                    {
                        timeCountSeries.BandChart.ChartInfo = null;
                        timeCountSeries.BandChart.ChartInfo = filter;
                    }
                }
            }
        }

        /// <summary>
        /// A "First" tag shows page 0's filters, and any other tag shows page 1's; either way the
        /// first chart is selected and bound.
        /// </summary>
        private void ChartPage_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                ComboBoxItem comboBoxItem = e.AddedItems[0] as ComboBoxItem;
                // The null checks cover the event firing before the list box and grid fields have
                // been assigned.
                if ((comboBoxItem != null) && (ChartListBox != null) && (ChartInfoGrid != null))
                {
                    string tag = comboBoxItem.Tag as string;
                    IsSelecting++;
                    if (tag == "First")
                    {
                        ChartListBox.ItemsSource = Filter.Filters[0];
                        ChartInfoGrid.DataContext = Filter.Filters[0][0];
                    }
                    else
                    {
                        ChartListBox.ItemsSource = Filter.Filters[1];
                        ChartInfoGrid.DataContext = Filter.Filters[1][0];
                    }
                    ChartListBox.SelectedIndex = 0;
                    // The page's own combo item text becomes the tab-name box text, which then
                    // flows into ChartTabName_Changed.
                    ChartTabName.Text = comboBoxItem.Content as string;

                    IsSelecting--;
                }
            }
        }

        /// <summary>
        /// Any page whose combo box SelectedValue is not the string "First", including a null
        /// value, stores its text as the second page's header.
        /// </summary>
        private void ChartTabName_Changed(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                string chartPage = ChartPageComboBox.SelectedValue as string;
                if (chartPage == "First")
                {
                    Properties.Settings.Default.ChartFirstHeader = textBox.Text;
                }
                else
                {
                    Properties.Settings.Default.ChartSecondHeader = textBox.Text;
                }
            }

        }

        /// <summary>
        /// Swaps the selected chart with the one before it. Example: chart 2 is swapped with chart
        /// 1, and the selection follows it to index 1.
        /// </summary>
        private void MoveUp_Clicked(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                int index = ChartListBox.SelectedIndex;
                if (index > 0)
                {
                    var firstFilter = ChartListBox.SelectedItem as Filter;
                    if (firstFilter != null)
                    {
                        var filters = Filter.Filters[firstFilter.PageNumber];
                        var secondFilter = filters[firstFilter.ChartNumber - 1];
                        SwapCharts(firstFilter, secondFilter);
                    }
                }
            }
        }

        /// <summary>
        /// The bounds check stops the last chart from moving. Example: with four filters, chart 3
        /// fails 3 &lt; 3 and nothing happens.
        /// </summary>
        private void MoveDown_Clicked(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                int index = ChartListBox.SelectedIndex;
                if (index >= 0)
                {
                    var firstFilter = ChartListBox.SelectedItem as Filter;
                    if (firstFilter != null)
                    {
                        var filters = Filter.Filters[firstFilter.PageNumber];
                        if (firstFilter.ChartNumber < (filters.Count - 1))
                        {
                            var secondFilter = filters[firstFilter.ChartNumber + 1];
                            SwapCharts(firstFilter, secondFilter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swaps two charts' positions in both Filter.Filters[page] and Model.ChartArray[page] and
        /// exchanges their ChartNumber values. The two BandChart controls stay in their slots: each
        /// series takes the control at its new index. Each control is then rebound to the filter
        /// and series that now occupy its slot, so the pair appears to trade places on screen.
        /// </summary>
        private void SwapCharts(Filter firstFilter, Filter secondFilter)
        {
            // Swap the filters
            var filters = Filter.Filters[firstFilter.PageNumber];
            var timeSeriesArray = MainWindow.Model.ChartArray[firstFilter.PageNumber];
            var firstTimeCountSeries = timeSeriesArray[firstFilter.ChartNumber];
            var secondTimeCountSeries = timeSeriesArray[secondFilter.ChartNumber];
            // Both series are assumed to belong to the same page as firstFilter; the callers only
            // pair neighbours from one page's list.
            BandChart firstChart = firstTimeCountSeries.BandChart;
            BandChart secondChart = secondTimeCountSeries.BandChart;
            int oldFirstIndex = firstFilter.ChartNumber;
            int oldSecondIndex = secondFilter.ChartNumber;
            filters[oldFirstIndex] = secondFilter;          // update filter list
            filters[oldSecondIndex] = firstFilter;
            timeSeriesArray[oldFirstIndex] = secondTimeCountSeries;       // update time series array
            timeSeriesArray[oldSecondIndex] = firstTimeCountSeries;
            firstFilter.ChartNumber = oldSecondIndex;       // update time series indices
            secondFilter.ChartNumber = oldFirstIndex;
            firstTimeCountSeries.BandChart = secondChart;    // transfer the band charts to the other TimeCountSeries objects
            secondTimeCountSeries.BandChart = firstChart;
            // Each property is cleared before it is reassigned, so every control sees a change
            // even where a property receives an object it held before.
            firstChart.ChartInfo = null;                    // rebind each band chart to its new filter and series
            firstChart.ItemsSource = null;
            firstChart.DataContext = null;
            firstChart.ChartInfo = secondFilter;
            firstChart.ItemsSource = secondTimeCountSeries;
            firstChart.DataContext = secondTimeCountSeries;
            secondChart.ChartInfo = null;
            secondChart.ItemsSource = null;
            secondChart.DataContext = null;
            secondChart.ChartInfo = firstFilter;
            secondChart.ItemsSource = firstTimeCountSeries;
            secondChart.DataContext = firstTimeCountSeries;

            // The list is rebound under the guard, and the selection moves to the moved filter's
            // new ChartNumber so the same chart stays selected.
            IsSelecting++;
            ChartListBox.ItemsSource= filters;
            ChartListBox.SelectedIndex = firstFilter.ChartNumber;
            IsSelecting--;
        }

        /// <summary>
        /// After a confirmation naming the chart, clears all data in the time series at that
        /// filter's page and chart index.
        /// </summary>
        private void ChartClear_Click(object sender, RoutedEventArgs e)
        {
            int index = ChartListBox.SelectedIndex;
            if (index >= 0)
            {
                var filter = ChartListBox.SelectedItem as Filter;
                if (filter != null)
                {
                    MessageBoxResult result = System.Windows.MessageBox.Show
                        ("Clear the '" + filter.Name + "' chart?", "Confirm", MessageBoxButton.YesNo);

                    if (result == MessageBoxResult.Yes)
                    {
                        var timeCountSeries = MainWindow.Model.ChartArray[filter.PageNumber][filter.ChartNumber];
                        timeCountSeries.ClearAll();
                    }
                }
            }
        }

        private void TelnetEnable_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void TelnetPort_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
