/*
 * Hosts the main WPF window that ties user settings, the map, the antenna editor, the log boxes
 * and the background workers together. The constructor hooks the settings events, creates the work
 * queues and builds the static Model. The Loaded handler then creates the dialogs, draws the
 * antenna fans, loads reference data and starts a Scheduler and a Consumer that are linked to each
 * other through their two queues. The start button toggles the spot sources, which all post into
 * ConsumerWorkItemQueue, and a second press stops them and joins their threads against one shared
 * five-second budget. Setting changes are range-checked before they are stored and applied to the
 * map afterwards, and antenna or lobe edits redraw the fans inside
 * Map.Atlas.Map.BeginUpdate/EndUpdate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Runtime.Caching;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using System.Configuration;

namespace ViewProp
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Public so other code can reach the consumer; it is created and started in
        /// MainWindow_Loaded and stopped either by the stop branch of StartButton_Click or when the
        /// window closes.
        /// </summary>
        public Consumer ConsumerThread { get; set; } = null;

        /// <summary>
        /// The three server readers are only created in StartButton_Click, and only for servers
        /// that are enabled and have a host and a positive port, so any of them may stay null while
        /// running.
        /// </summary>
        TelnetReader Telnet1Thread { get; set; } = null;    // Server 1 reader
        TelnetReader Telnet2Thread { get; set; } = null;
        TelnetReader Telnet3Thread { get; set; } = null;
        /// <summary>
        /// Together with SolarThread, created and started on every start press, whatever the server
        /// settings are.
        /// </summary>
        PskReporter PskReporterThread { get; set; } = null;
        Solar SolarThread { get; set; } = null;
        /// <summary>
        /// Receives SchedulerWorkItemQueue and ConsumerWorkItemQueue, so scheduled items can be
        /// handed on to the consumer.
        /// </summary>
        Scheduler SchedulerThread { get; set; } = null;
        public FileReader FileReaderThread { get; set; } = null;
        static char[] FieldSeps = { ' ', '\t', '\r', '\n', (char)0x07 };    // Some spot servers send a BELL character at the end of a line
        /// <summary>
        /// Separators for the SpotsList setting: ParseSpotList splits on any of space, comma or
        /// semicolon.
        /// </summary>
        static char[] CharSeps = { ' ', ',', ';' };

        public Config SetupDialog;
        public Legend LegendDialog;
        public About AboutDialog;
        public Load LoadDialog;

        /// <summary>
        /// Created in the constructor before InitializeComponent. All spot sources and the UI
        /// handlers post their requests here.
        /// </summary>
        public WorkItemQueue ConsumerWorkItemQueue { get; set; }
        WorkItemQueue SchedulerWorkItemQueue { get; set; }
        /// <summary>
        /// Created only by the start branch of StartButton_Click, so it stays null until the first
        /// start.
        /// </summary>
        public WorkItemQueue SpotTelnetQueue { get; set; }
        WorkItemQueue SolarWorkItemQueue { get; set; }

        TelnetSpot TelnetSpotThread { get; set; } = null;
        /// <summary>
        /// Static so that code which holds no window reference can still reach the data model. It
        /// is assigned once in the constructor.
        /// </summary>
        public static Model Model { get; set; }

        /// <summary>
        /// RawLines and DebugLines count the paragraphs added since each box was last cleared.
        /// AddSpotText, AddDebug and ClearButton_Click keep them in step with the boxes.
        /// </summary>
        int RawLines = 0;   // number of lines in Raw Box
        int DebugLines = 0; // number of lines in Debug Box
        public int MaxRawLines = 10000; // maximum lines to keep in Raw Box
        public int MaxDebugLines = 10000;   // maximum lines to keep in Debug Box

        /// <summary>
        /// Written only by PauseButton_Click. It is volatile so that a read from another thread
        /// sees the latest value.
        /// </summary>
        public static volatile bool IsPaused = false;

        public MainWindow()
        {
            // Closing is not attached here; only Loaded and Closed are wired in code.
            Loaded += new RoutedEventHandler(MainWindow_Loaded);
            Closed += new EventHandler(MainWindow_Closed);

            // Settings property notifications
            // Note that we need to set the SettingChanging event - before the PropertyChanged event occurs - so that
            //   we can cancel it if desired
            ViewProp.Properties.Settings.Default.PropertyChanged += this.Settings_PropertyChanged;
            // Both settings handlers are attached before anything else is built, so any setting
            // written later passes through validation and is then applied.
            ViewProp.Properties.Settings.Default.SettingChanging += this.Settings_SettingChanging;

            // The queues exist before InitializeComponent, so any handler raised while the XAML
            // loads that enqueues work finds a queue in place.
            ConsumerWorkItemQueue = new WorkItemQueue();
            SchedulerWorkItemQueue = new WorkItemQueue();
            SolarWorkItemQueue = new WorkItemQueue();

            InitializeComponent();

            // Built after InitializeComponent because it is given this window. Until this line
            // runs, Model is null, and the settings and checkbox handlers test for that.
            Model = new Model(this);

            // Filter.Filters is an array of filter collections, one per filter type; GetLength(0)
            // gives the number of types.
            int maxIndex = Filter.Filters.GetLength(0);
            for (int filterType = 0; filterType < maxIndex; filterType++)
            {
                // Set chart group/column asssociated with each filter
                ObservableCollection<Filter> filters = Filter.Filters[filterType];
                for (int i = 0; i < filters.Count; i++)
                {
                    // Copies each filter's stored _ChartGroup into its ChartGroup property, for
                    // every filter of every type.
                    filters[i].ChartGroup = filters[i]._ChartGroup;
                }
            }
        }



        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The spot list must be parsed before the consumer starts, because Consumer.CallStart
            // is filled from it.
            ParseSpotList();

            // Open Setup Dialog
            SetupDialog = new Config(this) {
                Owner = this
            };

            // Create About Dialog
            AboutDialog = new About {Owner = this};

            // Sort path grid by time descending initially
            SpotGrid.Items.SortDescriptions.Add(new SortDescription("UTC", ListSortDirection.Descending));

            // Open Legend Dialog
            LegendDialog = new Legend(this);
            // The legend is made a child of the main window only when LegendLinkToMain is set.
            // Otherwise it stays independent of this window.
            if (ViewProp.Properties.Settings.Default.LegendLinkToMain)
                LegendDialog.Owner = this;

            // Create Load Dialog
            LoadDialog = new Load(this);
            LoadDialog.Owner = this;

            // Slice and SpotsLayer are initialised against the map before the antenna layers are
            // created and drawn.
            Slice.Init(Map.Atlas);
            SpotsLayer.Init(Model);

            Antenna.CreateLayers();
            // The fan drawing is bracketed by BeginUpdate/EndUpdate, the same pattern every redraw
            // in this window follows.
            Map.Atlas.Map.BeginUpdate();
            Antenna.DrawAllFans();
            Map.Atlas.Map.EndUpdate();

            // Checking the first antenna raises Antenna1_Checked, which fills the antenna and lobe
            // panel from antenna 0.
            Antenna1RadioButton.IsChecked = true;

            SetupDialog.QrzPassword.Password = Qrz.Pass;

            DataContext = Model;

            // Blocks the UI thread for two seconds before Activate brings the window to the front.
            Thread.Sleep(2000);

            Activate();

            // Some startup tasks
            Qrz.CreateXmlCacheFolders( Model );
            // Prefix, zone and state data are loaded here from the files named in the settings,
            // before either worker thread starts.
            Prefix.LoadCtyDat(ViewProp.Properties.Settings.Default.CtyDatFile);
            ZoneLoc.Load(ViewProp.Properties.Settings.Default.ITUZoneFile);
            USState.Init();

            // Start Scheduler thread
            SchedulerThread = new Scheduler(Model, SchedulerWorkItemQueue, ConsumerWorkItemQueue);
            // The scheduler is started before the consumer. Each of the two is given the other's
            // queue as well as its own.
            SchedulerThread.Start();

            // Start consumer thread
            ConsumerThread = new Consumer(Model, ConsumerWorkItemQueue, SchedulerWorkItemQueue);
            ConsumerThread.Start();
        }

        /// <summary>
        /// Runs before the window closes. Cancelling here keeps the window open, and
        /// MainWindow_Closed then does not run.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ViewProp.Properties.Settings.Default.PromptOnClose)
            {
                MessageBoxResult result;
                result = MessageBox.Show("Do you really want to exit?", "Confirm exit", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Stops the telnet readers and the consumer and clears their references, then clears the
        /// map's custom layers.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            if (Telnet1Thread != null)
            {
                Telnet1Thread.Stop();
                Telnet1Thread = null;
            }
            if (Telnet2Thread != null)
            {
                Telnet2Thread.Stop();
                Telnet2Thread = null;
            }

            if (Telnet3Thread != null)
            {
                Telnet3Thread.Stop();
                Telnet3Thread = null;
            }

            if (ConsumerThread != null)
            {
                ConsumerThread.Stop();
                ConsumerThread = null;
            }

            // Dispose of Atlas
            Map.Atlas.Map.CustomLayers.Clear();
        }

        /// <summary>
        /// Runs before a setting is stored. Setting e.Cancel rejects the new value, so
        /// PropertyChanged never fires for it.
        /// </summary>
        private void Settings_SettingChanging(object sender, SettingChangingEventArgs e)
        {
            if (e.SettingName == "UserLatitude")
            {
                // The new value is cast to float. For example, 95.0 is rejected with a message and
                // the old latitude is kept.
                float newLat = (float)e.NewValue;
                if (newLat < -90 || newLat > 90)
                {
                    MessageBox.Show("Latitude must be between -90.0 and 90.0 degrees", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    e.Cancel = true;
                }
            }
            else if (e.SettingName == "UserLongitude")
            {
                // Longitude is accepted over the wider range of -180 to 180.
                float newLat = (float)e.NewValue;
                if (newLat < -180 || newLat > 180)
                {
                    MessageBox.Show("Longitude must be between -180.0 and 180.0 degrees", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs after a setting has been stored and applies it to the map. Until both Model and
        /// Map.Atlas exist, changes are ignored.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(Model == null || Map.Atlas == null))
            {
                switch (e.PropertyName)
                {
                    case nameof(Properties.Settings.Default.CqZonesVisible):
                        Map.Atlas.Map.CqZonesVisible = ViewProp.Properties.Settings.Default.CqZonesVisible;
                        break;

                    case nameof(Properties.Settings.Default.GrayLineVisible):
                        Map.Atlas.Map.GrayLineVisible = ViewProp.Properties.Settings.Default.GrayLineVisible;
                        break;

                    case nameof(Properties.Settings.Default.ItuZonesVisible):
                        Map.Atlas.Map.ItuZonesVisible = ViewProp.Properties.Settings.Default.ItuZonesVisible;
                        break;

                    case nameof(Properties.Settings.Default.MapDimmed):
                        // Dimming changes the map's look, so the fans are redrawn inside the same
                        // update bracket.
                        Map.Atlas.Map.BeginUpdate();
                        Map.Atlas.Map.Dimmed = ViewProp.Properties.Settings.Default.MapDimmed;
                        Antenna.DrawAllFans();
                        Map.Atlas.Map.EndUpdate();
                        break;

                    case nameof(Properties.Settings.Default.ShowAntennas):
                        Map.Atlas.Map.BeginUpdate();
                        Antenna.DrawAllFans();
                        Map.Atlas.Map.EndUpdate();
                        break;

                    case nameof(Properties.Settings.Default.MapHeight):
                        Map.Atlas.Height = ViewProp.Properties.Settings.Default.MapHeight;
                        break;

                    case nameof(Properties.Settings.Default.MapWidth):
                        Map.Atlas.Width = ViewProp.Properties.Settings.Default.MapWidth;
                        break;

                    case nameof(Properties.Settings.Default.MapZoom):
                        Map.Atlas.Map.Zoom = ViewProp.Properties.Settings.Default.MapZoom;
                        break;

                    case nameof(Properties.Settings.Default.MapLeft):
                        // MapLeft and MapTop move the map window only when MapSetPosition is on.
                        // Turning MapSetPosition on applies both stored values at once.
                        if (ViewProp.Properties.Settings.Default.MapSetPosition)
                            Map.Atlas.Left = ViewProp.Properties.Settings.Default.MapLeft;
                        break;

                    case nameof(Properties.Settings.Default.MapTop):
                        if (ViewProp.Properties.Settings.Default.MapSetPosition)
                            Map.Atlas.Top = ViewProp.Properties.Settings.Default.MapTop;
                        break;

                    case nameof(Properties.Settings.Default.MapSetPosition):
                        if (ViewProp.Properties.Settings.Default.MapSetPosition)
                        {
                            Map.Atlas.Left = ViewProp.Properties.Settings.Default.MapLeft;
                            Map.Atlas.Top = ViewProp.Properties.Settings.Default.MapTop;
                        }
                        break;

                    case nameof(Properties.Settings.Default.PrefixesVisible):
                        Map.Atlas.Map.BeginUpdate();
                        Map.Atlas.Map.PrefixesVisible = ViewProp.Properties.Settings.Default.PrefixesVisible;
                        Map.Atlas.Map.EndUpdate();
                        break;

                    case nameof(Properties.Settings.Default.SpotsList):
                        // Re-splits the list whenever it changes, including when the UserCallsign
                        // case below fills it.
                        ParseSpotList();
                        break;

                    case nameof(Properties.Settings.Default.UserCallsign):
                        // A new callsign fills QrzUserName and SpotsList only when they are empty.
                        // Writing SpotsList raises this handler again, which runs ParseSpotList.
                        if (string.IsNullOrEmpty(ViewProp.Properties.Settings.Default.QrzUserName))
                            ViewProp.Properties.Settings.Default.QrzUserName = ViewProp.Properties.Settings.Default.UserCallsign;
                        if (string.IsNullOrEmpty(ViewProp.Properties.Settings.Default.SpotsList))
                            ViewProp.Properties.Settings.Default.SpotsList = ViewProp.Properties.Settings.Default.UserCallsign;
                        break;

                    case nameof(Properties.Settings.Default.UserGrid):
                        string userGrid = ViewProp.Properties.Settings.Default.UserGrid;
                        // The grid is accepted when it has 4 or 6 characters, two letters and then
                        // two digits. For example "AB12" and "AB12cd" pass, while "AB1" and "1B23"
                        // are ignored.
                        if ((userGrid.Length == 4 || userGrid.Length == 6) && Char.IsLetter(userGrid, 0) && Char.IsLetter(userGrid, 1) &&
                            Char.IsDigit(userGrid, 2) && Char.IsDigit(userGrid, 3))
                        {
                            // Valid grid format
                            if (ViewProp.Properties.Settings.Default.UserLatitude == 0)
                            {
                                // Calculate lat/lon from grid
                                ViewProp.Properties.Settings.Default.UserLatitude = Call.GridToLat(userGrid);
                            }
                            if (ViewProp.Properties.Settings.Default.UserLongitude == 0)
                            {
                                ViewProp.Properties.Settings.Default.UserLongitude = Call.GridToLon(userGrid);
                            }
                        }
                        break;

                    case nameof(Properties.Settings.Default.UserLatitude):
                        Map.Atlas.Map.BeginUpdate();
                        // The home latitude also recentres the map, and the fans are redrawn
                        // because they are drawn from the home position.
                        Map.Atlas.Map.HomeLatitude = ViewProp.Properties.Settings.Default.UserLatitude;
                        Map.Atlas.Map.CenterLatitude = ViewProp.Properties.Settings.Default.UserLatitude;
                        Antenna.DrawAllFans();
                        Map.Atlas.Map.EndUpdate();
                        break;

                    case nameof(Properties.Settings.Default.UserLongitude):
                        Map.Atlas.Map.BeginUpdate();
                        Map.Atlas.Map.HomeLongitude = ViewProp.Properties.Settings.Default.UserLongitude;
                        Map.Atlas.Map.CenterLongitude = ViewProp.Properties.Settings.Default.UserLongitude;
                        Antenna.DrawAllFans();
                        Map.Atlas.Map.EndUpdate();
                        break;

                    case nameof(Properties.Settings.Default.UserLatitudeOther):
                    case nameof(Properties.Settings.Default.UserLongitudeOther):
                        // The other origin re-centres the map on its current home position.
                        Map.UpdateCenter(Map.HomeLatitude, Map.HomeLongitude);
                        break;
                }
            }
        }

        /// <summary>
        /// Fills Consumer.CallStart with the entries of the SpotsList setting. An empty list is
        /// first set to the user's callsign when one exists.
        /// </summary>
        private void ParseSpotList()
        {
            if (string.IsNullOrEmpty(ViewProp.Properties.Settings.Default.SpotsList) && !string.IsNullOrEmpty(ViewProp.Properties.Settings.Default.UserCallsign))
                // Default to user's callsign
                ViewProp.Properties.Settings.Default.SpotsList = ViewProp.Properties.Settings.Default.UserCallsign;
            // Empty entries are dropped, so for example "A, B;;C" gives the three entries A, B and
            // C.
            Consumer.CallStart = ViewProp.Properties.Settings.Default.SpotsList.Split(CharSeps, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Pausing is done by holding the lock on Consumer.PauseObj from the UI thread. The
        /// button's opacity of 0.5 is what marks the paused state.
        /// </summary>
        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (PauseButton.Opacity == 0.5)
            {
                // Monitor.Exit has to run on the thread that called Monitor.Enter. Both branches
                // run in this click handler on the UI thread, so that holds.
                Monitor.Exit(Consumer.PauseObj);
                IsPaused = false;
                PauseButton.Opacity = 1.0;
            }
            else
            {
                Monitor.Enter(Consumer.PauseObj);
                IsPaused = true;
                PauseButton.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Toggles the time markers on both charts, again using the button's opacity as the state.
        /// </summary>
        private void TimeBar_Click(object sender, RoutedEventArgs e)
        {
            if (TimeBarButton.Opacity == 0.5)
            {
                TimeBarButton.Opacity = 1.0;
                BandChartTimeRect.Visibility = System.Windows.Visibility.Visible;
                AzmChartTimeRect.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                TimeBarButton.Opacity = 0.5;
                BandChartTimeRect.Visibility = System.Windows.Visibility.Hidden;
                AzmChartTimeRect.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Checks that the callsign and the active origin are set, then starts all spot sources or,
        /// if they are running, stops them and the workers.
        /// </summary>
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(ViewProp.Properties.Settings.Default.UserCallsign))
            {
                MessageBox.Show("Please set your callsign. Click on the gear icon, then the User tab (or Setup > Configure > User).", "Setup", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (ViewProp.Properties.Settings.Default.HomeLocationUser && ViewProp.Properties.Settings.Default.UserLongitude == 0 && ViewProp.Properties.Settings.Default.UserLatitude == 0)
            {
                MessageBox.Show("Please set your Latitude and Longitude to non-zero values. Click on the gear icon, then the User tab (or Setup > Configure > User).", "Setup", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (!ViewProp.Properties.Settings.Default.HomeLocationUser && ViewProp.Properties.Settings.Default.UserLongitudeOther == 0 && ViewProp.Properties.Settings.Default.UserLatitudeOther == 0)
            {
                MessageBox.Show("Please set filter origin Latitude and Longitude to non-zero values. Click on the gear icon, then the Capture tab (or Setup > Configure > Capture).", "Setup", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                // The three items below are queued before the start/stop choice, so both branches
                // queue them.
                WorkItem workItem;

                // Clear all existing spots
                workItem = new WorkItem(ActionType.ClearAllSpots);
                ConsumerWorkItemQueue.Enqueue(workItem, 1000);

                // Clear history data in every 30 minutes
                //  Start immediate scheduled work item queue
                workItem = new WorkItem(ActionType.ClearChartColumn) { ActionTime = DateTime.UtcNow };
                SchedulerWorkItemQueue.Enqueue(workItem, 1000);

                // Then the repeater work item
                workItem = new WorkItem(ActionType.ClearChartColumn);
                DateTime utc = DateTime.UtcNow; // Current time in UTC
                // Removes the minutes and seconds, then adds 59:50. For example, 14:23:17 becomes
                // 14:59:50, and 14:59:55 first gives 14:59:50, which has already passed, so the
                // item is set for 15:29:50. After that it repeats every 30 minutes.
                DateTime next = utc - new TimeSpan(0, utc.Minute, utc.Second) + new TimeSpan(0, 59, 50);    // 10 sec to the hour
                if (utc > next)
                    next = next + TimeSpan.FromMinutes(30);
                workItem.ActionTime = next;
                workItem.RepeatInterval = TimeSpan.FromMinutes(30);
                SchedulerWorkItemQueue.Enqueue(workItem, 1000);

                // A null Telnet1Thread selects the start branch, and a non-null one the stop
                // branch.
                if (Telnet1Thread == null)
                {
                    // Start Telnet!
                    RunMenuButton.IsEnabled = false;
                    StartButton.IsEnabled = false;
                    StartButton.Opacity = 0.5;
                    // A server is started only if it is enabled, has a non-empty host and a
                    // positive port. The same test is repeated for servers 2 and 3.
                    if ((ViewProp.Properties.Settings.Default.Server1Enabled &&
                        (!String.IsNullOrEmpty(ViewProp.Properties.Settings.Default.Server1Host))) && (ViewProp.Properties.Settings.Default.Server1Port > 0))
                    {
                        Telnet1Thread = new TelnetReader(Model,ViewProp.Properties.Settings.Default.Server1Host, ViewProp.Properties.Settings.Default.Server1Port,
                            ConsumerWorkItemQueue);
                        Telnet1Thread.Start();
                    }

                    if ((ViewProp.Properties.Settings.Default.Server2Enabled &&
                        (!String.IsNullOrEmpty(ViewProp.Properties.Settings.Default.Server2Host))) && (ViewProp.Properties.Settings.Default.Server2Port > 0))
                    {
                        Telnet2Thread = new TelnetReader(Model, ViewProp.Properties.Settings.Default.Server2Host, ViewProp.Properties.Settings.Default.Server2Port,
                            ConsumerWorkItemQueue);
                        Telnet2Thread.Start();
                    }

                    if ((ViewProp.Properties.Settings.Default.Server3Enabled &&
                        (!String.IsNullOrEmpty(ViewProp.Properties.Settings.Default.Server3Host))) && (ViewProp.Properties.Settings.Default.Server3Port > 0))
                    {
                        Telnet3Thread = new TelnetReader(Model, ViewProp.Properties.Settings.Default.Server3Host, ViewProp.Properties.Settings.Default.Server3Port,
                            ConsumerWorkItemQueue);
                        Telnet3Thread.Start();
                    }

                    PskReporterThread = new PskReporter(Model, ConsumerWorkItemQueue);
                    PskReporterThread.Start();
                    SolarThread = new Solar(Model, SolarWorkItemQueue);
                    SolarThread.Start();
                    // The queue is created on every start, but the local spot server that reads it
                    // is started only when it is enabled and has a positive port.
                    SpotTelnetQueue = new WorkItemQueue();

                    if (ViewProp.Properties.Settings.Default.TelnetEnabled && ViewProp.Properties.Settings.Default.TelnetPort > 0)
                    {
                        TelnetSpotThread = new TelnetSpot(Model, @"localhost", ViewProp.Properties.Settings.Default.TelnetPort, SpotTelnetQueue);
                        TelnetSpotThread.Start();
                    }

                    // The server, telnet and load controls are locked while the sources are
                    // running.
                    SetupDialog.SpotServersGrid.IsEnabled = false;
                    SetupDialog.TelnetEnable.IsEnabled = false;
                    SetupDialog.TelnetPort.IsEnabled = false;
                    LoadMenuButton.IsEnabled = false;

                    // Switches to the path grid and shows the time bars, leaving the time bar
                    // button showing the on state.
                    PathGridTab.IsSelected = true;
                    AzmChartTimeRect.Visibility = System.Windows.Visibility.Visible;
                    BandChartTimeRect.Visibility = System.Windows.Visibility.Visible;
                    TimeBarButton.Opacity = 1.0;
                }
                else
                {
                    // Stop telnet!
                    StartButton.IsEnabled = false;
                    // Stop is called on every worker first so they can all wind down together. The
                    // joins below then wait for each in turn.
                    StartButton.Opacity = 1.0;
                    if (Telnet1Thread != null) Telnet1Thread.Stop();
                    if (Telnet2Thread != null) Telnet2Thread.Stop();
                    if (Telnet3Thread != null) Telnet3Thread.Stop();
                    if (ConsumerThread != null) ConsumerThread.Stop();
                    if (SchedulerThread != null) SchedulerThread.Stop();
                    DateTime startTime = DateTime.UtcNow;
                    // One five-second budget is shared by all the joins, measured from startTime.
                    int timeOut = 5000;
                    if (Telnet1Thread != null)
                    {
                        bool clean = Telnet1Thread.ActiveThread.Join(timeOut);
                        // A thread that is still alive after its wait is aborted, and the reader
                        // reference is cleared so a later press takes the start branch.
                        if (Telnet1Thread.ActiveThread.IsAlive)
                            Telnet1Thread.ActiveThread.Abort();
                        Telnet1Thread = null;
                    }
                    if (Telnet2Thread != null)
                    {
                        // Each later join gets whatever is left of the budget, and never less than
                        // 1 ms. For example, if the first join took 3200 ms the next gets 1800. If
                        // 6000 ms have passed, Math.Min caps the elapsed time at 5000, which
                        // leaves 0, and the wait becomes 1.
                        TimeSpan ts = DateTime.UtcNow - startTime;
                        int t = (timeOut - Math.Min((int)ts.TotalMilliseconds, timeOut));
                        t = t > 0 ? t : 1;
                        bool clean = Telnet2Thread.ActiveThread.Join(t);
                        if (Telnet2Thread.ActiveThread.IsAlive)
                            Telnet2Thread.ActiveThread.Abort();
                        Telnet2Thread = null;
                    }
                    if (Telnet3Thread != null)
                    {
                        TimeSpan ts = DateTime.UtcNow - startTime;
                        int t = (timeOut - Math.Min((int)ts.TotalMilliseconds, timeOut));
                        t = t > 0 ? t : 1;
                        bool clean = Telnet3Thread.ActiveThread.Join(t);
                        if (Telnet3Thread.ActiveThread.IsAlive)
                            Telnet3Thread.ActiveThread.Abort();
                        Telnet3Thread = null;
                    }
                    // The consumer and scheduler are joined the same way, but their references are
                    // kept.
                    if (ConsumerThread != null)
                    {
                        TimeSpan ts = DateTime.UtcNow - startTime;
                        int t = (timeOut - Math.Min((int)ts.TotalMilliseconds, timeOut));
                        t = t > 0 ? t : 1;
                        bool clean = ConsumerThread.ActiveThread.Join(t);
                        if (ConsumerThread.ActiveThread.IsAlive)
                            ConsumerThread.ActiveThread.Abort();
                    }
                    if (SchedulerThread != null)
                    {
                        TimeSpan ts = DateTime.UtcNow - startTime;
                        int t = (timeOut - Math.Min((int)ts.TotalMilliseconds, timeOut));
                        t = t > 0 ? t : 1;
                        bool clean = SchedulerThread.ActiveThread.Join(t);
                        if (SchedulerThread.ActiveThread.IsAlive)
                            SchedulerThread.ActiveThread.Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Empties both log boxes and resets their line counters so the trimming below starts again
        /// from zero.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            RawBox.Document.Blocks.Clear();
            DebugBox.Document.Blocks.Clear();
            RawLines = 0;
            DebugLines = 0;
        }

        /// <summary>
        /// Antenna 0 is the default, and the second or third radio button selects index 1 or 2.
        /// IsChecked is a nullable bool, so it is tested for null before the cast.
        /// </summary>
        private Antenna SelectedAntenna()
        {
            Antenna antenna = Antenna.Antennas[0];
            if (Antenna2RadioButton.IsChecked != null && (bool)Antenna2RadioButton.IsChecked)
                antenna = Antenna.Antennas[1];
            else if (Antenna3RadioButton.IsChecked != null && (bool)Antenna3RadioButton.IsChecked)
                antenna = Antenna.Antennas[2];

            return antenna;
        }

        /// <summary>
        /// Picks the selected lobe of the given antenna, lobe 0 unless radio 2, 3 or 4 is checked.
        /// </summary>
        private Lobe SelectedLobe(Antenna antenna)
        {
            Lobe lobe = antenna.Lobes[0];
            if (Lobe2Radio.IsChecked != null && (bool)Lobe2Radio.IsChecked)
                lobe = antenna.Lobes[1];
            else if (Lobe3Radio.IsChecked != null && (bool)Lobe3Radio.IsChecked)
                lobe = antenna.Lobes[2];
            else if (Lobe4Radio.IsChecked != null && (bool)Lobe4Radio.IsChecked)
                lobe = antenna.Lobes[3];

            return lobe;
        }

        /// <summary>
        /// Applies the slider value to the selected antenna, shows it with one decimal in the
        /// current culture and redraws only that antenna's fans.
        /// </summary>
        private void AntennaBearing_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Antenna antenna = SelectedAntenna();
            antenna.Bearing = e.NewValue;
            AntennaBearingTextBox.Text = antenna.Bearing.ToString("F1", System.Globalization.CultureInfo.CurrentCulture);
            Map.Atlas.Map.BeginUpdate();
            antenna.DrawFans();
            Map.Atlas.Map.EndUpdate();
        }

        private void SpotGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataGridRow row = e.Row;
            object item = row.Item;

            Spot spot = item as Spot;
        }

        private void EnableAntennaCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // May be raised while the window is still loading, before Model or the map exists, so
            // the redraw is skipped until both are there.
            if (!(Model == null || Map.Atlas == null))
            {
                Map.Atlas.Map.BeginUpdate();
                Antenna.DrawAllFans();
                Map.Atlas.Map.EndUpdate();
            }
        }

        /// <summary>
        /// Appends one paragraph to the raw box. Touching the document must happen on the UI
        /// thread.
        /// </summary>
        public void AddSpotText(string text)
        {
            // The box is emptied only once the count exceeds the limit. With the limit at 10000,
            // it holds up to 10001 lines and the next call clears it before adding.
            if (RawLines > MaxRawLines)
            {
                // Clear the box if it is too long
                RawBox.Document.Blocks.Clear();
                RawLines = 0;
            }

            RawBox.Document.Blocks.Add(new Paragraph(new Run(text)));
            ++RawLines;
        }

        public void AddDebug(string text)
        {
            // Uses the same trimming rule as AddSpotText, applied to the debug box.
            if (DebugLines > MaxDebugLines)
            {
                // Clear the box if it is too long
                DebugBox.Document.Blocks.Clear();
                DebugLines = 0;
            }

            DebugBox.Document.Blocks.Add(new Paragraph(new Run(text)));
            ++DebugLines;
        }

        private void GridSelection_Changed(object sender, SelectionChangedEventArgs e)
        {

            System.Collections.IList items = e.AddedItems;
        }

        // Antenna Events

        private void Antenna1_Checked(object sender, RoutedEventArgs e)
        {
            SetAntennaArea(0);
        }

        private void Antenna2_Checked(object sender, RoutedEventArgs e)
        {
            SetAntennaArea(1);
        }

        private void Antenna3_Checked(object sender, RoutedEventArgs e)
        {
            SetAntennaArea(2);
        }

        /// <summary>
        /// Loads the given antenna's settings into the panel, then selects lobe 1 for it.
        /// </summary>
        private void SetAntennaArea(int antNum)
        {
            if (Antenna.Antennas != null)
            {
                Antenna antenna = Antenna.Antennas[antNum];
                // Set GUI values from antenna attributes
                AntennaEnabledCheckBox.IsChecked = antenna.IsActive;
                AntennaNameTextBox.Text = antenna.Name;
                AntennaBearingTextBox.Text = antenna.Bearing.ToString("F1", System.Globalization.CultureInfo.CurrentCulture);
                AntennaBearingSlider.Value = antenna.Bearing;
            }

            // Clearing and then setting the radio button makes Checked fire even if it was already
            // checked, so SetLobeArea(0) reloads the lobe fields for the newly selected antenna.
            Lobe1Radio.IsChecked = false;
            Lobe1Radio.IsChecked = true;
        }

        private void Lobe1Checked(object sender, RoutedEventArgs e)
        {
            SetLobeArea(0);
        }


        private void Lobe2Checked(object sender, RoutedEventArgs e)
        {
            SetLobeArea(1);
        }

        private void Lobe3Checked(object sender, RoutedEventArgs e)
        {
            SetLobeArea(2);
        }

        private void Lobe4Checked(object sender, RoutedEventArgs e)
        {
            SetLobeArea(3);
        }

        /// <summary>
        /// Fills the lobe controls from the given lobe of the selected antenna.
        /// </summary>
        private void SetLobeArea(int lobeNum)
        {
            Antenna antenna = SelectedAntenna();
            Lobe lobe = antenna.Lobes[lobeNum];
            if (lobe != null)
            {
                // Set GUI values from lobe attributes
                LobeEnabled.IsChecked = lobe.IsActive;
                LobeNameTextBox.Text = lobe.Name;
                LobeOffsetTextBox.Text = lobe.BearingOffset.ToString("F1", System.Globalization.CultureInfo.CurrentCulture);
                LobeWidthTextBox.Text = lobe.Fov.ToString("F1", System.Globalization.CultureInfo.CurrentCulture);
                // The shade is turned into a string so it can match the combo box's SelectedValue.
                LobeShadeComboBox.SelectedValue = lobe.Shade.ToString();
            }
        }

        private void AntennaName_LostFocus(object sender, RoutedEventArgs e)
        {
            Antenna antenna = SelectedAntenna();
            antenna.Name = AntennaNameTextBox.Text;
        }

        /// <summary>
        /// Parses the text in the current culture. A value outside 0 to below 360 becomes 0, for
        /// example 400 gives 0.0. Text that cannot be parsed only shows the message and leaves the
        /// antenna unchanged.
        /// </summary>
        private void AntennaBearing_LostFocus(object sender, RoutedEventArgs e)
        {
            Antenna antenna = SelectedAntenna();
            try
            {
                double bearing = Convert.ToDouble(AntennaBearingTextBox.Text, System.Globalization.CultureInfo.CurrentCulture);
                if (bearing < 0 || bearing >= 360)
                {
                    bearing = 0;
                    AntennaBearingTextBox.Text = bearing.ToString("F1", System.Globalization.CultureInfo.CurrentCulture);
                    MessageBox.Show("Please enter a number between 0 and 359.9 degrees", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                antenna.Bearing = bearing;
                // The slider is kept in step with the value stored on the antenna.
                AntennaBearingSlider.Value = bearing;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Please enter a number between 0 and 359.9 degrees", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Shows or hides the selected antenna and redraws its fans. A null IsChecked counts as
        /// false.
        /// </summary>
        private void AntennaEnabled_Checked(object sender, RoutedEventArgs e)
        {
            Antenna antenna = SelectedAntenna();
            antenna.IsActive = AntennaEnabledCheckBox.IsChecked.GetValueOrDefault();
            Map.Atlas.Map.BeginUpdate();
            antenna.DrawFans();
            Map.Atlas.Map.EndUpdate();
        }

        /// <summary>
        /// Enables or disables the selected lobe of the selected antenna and redraws that antenna.
        /// </summary>
        private void LobeEnabled_Checked(object sender, RoutedEventArgs e)
        {
            Antenna antenna = SelectedAntenna();
            Lobe lobe = SelectedLobe(antenna);
            lobe.IsActive = LobeEnabled.IsChecked.GetValueOrDefault();
            Map.Atlas.Map.BeginUpdate();
            antenna.DrawFans();
            Map.Atlas.Map.EndUpdate();
        }

        private void LobeName_LostFocus(object sender, RoutedEventArgs e)
        {
            Antenna antenna = SelectedAntenna();
            Lobe lobe = SelectedLobe(antenna);
            lobe.Name = LobeNameTextBox.Text;
        }

        /// <summary>
        /// Uses the same range rule as the bearing, 0 to below 360, with out-of-range values reset
        /// to 0. The fans are redrawn only after a successful parse.
        /// </summary>
        private void LobeOffset_LostFocus(object sender, RoutedEventArgs e)
        {
            Antenna antenna = SelectedAntenna();
            Lobe lobe = SelectedLobe(antenna);
            try
            {
                double offset = Convert.ToDouble(LobeOffsetTextBox.Text, System.Globalization.CultureInfo.CurrentCulture);
                if (offset < 0 || offset >= 360)
                {
                    offset = 0;
                    LobeOffsetTextBox.Text = offset.ToString("F1", System.Globalization.CultureInfo.CurrentCulture);
                    MessageBox.Show("Please enter a number between 0 and 359.9 degrees", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                lobe.BearingOffset = offset;
                Map.Atlas.Map.BeginUpdate();
                antenna.DrawFans();
                Map.Atlas.Map.EndUpdate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Please enter a number between 0 and 359.9 degrees", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The lobe width follows the same rules and redraw as the offset.
        /// </summary>
        private void LobeWidth_LostFocus(object sender, RoutedEventArgs e)
        {
            Antenna antenna = SelectedAntenna();
            Lobe lobe = SelectedLobe(antenna);

            try
            {
                double fov = Convert.ToDouble(LobeWidthTextBox.Text);
                if (fov < 0 || fov >= 360)
                {
                    fov = 0;
                    LobeWidthTextBox.Text = fov.ToString("F1", System.Globalization.CultureInfo.CurrentCulture);
                    MessageBox.Show("Please enter a number between 0 and 359.9 degrees", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                lobe.Fov = fov;
                Map.Atlas.Map.BeginUpdate();
                antenna.DrawFans();
                Map.Atlas.Map.EndUpdate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Please enter a number between 0 and 359.9 degrees", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Only the first newly selected item is used. Its text content is converted to an sbyte
        /// shade before the selected antenna is redrawn.
        /// </summary>
        private void LobeShade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Antenna antenna = SelectedAntenna();
            Lobe lobe = SelectedLobe(antenna);
            ComboBoxItem item = e.AddedItems[0] as ComboBoxItem;
            if (item != null)
            {
                string shade = item.Content as String;
                if (shade != null)
                {
                    lobe.Shade = Convert.ToSByte(shade);
                    Map.Atlas.Map.BeginUpdate();
                    antenna.DrawFans();
                    Map.Atlas.Map.EndUpdate();
                }
            }
        }
        /// <summary>
        /// Passes the grid's new actual size to every series in Model.ChartArray[1].
        /// </summary>
        private void AzmTimeGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double w = AzmTimeGrid.ActualWidth;
            double h = AzmTimeGrid.ActualHeight;
            TimeCountSeries[] tcsa = Model.ChartArray[1];
            for (int i = 0; i < tcsa.Length; i++)
            {
                tcsa[i].Resize(w, h);
            }
        }

        private void ShowSkimmersCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Posts an UpdateWithSkimmers request to the consumer queue. The near-side checkbox
            // below posts a plain Update instead.
            RequestInfo info = new RequestInfo( ActionType.UpdateWithSkimmers, null );
            ConsumerWorkItemQueue.QueueRequest(info, 1, 1000);
        }

        private void ShowNearSideCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            RequestInfo info = new RequestInfo(ActionType.Update, null);
            ConsumerWorkItemQueue.QueueRequest(info, 1, 1000);
        }

        private void ShowLinesCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Skipped while the window is loading. Once it has loaded, an Update request is always
            // queued, whether the item was checked or cleared.
            if (this.IsLoaded)
            {
                RadMenuItem menuItem = sender as RadMenuItem;
                if (menuItem != null)
                {
                    if (menuItem.IsChecked)
                    {
                        // When lines are being turned on but no band has ShowLines set, the user
                        // is asked whether to enable lines for every band.
                        bool foundShowLines = false;
                        foreach (Band b in Band.Bands)
                        {
                            if (b.ShowLines)
                            {
                                foundShowLines = true;
                                break;
                            }
                        }
                        if (!foundShowLines)
                        {
                            // Check for any bands with lines enabled
                            MessageBoxResult result = MessageBox.Show("Lines are not currently enabled for any band. Enable lines for all bands?",
                                "Show Lines", MessageBoxButton.YesNo);
                            if (result == MessageBoxResult.Yes)
                            {
                                // Set all bands - user can set/clear per band later on Graph dialog
                                foreach (Band b in Band.Bands)
                                {
                                    b.ShowLines = true;
                                }
                            }
                        }
                    }
                }
                RequestInfo info = new RequestInfo(ActionType.Update, null);
                ConsumerWorkItemQueue.QueueRequest(info, 1, 1000);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closing, which may prompt the user, before Closed stops the workers.
            Close();
        }

        private void Configure_Click(object sender, RoutedEventArgs e)
        {
            // The dialogs are single instances created in MainWindow_Loaded and shown modeless, so
            // the same window is reused each time.
            SetupDialog.Show();
        }

        private void Legend_Click(object sender, RoutedEventArgs e)
        {
            LegendDialog.Show();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {

        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutDialog.Show();
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            LoadDialog.Show();
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void DebugTab_IsActiveChanged(object sender, EventArgs e)
        {

        }

        private void PathGridTab_IsSelectedChanged(object sender, RadSelectionChangedEventArgs e)
        {
            // The status text element may not exist yet when this event fires, so it is checked
            // for null first.
            if (StatusBarText != null)
            {
                if (PathGridTab.IsSelected)
                {
                    // Shows the sorting hint only while the path grid tab is selected and clears
                    // it otherwise.
                    StatusBarText.Text = "Click column headers to sort; shift-click to sort by more than one column; click and drag to change column order.";
                }
                else
                {
                    StatusBarText.Text = String.Empty;
                }
            }
        }

        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            // Persists the state through State.Save, then confirms to the user.
            State.Save();
            MessageBox.Show("Settings saved.", "ViewProp", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result;
            // After confirmation, queues ClearAllSpots, the same item the start button sends. As
            // the prompt says, the charts are left as they are.
            result = MessageBox.Show("Delete all entries from the Path Grid and the Map? (Charts will not change)",
                "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Clear all existing spots
                WorkItem workItem = new WorkItem(ActionType.ClearAllSpots);
                ConsumerWorkItemQueue.Enqueue(workItem, 1000);
            }
        }
        private void PathGridGrouping_Checked(object sender, RoutedEventArgs e)
        {

        }

    }
}
