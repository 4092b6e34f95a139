/*
 * Runs the background consumer that turns queued work items into displayed, logged and charted
 * spots. On start it makes sure the log folder exists and puts repeating timed items on the
 * scheduler queue. It then blocks on its own queue and handles each item in turn. Raw spot lines
 * are appended to a log file named for the current UTC day. Each spot goes through Process, which
 * filters it, adds it to its band's layer, counts it on the matching charts and updates the shared
 * spot collection on the UI thread under SpotLock. Process also schedules the spot's later
 * removal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Threading;
using System.Linq;
using System.Collections.ObjectModel;
using System.Text;

using Microsoft.Win32;
using Telerik.Windows.Controls;

using Newtonsoft.Json;

namespace ViewProp
{
    // Consumer thread that handles work items of actions that come from the producer thread.

    public class Consumer : WorkerThread
    {
        /// <summary>
        /// Queue that receives timed work items: the repeating items set up at the start of Work
        /// and one RemoveOldSpots item per live spot.
        /// </summary>
        private WorkItemQueue SchedulerWorkItemQueue { get; set; }

        /// <summary>
        /// Call prefixes that Process compares, case-insensitively, against the start of both the
        /// DE and the DX callsign when the spots-list setting is on and SpotsList is not empty. A
        /// spot matching either call passes.
        /// </summary>
        public static string[] CallStart { get; set; }

        /// <summary>
        /// Pause gate: while another thread holds this monitor, the consumer blocks at its Enter
        /// just before taking the next work item. It releases the monitor at once, so it never
        /// holds it while working.
        /// </summary>
        public static object PauseObj = new object();

        /// <summary>
        /// The consumer queue goes to the base class and is read back as WorkItemQueue in Work; the
        /// scheduler queue is kept for posting timed items.
        /// </summary>
        public Consumer (Model model, WorkItemQueue consumerWorkItemQueue, WorkItemQueue schedulerWorkItemQueue) :
            base(model, consumerWorkItemQueue, "Consumer")
        {
            SchedulerWorkItemQueue = schedulerWorkItemQueue;
        }

        /// <summary>
        /// Runs until ExitFlag is set. The outer loop owns the day's log file and the inner loop
        /// handles one work item per pass. hasChanged, isUpdate, firstLine and lastSpotTime live
        /// across passes, so a change made while handling one item takes effect at the top of the
        /// next pass.
        /// </summary>
        protected override void Work ()
        {
            bool hasChanged = false;
            DateTime lastChange = DateTime.UtcNow;
            DateTime lastDate = DateTime.UtcNow;
            TimeSpan minUpdateInterval = TimeSpan.FromSeconds (Properties.Settings.Default.MinUpdateInterval);
            TimeSpan maxUpdateInterval = TimeSpan.FromMinutes (Properties.Settings.Default.MaxUpdateInterval);
            bool firstLine = true;
            bool isUpdate = false;

            // Log files live under the application data path, in the folder named by the LogFolder
            // setting.
            string docPath = State.AppDataPath ();
            string logFolder = Path.Combine (docPath, Properties.Settings.Default.LogFolder);

            if (!Directory.Exists (logFolder)) {
                Directory.CreateDirectory (logFolder);
            }

            // Periodically update RBN skimmer info.
            if (RbnSkimmerInfo.Update ()) {
                // The RBN refresh is scheduled only when the first update returns true; it first
                // fires 360 minutes from now and then repeats every 360 minutes.
                TimeSpan rbnInfoUpdate = TimeSpan.FromMinutes (360.0);
                WorkItem wi = new WorkItem (ActionType.RbnInfoUpdate) {
                    ActionTime = DateTime.UtcNow + rbnInfoUpdate,
                    RepeatInterval = rbnInfoUpdate
                };
                SchedulerWorkItemQueue.Enqueue (wi, 1000);
            }

            // The backlog update first fires two seconds from now and repeats every two seconds.
            TimeSpan fiveSecondsSpan = TimeSpan.FromSeconds (2);
            WorkItem updateBacklogWork = new WorkItem (ActionType.UpdateBacklog) {
                ActionTime = DateTime.UtcNow + fiveSecondsSpan,
                RepeatInterval = fiveSecondsSpan
            };
            SchedulerWorkItemQueue.Enqueue (updateBacklogWork, 1000);

            // ActionTime is now, so the time bar updates at once and then every 60 seconds.
            WorkItem updateTimeBarWork = new WorkItem (ActionType.UpdateTimeBar) {
                ActionTime = DateTime.UtcNow,
                RepeatInterval = TimeSpan.FromSeconds (60.0) // update every minute
            };
            SchedulerWorkItemQueue.Enqueue (updateTimeBarWork, 1000);

            DateTime lastSpotTime = DateTime.UtcNow;

            // Each pass of this loop opens the log for the current UTC date, with a name of the
            // form yyyy-MM-dd.txt. FileMode.Append keeps earlier entries when the program restarts
            // on the same day.
            while (!ExitFlag) {
                string filename = DateTime.UtcNow.ToDateString () + ".txt";
                string logFile = Path.Combine (logFolder, filename);

                using (FileStream fs = new FileStream (logFile, FileMode.Append, FileAccess.Write)) {
                    using (StreamWriter sw = new StreamWriter (fs)) {
                        while (!ExitFlag) {
                            Spot spot = null;

                            DateTime now = DateTime.UtcNow;

                            // Detect date roll-over.
                            if (now.Date != lastDate.Date) {
                                lastDate = now;
                                // Leaving the inner loop disposes the writer and the stream. The
                                // outer loop then opens the file for the new day.
                                break;
                            }
                            lastDate = now;

                            // Detect time since last change.
                            TimeSpan span = now - lastChange;

                            string line = string.Empty;  // save for debugging
                            try {
                                // Force a vacuuming layer update if appropriate.
                                if (isUpdate || hasChanged) {
                                    // Runs before the blocking dequeue, so the layer update that
                                    // follows a changed or update item happens before the consumer
                                    // waits again.
                                    SpotsLayer.Update (this.Model, lastSpotTime);
                                    lastChange = now;
                                    hasChanged = false;
                                    isUpdate = false;
                                }

                                // Acquiring and at once releasing the shared monitor makes this
                                // thread wait here while another thread holds PauseObj.
                                Monitor.Enter (PauseObj);
                                Monitor.Exit (PauseObj);
                                // Get next work item, stalling if the queue is empty.
                                WorkItem workItem = WorkItemQueue.Dequeue (-1);

                                switch (workItem.Action) {
                                    default:
                                        break;

                                    case ActionType.RemoveAndUpdate:
                                        // Every band's layer drops its old spots. isUpdate then
                                        // forces a layer update on the next pass.
                                        foreach (Band band in Band.Bands) {
                                            band.Layer.RemoveOldSpots (Model.Dispatcher, Model.SpotCollection);
                                        }

                                        // Note that should actually be obtained by having the time removed by the layer.
                                        lastSpotTime = now;

                                        isUpdate = true;
                                        break;

                                    case ActionType.ClearAllSpots:
                                        foreach (Band band in Band.Bands) {
                                            band.Layer.RemoveAllSpots (Model.Dispatcher, Model.SpotCollection);
                                        }

                                        lastSpotTime = now;
                                        isUpdate = true;
                                        break;

                                    case ActionType.UpdateWithSkimmers:
                                        // The flag is only ever set here, never cleared. The
                                        // update itself happens through isUpdate.
                                        if (!RbnSkimmerInfo.IsRbnInfoStored) {
                                            RbnSkimmerInfo.IsRbnInfoStored = true;
                                        }

                                        isUpdate = true;
                                        break;

                                    case ActionType.Update:
                                        isUpdate = true;
                                        break;

                                    case ActionType.Spot:               // low priority spot
                                        foreach (RequestInfo info in workItem.RequestInfoList) {
                                            line = info.Line;

                                            // Remove the bell if any in the spot
                                            line = line.Replace ("\u0007", "");

                                            // Dispatcher.Invoke is synchronous, so the lambda
                                            // reads the current value of line before the loop
                                            // moves on.
                                            if (Properties.Settings.Default.ShowSpots) {
                                                this.Model.Dispatcher.Invoke ((System.Action)(() => {
                                                    this.Model.Main.AddSpotText (line);
                                                }));
                                            }

                                            // Filter for spots only.
                                            if (line.StartsWith ("DX de ", StringComparison.InvariantCultureIgnoreCase)) {
                                                // Only lines that start with "DX de " in any case
                                                // are parsed, logged and processed. Other lines are
                                                // at most echoed to the spot text.
                                                spot = new Spot (line);
                                                spot.Log (sw);
                                                lastSpotTime = now;
                                                Process (spot, workItem.Action, ref hasChanged, ref firstLine);
                                            }
                                        }
                                        break;

                                    case ActionType.DirectSpot:         // high priority spot
                                        foreach (RequestInfo info in workItem.RequestInfoList) {
                                            // Direct items already carry a parsed Spot, so there
                                            // is no parsing and no bell removal. The spot is
                                            // logged and processed as given.
                                            spot = info.Spot;
                                            line = info.Line;

                                            if (Properties.Settings.Default.ShowSpots) {
                                                this.Model.Dispatcher.Invoke ((System.Action)(() => {
                                                    this.Model.Main.AddSpotText (line);
                                                }));
                                            }

                                            spot.Log (sw);
                                            lastSpotTime = now;
                                            Process (spot, workItem.Action, ref hasChanged, ref firstLine);
                                        }
                                        break;

                                    case ActionType.ImportSpot:         // import
                                        foreach (RequestInfo info in workItem.RequestInfoList) {
                                            if (info.Spot != null) {
                                                spot = info.Spot;

                                                if (Properties.Settings.Default.ShowSpots) {
                                                    if (info.Line != null) {
                                                        this.Model.Dispatcher.Invoke ((System.Action)(() => {
                                                            this.Model.Main.AddSpotText (info.Line);
                                                        }));
                                                    }
                                                }

                                                // Imported spots take lastSpotTime from their own
                                                // UTC time rather than from the clock. hasChanged is
                                                // then cleared after each one, so imports alone do
                                                // not trigger the layer update at the top of the
                                                // loop.
                                                lastSpotTime = spot.UTC;
                                                Process (spot, workItem.Action, ref hasChanged, ref firstLine);
                                                hasChanged = false;
                                            }
                                        }
                                        break;
                                }
                            }
                            catch (Exception ex) {
                                // Any failure while handling an item is reported to the debug view
                                // together with the last raw line, and the loop goes on with the
                                // next item.
                                this.Model.Dispatcher.Invoke ((System.Action)(() => {
                                    this.Model.Main.AddDebug (DateTime.UtcNow.ToString () + ": last line = " + line);
                                    this.Model.Main.AddDebug (DateTime.UtcNow.ToString() + ": consumer thread: "+ ex.Message + "\n" + ex.StackTrace);
                                }));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters one spot and, if it passes, places it. The checks run in order: unknown DE or DX
        /// prefix, empty type or ignored HR type, unknown or disabled band, missing layer or exact
        /// duplicate, call-start list, then distance. Any failed check jumps to Done and returns
        /// false. A spot that passes is offered to the band layer and counted on each matching
        /// filter's chart. For Spot and DirectSpot items, its removal is then scheduled. hasChanged
        /// and isFirstLine are shared with Work by reference.
        /// </summary>
        private bool Process (Spot spot, ActionType actionType, ref bool hasChanged, ref bool isFirstLine)
        {
            bool isAdded = false;
            bool isProcessed = false;

            // A null prefix means the callsign could not be matched to a prefix. Such spots are
            // reported only when ShowSpots is on and are never added.
            if (spot.DE.Prefix == null) {
                if (Properties.Settings.Default.ShowSpots) {
                    this.Model.Dispatcher.Invoke ((System.Action)(() => {
                        this.Model.Main.AddSpotText ("Unknown DE call: " + spot.DE.Callsign);
                    }));
                }

                goto Done;
            }

            if (spot.DX.Prefix == null) {
                if (Properties.Settings.Default.ShowSpots) {
                    this.Model.Dispatcher.Invoke ((System.Action)(() => {
                        this.Model.Main.AddSpotText ("Unknown DX call: " + spot.DX.Callsign);
                    }));
                }

                goto Done;
            }

            // Filter for ignores of unknown spot types or SKIP_CALL_HEARD
            if (string.IsNullOrEmpty (spot.Type) ||
                (spot.Type == "HR" && Properties.Settings.Default.IgnoreCallHeard)) {
                // Diagnostic "filtered out" messages are shown only when the ShowDist setting is
                // on.
                if (Properties.Settings.Default.ShowDist) {
                    this.Model.Dispatcher.Invoke ((System.Action)(() => {
                        this.Model.Main.AddSpotText (string.Format ("filtered out: call heard or unknown spot type"));
                    }));
                }

                goto Done;
            }

            // Filter for unknown and for excluded bands.
            Band band = Band.Lookup (spot.Freq);
            // Band.Lookup maps the frequency to a band. A null result or a disabled band stops the
            // spot here.
            if (band == null) {
                if (Properties.Settings.Default.ShowDist) {
                    this.Model.Dispatcher.Invoke ((System.Action)(() => {
                        this.Model.Main.AddSpotText (string.Format ("filtered out: unknown band"));
                    }));
                }

                goto Done;
            }

            if (!band.IsEnabled) {
                if (Properties.Settings.Default.ShowDist) {
                    this.Model.Dispatcher.Invoke ((System.Action)(() => {
                        this.Model.Main.AddSpotText (string.Format ("filtered out: band not enabled"));
                    }));
                }

                goto Done;
            }

            SpotsLayer layer = band.Layer;

            // A band without a layer is reported the same way as an exact duplicate.
            if (layer == null || layer.CheckExactDupe (spot)) {
                if (Properties.Settings.Default.ShowDist) {
                    this.Model.Dispatcher.Invoke ((System.Action)(() => {
                        this.Model.Main.AddSpotText (string.Format ("filtered out: exact duplicate"));
                    }));
                }

                goto Done;
            }

            // Found a spot to use.

            spot.DE.FillIn (this.Model, false);

            // Machine-generated spots also register their DE station as a skimmer. Registering a
            // new one marks a change.
            if (spot.IsMachine) {
                hasChanged |= SpotsLayer.AddSkimmer (spot.DE);
            }

            // If the spots must be from list, then check for it here.
            if (Properties.Settings.Default.ShowSpotsList &&
                !string.IsNullOrEmpty (Properties.Settings.Default.SpotsList)) {
                // Perform a case-insensititive match of the first character(s).
                bool isListed = false;
                // The first matching prefix ends the search. No match means the spot is dropped.
                foreach (string cs in CallStart) {
                    if (spot.DE.Callsign.StartsWith (cs, StringComparison.InvariantCultureIgnoreCase) ||
                        spot.DX.Callsign.StartsWith (cs, StringComparison.InvariantCultureIgnoreCase)) {
                        isListed = true;
                        break;
                    }
                }

                if (!isListed) {
                    if (Properties.Settings.Default.ShowDist) {
                        this.Model.Dispatcher.Invoke ((System.Action)(() => {
                            this.Model.Main.AddSpotText (string.Format ("filtered out: no match in DE or DX starts with"));
                        }));
                    }

                    goto Done;
                }
            }

            // The distance filter keeps spots where the DX or the DE station is near home. For
            // example, with MinDistance 500, filled DX data, dxDist 3000 and deDist 400, minDist
            // is 400 and the coarse check passes. The spot is then dropped if the DE-to-DX
            // distance is below minDist times SkimToSpotDistFactor; a factor of 2 gives a
            // threshold of 800.
            if (Properties.Settings.Default.ShowSpotsNearby) {

                spot.DX.FillIn (this.Model, true);

                double dxDist = ZoneLoc.Distance (Map.HomeLatitude, Map.HomeLongitude, spot.DX.Lat, spot.DX.Lon);
                double deDist = ZoneLoc.Distance (Map.HomeLatitude, Map.HomeLongitude, spot.DE.Lat, spot.DE.Lon);
                double minDist = Math.Min (dxDist, deDist);

                // When the DX station lacks filled data its location is coarser, so a wider bound
                // of 2500 is used first. After the fuller lookup below, MinDistance applies.
                if ((!spot.DX.Filled && (minDist > 2500.0)) ||
                    (spot.DX.Filled && (minDist > Properties.Settings.Default.MinDistance))) {
                    if (Properties.Settings.Default.ShowDist) {
                        this.Model.Dispatcher.Invoke ((System.Action)(() => {
                            this.Model.Main.AddSpotText (string.Format ("filtered out by coarse distance: {4}, home to {0} = {1:0}, to {2} = {3:0}",
                                                     spot.DE.Callsign,
                                                     deDist,
                                                     spot.DX.Callsign,
                                                     dxDist,
                                                     spot.DX.Filled ? "with qrz.com data" : "without qrz.com data"));
                        }));
                    }

                    goto Done;
                }

                // If the DX station hasn't been filled in, then look up their grid data.
                if (!spot.DX.Filled) {
                    // deDist is kept and only dxDist is recomputed after the fuller lookup.
                    spot.DX.FillIn (this.Model, false);

                    dxDist = ZoneLoc.Distance (Map.HomeLatitude, Map.HomeLongitude, spot.DX.Lat, spot.DX.Lon);
                    minDist = Math.Min (dxDist, deDist);

                    if (minDist > Properties.Settings.Default.MinDistance) {
                        if (Properties.Settings.Default.ShowDist) {
                            this.Model.Dispatcher.Invoke ((System.Action)(() => {
                                this.Model.Main.AddSpotText (string.Format ("filtered out by distance, home to {0} = {1:0}, to {2} = {3:0}",
                                spot.DE.Callsign,
                                deDist,
                                spot.DX.Callsign,
                                dxDist));
                            }));
                        }

                        goto Done;
                    }
                }

                // DE-to-DX distance, which is compared with a threshold scaled from the nearer
                // end's distance to home.
                double dist = ZoneLoc.Distance (spot.DX.Lat, spot.DX.Lon, spot.DE.Lat, spot.DE.Lon);
                double skimToSpotDistThreshold = minDist * Properties.Settings.Default.SkimToSpotDistFactor;

                if (dist < skimToSpotDistThreshold) {
                    if (Properties.Settings.Default.ShowDist) {
                        this.Model.Dispatcher.Invoke ((System.Action)(() => {
                            this.Model.Main.AddSpotText (string.Format ("filtered out, too close: {0} to {1} distance = {2:0}, thresh = {3:0}",
                                     spot.DE.Callsign,
                                     spot.DX.Callsign,
                                     dist,
                                     skimToSpotDistThreshold));
                        }));
                    }

                    goto Done;
                }

                // If DX in area and DE out of area, set type to HF+ and plot the DE station.
                if (dxDist < Properties.Settings.Default.MinDistance &&
                    deDist > Properties.Settings.Default.MinDistance) {
                    // The "+" suffix marks a spot whose DX is near home and whose DE is far away,
                    // and the DE station becomes the plotted one. For example, dxDist 300 and
                    // deDist 3000 with MinDistance 500 gives type "HF+". Types ending in "+" are
                    // later forwarded to telnet only under the conditions checked below.
                    spot.Type += "+";
                    spot.Plot = spot.DE;
                }

                if (Properties.Settings.Default.ShowDist) {
                    this.Model.Dispatcher.Invoke ((System.Action)(() => {
                        this.Model.Main.AddSpotText (string.Format ("distance capture passed: home to {0} = {1:0}, to {2} = {3:0}, between = {4:0}",
                                 spot.DE.Callsign,
                                 deDist,
                                 spot.DX.Callsign,
                                 dxDist,
                                 dist));
                    }));
                }
            }
            else {
                // Without the nearby filter, the DX station is filled in and no distance checks
                // are made.
                spot.DX.FillIn (this.Model, false);
            }

            // Area and sub-area come from whichever station is plotted, which may be DE after the
            // "+" step above.
            spot.Area = spot.Plot.Prefix.PrimaryPrefix;
            spot.Sub = spot.Plot.Subcall;
            // Seconds since UTC midnight, from 0 to 86399; 13:45:30 gives 49530. This is the
            // bucket each matching chart increments.
            int seconds = (int)spot.UTC.TimeOfDay.TotalSeconds;
            Spot removed = null;

            // AddSpot may reject the spot or replace an older one. A replaced spot comes back in
            // removed and is taken out of the shared collection below.
            isAdded = layer.AddSpot (spot, out removed);
            if (isAdded) {
                hasChanged = true;
                bool isPathGrid = false;
                spot.IsMap = false;
                // sb collects path-grid filter names, ss1 map filters and ss2 filters that are
                // neither. One path-grid filter A alone yields "charts for: DE DX: grid: A; map:
                // None; chart only: None".
                StringBuilder sb = null, ss1 = null, ss2 = null;
                bool first = true, first1 = true, first2 = true;

                if (Properties.Settings.Default.ShowFilterOther) {
                    sb = new StringBuilder ();
                    ss1 = new StringBuilder ();
                    ss2 = new StringBuilder ();
                    sb.Append ("charts for: ");
                    sb.Append (spot.DE.Callsign);
                    sb.Append (' ');
                    sb.Append (spot.DX.Callsign);
                    sb.Append (": grid: ");
                    ss1.Append ("map: ");
                    ss2.Append ("chart only: ");
                }
                // Every matching filter in every filter group adds its flags to the spot and bumps
                // its chart. The flags are OR-ed, so one matching filter is enough to set each
                // one.
                foreach (ObservableCollection<Filter> filters in Filter.Filters) {
                    foreach (Filter filter in filters) {
                        if (filter.IsMatch (spot)) {
                            if (Properties.Settings.Default.ShowFilterOther) {
                                if (filter.IsPathGrid) {
                                    if (first) {
                                        first = false;
                                    }
                                    else {
                                        sb.Append (", ");
                                    }
                                    sb.Append (filter.Name);
                                }
                                if (filter.IsMap) {
                                    if (first1) {
                                        first1 = false;
                                    }
                                    else {
                                        ss1.Append (", ");
                                    }
                                    ss1.Append (filter.Name);
                                }
                                if (!filter.IsPathGrid && !filter.IsMap) {
                                    if (first2) {
                                        first2 = false;
                                    }
                                    else {
                                        ss2.Append (", ");
                                    }
                                    ss2.Append (filter.Name);
                                }
                            }
                            isPathGrid |= filter.IsPathGrid;
                            spot.IsMap |= filter.IsMap;     // current UI only wants to color spots on a map, not in lists.
                            spot.IsTelnet |= filter.IsTelnet;
                            spot.IsSNR |= filter.IsSNR;

                            // The chart.
                            TimeCountSeries series = Model.ChartArray[filter.PageNumber][filter.ChartNumber];
                            // A null series means no chart is set up for that page and position.
                            // The increment runs on the UI thread.
                            if (series != null) {
                                Model.Dispatcher.Invoke ((System.Action)(() => {
                                    int count = series.Increment (seconds);
                                }));
                            }
                        }
                    }
                }
                // The three lists are joined, with "None" standing in for any empty group.
                if (Properties.Settings.Default.ShowFilterOther) {
                    if (first) {
                        sb.Append ("None; ");
                    }
                    else {
                        sb.Append ("; ");
                    }
                    sb.Append (ss1.ToString ());
                    if (first1) {
                        sb.Append ("None; ");
                    }
                    else {
                        sb.Append ("; ");
                    }
                    sb.Append (ss2);
                    if (first2) {
                        sb.Append ("None");
                    }
                    string chartInfo = sb.ToString ();
                    Model.Dispatcher.Invoke ((System.Action)(() => {
                        this.Model.Main.AddSpotText (chartInfo);
                    }));
                }

                // If the spot is an active map spot, then update it.
                if (isPathGrid | removed != null | spot.IsTelnet) {
                    // A ref parameter cannot be used inside a lambda, so the flag is copied to a
                    // local and written back after the synchronous Invoke.
                    bool firstLine = isFirstLine;
                    Model.Dispatcher.Invoke ((System.Action)(() => {
                        // The shared collection is changed on the UI thread under the write lock.
                        // The finally block releases the lock even if a UI update throws.
                        Model.SpotLock.EnterWriteLock ();

                        try {
                            // If there was a removed spot, remove it.
                            if (removed != null) {
                                if (Properties.Settings.Default.ShowDist) {
                                    this.Model.Main.AddSpotText (string.Format ("replaces spot: {0} {1}, Freq: {2}, SNR: {3}, {4}",
                                                             removed.DE.Callsign,
                                                             removed.DX.Callsign,
                                                             removed.Freq,
                                                             removed.dB,
                                                             removed.UTC.ToString ("HHmmZ")));
                                }

                                // The replaced spot leaves the collection before the new one is
                                // added.
                                Model.SpotCollection.Remove (removed);
                            }

                            if (isPathGrid) {
                                Model.SpotCollection.Add (spot);
                                // The grid and the SNR chart are bound to the collection once, on
                                // the first path-grid spot from a Spot or DirectSpot item. Imports
                                // never bind them.
                                if ((actionType == ActionType.Spot || actionType == ActionType.DirectSpot) && firstLine) {
                                    Model.Main.SpotGrid.ItemsSource = Model.SpotCollection;
                                    Model.Main.SnrChartSeries.ItemsSource = Model.SpotCollection;
                                    firstLine = false;
                                }
                            }

                            // Telnet forwarding needs IsTelnet and a telnet queue. The type must
                            // also not end in "+" and not be DE or HR, unless TelnetPropSpots is
                            // on or the plotted callsign is the user's own.
                            if (spot.IsTelnet && Model.Main.SpotTelnetQueue != null &&
                                ((!spot.Type.EndsWith ("+") &&
                                spot.Type != "DE" &&
                                spot.Type != "HR") ||
                                Properties.Settings.Default.TelnetPropSpots ||
                                spot.Plot.Callsign == Properties.Settings.Default.UserCallsign)) {
                                WorkItem wi = new WorkItem (ActionType.Spot);
                                RequestInfo ri = new RequestInfo (ActionType.Spot, null);
                                ri.Spot = spot;
                                wi.Add (ri);
                                Model.Main.SpotTelnetQueue.Enqueue (wi, 1000);
                            }
                            // The displayed count is refreshed while the write lock is still held.
                            MainWindow.Model.Main.NumberSpotsText.Text = this.Model.SpotCollection.Count.ToString ();
                        }
                        finally {
                            Model.SpotLock.ExitWriteLock ();
                        }
                    }));
                    // Passes the possibly cleared first-line flag back to Work so the binding
                    // happens only once.
                    isFirstLine = firstLine;
                }
            }
            else {
                // A rejected spot still counts as processed and still gets a removal scheduled
                // below.
                if (Properties.Settings.Default.ShowFilterOther) {
                    Model.Dispatcher.Invoke ((System.Action)(() => {
                        this.Model.Main.AddSpotText (string.Format ("dropped; higher SNR spot exists for: {0} {1}, SNR = {2}",
                                                 spot.DE.Callsign,
                                                 spot.DX.Callsign,
                                                 spot.dB));
                    }));
                }
            }

            // This is done for both normal and high priority inserts.
            if (actionType == ActionType.Spot || actionType == ActionType.DirectSpot) {
                // Push out the removal of the new spot so we can wait for its batch to finish.
                // Addition of two milliseconds does the trick.  Previously, record static remove was being done
                // before the batch was completed, resulting in the spot being permanently blocked by higher
                // SNR spot that didn't exist.
                WorkItem removeWork = new WorkItem (ActionType.RemoveOldSpots) {
                    ActionTime = spot.UTC + SpotsLayer.MaxAge + TimeSpan.FromMilliseconds (2)
                };
                // Imported spots never reach this step, so no removal is scheduled for them.
                SchedulerWorkItemQueue.Enqueue (removeWork, 1000);
            }

            // True only when the spot passed every filter, whether or not the layer kept it.
            isProcessed = true;

        Done:
            return isProcessed;
        }
    }
}
