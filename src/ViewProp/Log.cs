/*
 * Writes Windows event log entries while holding back repeats, and holds the application Model,
 * which handles mouse movement over the map. Event and Batch each keep a time-ordered LinkedList
 * of LogReport records under one shared lock. ExpireReports trims old records from the front
 * before a list is searched, and a record is added only when its message is actually written.
 * Model owns the spot collection and its lock, the chart series for two chart pages, and the layer
 * index. It registers MapMouseMoved with the map, so hovering shows a label for the nearest spot
 * or skimmer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ViewProp
    {
    public static class Log
        {
        /// <summary>
        /// Guards both report lists; the EventLog writes happen after the lock is released.
        /// </summary>
        private static readonly object lockObject = new object();
        private static readonly LinkedList<LogReport> eventList = new LinkedList<LogReport>();
        private static readonly LinkedList<LogReport> batchList = new LinkedList<LogReport>();

        /// <summary>
        /// Last batch id handed out. Interlocked.Increment makes the first id 1 and keeps ids
        /// distinct across threads.
        /// </summary>
        static int _lastBatch;

        public static void Event(String message, EventLogEntryType type, LogCode code)
            {
            try
                {
                DateTime now = DateTime.Now;

                lock (lockObject)
                    {
                    LogReport.ExpireReports(eventList, now, Properties.Settings.Default.MaxEventLogSeconds);

                    // Any unexpired report with the same code suppresses this message. Each code
                    // is therefore written at most once per MaxEventLogSeconds window, counted
                    // from the last time it was written.
                    for (LinkedListNode<LogReport> report = eventList.Last; report != null; report = report.Previous)
                        if (report.Value.LogCode == code)
                            return;

                    LogReport.Add(eventList, now, code, null);
                    }

                EventLog.WriteEntry(Properties.Settings.Default.LogSource, message, type, (int)code);
                }
            catch (Exception ex)
                {
                // On failure, an error entry with id 101 is written, then the original message,
                // and the exception is rethrown to the caller.
                EventLog.WriteEntry(Properties.Settings.Default.LogSource, "Exception in Log writer: " + ex.Message, EventLogEntryType.Error, 101);
                EventLog.WriteEntry(Properties.Settings.Default.LogSource, message, type, (int)code);
                throw;
                }
            }

        public static int Batch(String message, EventLogEntryType type, LogCode code, int batchId)
            {
            try
                {
                DateTime now = DateTime.Now;

                // Passing 0 requests a fresh batch id. The id is returned in every case, so later
                // messages of the same batch can pass it back.
                if (batchId == 0)
                    batchId = Interlocked.Increment(ref _lastBatch);

                lock (lockObject)
                    {
                    LogReport.ExpireReports(batchList, now, Properties.Settings.Default.MaxBatchLogSeconds);

                    // Suppression is per batch: a code already written by another unexpired batch
                    // is dropped, but the same batch may write it again. For example, batch 3
                    // writes code X; batch 4 then sending X inside the window is dropped, while
                    // batch 3 sending X again is written and recorded.
                    for (LinkedListNode<LogReport> report = batchList.Last; report != null; report = report.Previous)
                        {
                        if (report.Value.LogBatch != batchId && report.Value.LogCode == code)
                            return batchId;
                        }

                    LogReport.Add(batchList, now, code, batchId);
                    }

                EventLog.WriteEntry(Properties.Settings.Default.LogSource, message, type, (int)code);
                }
            catch (Exception ex)
                {
                EventLog.WriteEntry(Properties.Settings.Default.LogSource, "Exception in Log writer: " + ex.Message, EventLogEntryType.Error, 101);
                EventLog.WriteEntry(Properties.Settings.Default.LogSource, message, type, (int)code);
                throw;
                }

            return batchId;
            }
        }

    /// <summary>
    /// Record of one written log entry: when it was written, its code, and, for batches, the batch
    /// id (null for Event).
    /// </summary>
    public class LogReport
        {
        private LogReport(DateTime time, LogCode code, int? batch)
            {
            LogTime = time;
            LogCode = code;
            LogBatch = batch;
            }

        public static LogReport Add(LinkedList<LogReport> list, DateTime time, LogCode code, int? batch)
            {
            LogReport report = new LogReport(time, code, batch);
            list.AddLast(report);

            return report;
            }

        public static void ExpireReports(LinkedList<LogReport> list, DateTime now, int? seconds)
            {
            // A null seconds setting means 300.
            TimeSpan timeout = new TimeSpan(0, 0, seconds ?? 300);
            LinkedListNode<LogReport> next;

            // Reports are only appended, so trimming stops at the first report still inside the
            // timeout. With 300 s, a report 301 s old is removed, and one 299 s old ends the scan.
            for (LinkedListNode<LogReport> report = list.First; report != null; report = next)
                {
                next = report.Next;
                if (now - report.Value.LogTime > timeout)
                    list.Remove(report);
                else
                    break;
                }
            }

        public DateTime LogTime { get; set; }
        public LogCode LogCode { get; set; }
        public int? LogBatch { get; set; }
        }

    public class Model : DependencyObject
        {
        /// <summary>
        /// Dependency properties, so bindings see changes; both default to an empty string.
        /// </summary>
        public static readonly DependencyProperty QrzSubExpProperty = DependencyProperty.Register("QrzSubExp", typeof(String), typeof(Model), new PropertyMetadata(""));
        public String QrzSubExp { get { return (String)GetValue(QrzSubExpProperty); } set { SetValue(QrzSubExpProperty, value); } }

        public static readonly DependencyProperty QrzCountProperty = DependencyProperty.Register("QrzCount", typeof(String), typeof(Model), new PropertyMetadata(""));
        public String QrzCount { get { return (String)GetValue(QrzCountProperty); } set { SetValue(QrzCountProperty, value); } }

        public System.Collections.ObjectModel.ObservableCollection<Spot> SpotCollection;
        /// <summary>
        /// Guards SpotCollection. FileReader takes the write lock inside Dispatcher.Invoke, and
        /// MapMouseMoved scans under the read lock.
        /// </summary>
        public ReaderWriterLockSlim SpotLock;
        public Props Props { get; set; }
        /// <summary>
        /// Returns the main window's dispatcher, hiding the one that DependencyObject would supply.
        /// </summary>
        public new Dispatcher Dispatcher { get { return Main.Dispatcher; } }
        public TimeCountSeries[][] ChartArray;
        public MainWindow Main { get; set; }
        public Dictionary<string, SkimmerCount> SkimmerCount;

        public Dictionary<int, SpotsLayer> LayerIndex;
        WorkerThread Worker { get; set; }

        public Model(MainWindow main)
            {
            Main = main;
            SpotCollection = new System.Collections.ObjectModel.ObservableCollection<Spot>();
            SpotLock = new ReaderWriterLockSlim();
            Props = new Props();
            SkimmerCount = new Dictionary<string, SkimmerCount>();
            LayerIndex = new Dictionary<int, SpotsLayer>();

            // Page 0 is the band charts and page 1 the bearing charts, in the order of the
            // filters in Filter.Filters[0] and Filter.Filters[1].
            BandChart[][] charts = new BandChart[][]
                {
                new BandChart[] { main.BandSpotTotal, main.BandSpot160m, main.BandSpot80m, main.BandSpot40m, main.BandSpot30m,
                                  main.BandSpot20m, main.BandSpot17m, main.BandSpot15m, main.BandSpot12m, main.BandSpot10m },
                new BandChart[] { main.AzmTime1, main.AzmTime2, main.AzmTime3, main.AzmTime4, main.AzmTime5,
                                  main.AzmTime6, main.AzmTime7, main.AzmTime8, main.AzmTime9, main.AzmTime10 }
                };

            // Each chart gets a TimeCountSeries started at the same UTC time and set up from the
            // filter at the same page and index. Filter.Filters must therefore hold at least two
            // pages of ten entries.
            DateTime now = DateTime.UtcNow;
            ChartArray = new TimeCountSeries[charts.Length][];
            for (int page = 0; page < charts.Length; page++)
                {
                ChartArray[page] = new TimeCountSeries[charts[page].Length];
                for (int chart = 0; chart < charts[page].Length; chart++)
                    {
                    ChartArray[page][chart] = new TimeCountSeries(now, charts[page][chart]);
                    ChartArray[page][chart].SetChartInfo(Filter.Filters[page][chart]);
                    }
                }

            // Registered last, after SpotCollection and SpotLock are assigned, since the callback
            // reads both.
            Map.Init(MapMouseMoved);
            }

        /// <summary>
        /// Finds the spot nearest the mouse within 750 and, if skimmers are shown, the nearest
        /// skimmer within the same limit. It then labels whichever of the two wins.
        /// </summary>
        void MapMouseMoved(float Latitude, float Longitude)
            {
            Spot closestSpot = null;
            double closestDist = 750.0;
            double maxDist = closestDist;

            SpotLock.EnterReadLock();
            try
                {
                foreach (Spot spot in SpotCollection)
                    {
                    // A cheap check before the distance call: points more than 1 degree away in
                    // latitude or longitude are skipped, unless the point's longitude is within 1
                    // degree of ±180. For example, a spot at longitude 10 with the mouse at 12 is
                    // skipped, while one at 179.5 goes on to the distance test.
                    if ((Math.Abs(spot.Lat - Latitude) > 1.0) || (Math.Abs(spot.Lon - Longitude) > 1.0))
                        {
                        // smarter than (Math.Abs(spot.Lon - Longitude) > 180.0)
                        if (Math.Abs(spot.Lon) < 179.0)
                            continue;
                        }

                    double LatitudeSpot = spot.Lat;
                    double LongitudeSpot = spot.Lon;

                    double dist = ZoneLoc.Distance(LatitudeSpot, LongitudeSpot, Latitude, Longitude);

                    // A strictly nearer spot replaces the current best. On an exact distance tie,
                    // the spot with the higher frequency is kept.
                    if (dist < closestDist)
                        {
                        // A spot more than 10000 from home must also lie within 3 degrees of the
                        // mouse's bearing from home. A difference of 357 or more also counts as
                        // close, because bearings wrap at 360. So 45 against 47 passes, 1 against
                        // 359 (difference 358) passes, and 10 against 20 is skipped.
                        if (spot.Dist > 10000.0)
                            {
                            double spotBearing = ZoneLoc.Bearing(Map.HomeLatitude, Map.HomeLongitude, LatitudeSpot, LongitudeSpot);
                            double mouseBearing = ZoneLoc.Bearing(Map.HomeLatitude, Map.HomeLongitude, Latitude, Longitude);
                            double bearingDiff = Math.Abs(spotBearing - mouseBearing);
                            if ((bearingDiff > 3) && (bearingDiff < 357))
                                continue;
                            }

                        closestSpot = spot;
                        closestDist = dist;
                        }

                    else if ((dist == closestDist) && (closestSpot != null) && (spot.Freq > closestSpot.Freq))
                        closestSpot = spot;
                    }
                }
            finally
                {
                SpotLock.ExitReadLock();
                }

            Call closestSkimmer = null;

            if (Properties.Settings.Default.ShowSkimmers)
                {
                SpotsLayer.SkimmerLock.EnterReadLock();
                try
                    {
                    foreach (Call skimmer in SpotsLayer.SkimmerIndex.Values)
                        {
                        if ((Math.Abs(skimmer.Lat - Latitude) > 1.0) || (Math.Abs(skimmer.Lon - Longitude) > 1.0))
                            {
                            // smarter than (Math.Abs(spot.Lon - Longitude) > 180.0)
                            if (Math.Abs(skimmer.Lon) < 179.0)
                                continue;
                            }

                        double LatitudeSpot = skimmer.Lat;
                        double LongitudeSpot = skimmer.Lon;

                        double dist = ZoneLoc.Distance(LatitudeSpot, LongitudeSpot, Latitude, Longitude);

                        // maxDist shrinks to each nearer skimmer, so it ends as the nearest
                        // skimmer's distance, or stays at 750 if none qualified.
                        if (dist < maxDist)
                            {
                            if (skimmer.Dist > 10000.0)
                                {
                                double spotBearing = ZoneLoc.Bearing(Map.HomeLatitude, Map.HomeLongitude, LatitudeSpot, LongitudeSpot);
                                double mouseBearing = ZoneLoc.Bearing(Map.HomeLatitude, Map.HomeLongitude, Latitude, Longitude);
                                double bearingDiff = Math.Abs(spotBearing - mouseBearing);
                                if ((bearingDiff > 3) && (bearingDiff < 357))
                                    continue;
                                }

                            closestSkimmer = skimmer;
                            maxDist = dist;
                            }
                        }
                    }
                finally
                    {
                    SpotsLayer.SkimmerLock.ExitReadLock();
                    }
                }

            // A spot wins unless a skimmer is strictly nearer. For example, a spot at 200 and a
            // skimmer at 150 give maxDist 150, so the skimmer label is shown.
            if (closestSpot != null && closestDist <= maxDist)
                {
                // When the type ends in "+", placeholder {7} shows the DX call instead of the DE
                // call.
                bool networkSpot = !String.IsNullOrEmpty(closestSpot.Type) && closestSpot.Type.EndsWith("+");

                String label;

                // A spot whose DE and DX calls match is labelled with the plotted call only.
                // Otherwise, dB appears only when it is nonzero.
                if (closestSpot.DE.Callsign == closestSpot.DX.Callsign)
                    label = "{0} ";
                else if (closestSpot.dB != 0)
                    label = "{0} [{6} {7}] {1} kHz {3} {2} dB ";
                else
                    label = "{0} [{6} {7}] {1} kHz {3} ";

                String formatted = String.Format(label, closestSpot.Plot.Callsign, closestSpot.Freq, closestSpot.dB, closestSpot.Time, closestSpot.ITU, closestSpot.Dist, closestSpot.Type, networkSpot ? closestSpot.DX.Callsign : closestSpot.DE.Callsign);

                SpotsLayer.ShowLabel(Latitude, Longitude, formatted, false);
                }
            else if (closestSkimmer != null)
                {
                // The skimmer label gives the call, the distance, and the bearing from home to one
                // decimal place.
                string formatted = string.Format("{0} Skimmer {1} km {2:0.0} deg ", closestSkimmer.Callsign, closestSkimmer.Dist, ZoneLoc.Bearing(Map.HomeLatitude, Map.HomeLongitude, closestSkimmer.Lat, closestSkimmer.Lon));

                SpotsLayer.ShowLabel(Latitude, Longitude, formatted, true);
                }
            else
                {
                // With no spot or skimmer near the mouse, any label on display is hidden.
                SpotsLayer.HideLabel();
                }
            }
        }
    }
