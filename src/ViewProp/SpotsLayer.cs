/*
 * Keeps each band's recent spots in a locked linked list and draws them on map layers. AddSpot and
 * CheckExactDupe filter incoming spots, and AddSpot links repeat reports of the same path to work
 * out a signal trend. Process groups mapped spots by location into point layers sized by how many
 * spots share a spot, then draws DE-to-DX lines and updates slices. The static half builds every
 * band's layers in Init, keeps the skimmer index, and redraws all bands, skimmers and the
 * near-side ring in Update inside one BeginUpdate/EndUpdate pair. Init must run before Update,
 * ShowLabel or any band's Process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DxAtlas;
using System.Threading;
using System.IO;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Reflection;
using ViewProp.Properties;

namespace ViewProp
{
    public class SpotsLayer
    {
        private CustomLayer LineLayer { get; set; }
        /// <summary>
        /// One layer per Thresh entry, as built in Init; Process indexes Thresh and its counts
        /// array with the same index, so this array must not be longer than Thresh.
        /// </summary>
        private CustomLayer[] PointLayers { get; set; }
        public int FreqMHz { get; set; }

        /// <summary>
        /// Keyed by skimmer callsign and guarded by SkimmerLock: AddSkimmer writes under the write
        /// lock and Update reads under the read lock.
        /// </summary>
        internal static Dictionary<string, Call> SkimmerIndex = new Dictionary<string,Call>();
        internal static ReaderWriterLockSlim SkimmerLock = new ReaderWriterLockSlim();

        /// <summary>
        /// New spots are always appended, so the front holds the earliest arrival; RemoveOldSpots
        /// relies on this and stops at the first spot that is not yet too old.
        /// </summary>
        private LinkedList<Spot> SpotList = new LinkedList<Spot>();
        private object SpotListLock = new object(); // Lock for adding or removing spots

        /// <summary>
        /// These limits are read from settings once, when the type is first used.
        /// </summary>
        public static TimeSpan MaxAge      = TimeSpan.FromSeconds(Settings.Default.MaxAgeSeconds);
        public static TimeSpan MaxElapsed  = TimeSpan.FromSeconds(Settings.Default.MaxElapsedSeconds);
        public static TimeSpan MaxIdentical = TimeSpan.FromSeconds(Settings.Default.MaxIdenticalSeconds);
        public static TimeSpan MaxAverage = TimeSpan.FromMinutes(Settings.Default.MaxAverageMinutes);

        public static int LowLimit         = Settings.Default.SpotSizeLowLimit;
        public static int MedLimit         = Settings.Default.SpotSizeMedLimit;
        public static int HighLimit        = Settings.Default.SpotSizeHighLimit;
        
        /// <summary>
        /// Exclusive upper bounds for the point-size buckets: a location with N spots goes into the
        /// first bucket where N &lt; Thresh[i], and Int32.MaxValue catches every larger count. With
        /// limits 2, 5 and 10, a count of 1 falls in bucket 0, 3 in bucket 1 and 20 in bucket 3.
        /// </summary>
        public static int[] Thresh = new int[] { LowLimit, MedLimit, HighLimit, Int32.MaxValue };


        public SpotsLayer(CustomLayer[] pointLayers, CustomLayer lineLayer, int freqMHz)
        {
            PointLayers = pointLayers;
            LineLayer = lineLayer;
            FreqMHz = freqMHz;
        }

        /// <summary>
        /// Only the brush of the point layers changes; their pen stays black as set in Init.
        /// </summary>
        public void SetColor(DxAtlas.EnumColor color) {
            LineLayer.BrushColor = color;
            LineLayer.PenColor = color;
            for (int i = 0; i < PointLayers.Length; i++) {
                PointLayers[i].BrushColor = color;
            }
        }

        /// <summary>
        /// Returns true when the spot was added and false when it is dropped as a dupe. At most one
        /// older matching spot is examined, because the loop breaks on the first match. If it was
        /// not stronger or not recent, it is removed and handed back in removed so the caller can
        /// drop it too.
        /// </summary>
        public bool AddSpot(Spot spot, out Spot removed) {
            bool dupe = false;
            removed = null;
            lock (this.SpotListLock) {
                // Remove any old identical spots and
                // make sure the current DX spot is a new one.
                var node = this.SpotList.First;
                while (node != null) {
                    var nextNode = node.Next;
                    var existingSpot = node.Value;
                    // With ShowDupePaths off, any older spot for the same plotted callsign
                    // matches. With it on, only the same DE and DX pair matches, so several paths
                    // to one station can coexist.
                    if ( ( !Settings.Default.ShowDupePaths && existingSpot.Plot.Callsign == spot.Plot.Callsign ) ||
                           ( Settings.Default.ShowDupePaths && existingSpot.DE.Callsign == spot.DE.Callsign && existingSpot.DX.Callsign == spot.DX.Callsign ) ) {
                        var span = spot.UTC - existingSpot.UTC;
                        // Duration makes the test symmetric in time. An equal dB does not count as
                        // stronger, so it replaces the old spot.
                        if (span.Duration() < MaxElapsed && existingSpot.dB > spot.dB) {
                            dupe = true;
                        }
                        else {
                            // Not a dupe. Remove the existing spot
                            removed = existingSpot;
                            this.SpotList.Remove(node);
                            // If path spot is weaker, link it to the previous spot
                            if (existingSpot.DE.Callsign == spot.DE.Callsign && existingSpot.DX.Callsign == spot.DX.Callsign &&
                                existingSpot.Type == spot.Type && existingSpot.dB != 0 && spot.dB != 0) {
                                spot.PathNextSpot = existingSpot;
                                existingSpot.PathPrevSpot = spot;
                                int count = 0;
                                int sum = 0;
                                spot.Trend = Trend.New;
                                DateTime now = DateTime.UtcNow;
                                // Sums dB over chained spots younger than MaxAverage. Each older
                                // one is unlinked from its newer neighbour, which trims the chain
                                // for the next call while this walk continues past it.
                                for (Spot existingPathSpot = spot.PathNextSpot; existingPathSpot != null; existingPathSpot = existingPathSpot.PathNextSpot) {
                                    span = now - existingPathSpot.UTC;
                                    if (span < MaxAverage) {
                                        sum += existingPathSpot.dB;
                                        count++;
                                    }
                                    else {
                                        if (existingPathSpot.PathPrevSpot != null) {
                                            existingPathSpot.PathPrevSpot.PathNextSpot = null;
                                            existingPathSpot.PathPrevSpot = null;
                                        }
                                    }
                                }
                                if (count > 0) {
                                    // The trend compares the chain average before and after the
                                    // new spot. For chain values 10 and 14 the average is 12. A
                                    // new 20 gives 44/3 = 14.67, a delta of 2.67, so Up; a new 12
                                    // gives 36/3 = 12, a delta of 0, so Flat.
                                    float average = (float) sum / count;
                                    sum += spot.dB;
                                    count++;
                                    float newAverage = (float) sum / count;
                                    float delta = newAverage - average;
                                    if (Math.Abs(delta) <= 1.0) {
                                        spot.Trend = Trend.Flat;
                                    }
                                    else if (delta < 0) {
                                        spot.Trend = Trend.Down;
                                    }
                                    else {
                                        spot.Trend = Trend.Up;
                                    }
                                }
                                else {
                                    spot.Trend = Trend.New;
                                }
                            }
                        }
                        break;
                    }

                    node = nextNode;
                }
                if (!dupe) {
                    // A dupe leaves the stronger existing spot in place and does not add the new
                    // one.
                    this.SpotList.AddLast(spot);
                }
            }
            return !dupe;
        }

        // Is this an exact (identical) dupe of a previous spot?
        public bool CheckExactDupe(Spot spot) {
            // Matches on DE, DX and frequency within MaxIdentical either side of the new spot's
            // time, regardless of signal strength.
            lock (this.SpotListLock) {
                foreach (var existingSpot in SpotList) {
                    if (existingSpot.DE.Callsign == spot.DE.Callsign && existingSpot.DX.Callsign == spot.DX.Callsign &&
                        existingSpot.Freq == spot.Freq) {
                        var span = (spot.UTC - existingSpot.UTC);
                        if (span.Duration() < MaxIdentical) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Holds the spot-list lock for the whole pass, so AddSpot and the remove methods wait
        /// until drawing data is built.
        /// </summary>
        public void Process(DateTime now, Dispatcher dispatcher, Band band) {
            lock (SpotListLock) {

                // A disabled band or an empty list hides this band's points and line; slices are
                // left to the static Update.
                if (band.IsEnabled && SpotList.Count > 0) {

                    // Accumulate spots at same plotting location
                    var spotCount = new Dictionary<string, SpotCount>();
                    foreach (var spot in SpotList) {
                        if (spot.IsMap) {
                            SpotCount item = null;
                            string key = spot.Key;
                            // Key groups spots that plot at the same place; only IsMap spots are
                            // counted.
                            spotCount.TryGetValue(key, out item);
                            if (item == null) {
                                // create and add item
                                SpotCount newItem = new SpotCount(spot);
                                spotCount.Add(key, newItem);
                            }
                            else {
                                // existing item - just increment
                                item.Increment();
                            }
                        }
                    }

                    // Keep track of the point counts

                    int[] counts = new int[Thresh.Length];
                    foreach (var spotItem in spotCount.Values) {
                        // The first pass only counts locations per bucket, so each point array
                        // below can be sized exactly.
                        for (int i = 0; i < Thresh.Length; i++) {
                            if (spotItem.Count < Thresh[i]) {
                                counts[i]++;
                                break;
                            }
                        }
                    }

                    for (int i = 0; i < PointLayers.Length; i++) {
                        if (counts[i] > 0) {
                            var pointList = new object[counts[i]];
                            int listIndex = 0;
                            foreach (var spotItem in spotCount.Values) {
                                // Setting Count to -1 marks a location as drawn; because a count
                                // below Thresh[i] is also below every higher limit, the mark keeps
                                // it out of larger buckets. This makes the filled entries equal
                                // counts[i].
                                if (spotItem.Count > 0 && spotItem.Count < Thresh[i]) {
                                    pointList[listIndex++] = new object[] { spotItem.Spot.Lon, spotItem.Spot.Lat };
                                    spotItem.Count = -1;
                                }
                            }
                            PointLayers[i].SetData(pointList);
                            PointLayers[i].Visible = true;
                        }
                        else {
                            PointLayers[i].Visible = false;
                        }
                    }
                    //////////////
                    // Lines layer
                    int numLines = 0;
                    // Band.LineLifetime is taken in seconds.
                    TimeSpan maxLineAge = TimeSpan.FromSeconds(band.LineLifetime);
                    foreach (var spot in SpotList) {
                        // The same test, with the same fixed now, runs twice: once to size the
                        // array and once to fill it, so both passes agree.
                        if (CheckLineEnabled(spot, now, maxLineAge)) {
                            numLines++;
                        }
                    }

                    if (numLines > 0 && Settings.Default.EnableLines && band.ShowLines) {
                        var lineList = new object[numLines];
                        int lineListIndex = 0;
                        foreach (var spot in SpotList) {
                            if (CheckLineEnabled(spot, now, maxLineAge)) {
                                // Each line is a pair of points, DE then DX, each given as
                                // longitude before latitude.
                                lineList[lineListIndex++] = new object[]
                                    { 
                                      new object[] { spot.DE.Lon, spot.DE.Lat },
                                      new object[] { spot.DX.Lon, spot.DX.Lat }
                                    };
                            }
                        }
                        LineLayer.SetData(lineList);
                        LineLayer.Visible = true;
                    }
                    else {
                        LineLayer.Visible = false;
                    }

                    ///////////////
                    // Slices layer
                    if (band.ShowSlices) {
                        Slice.Update(SpotList, band);
                    }
                }
                else {
                    for (int i = 0; i < PointLayers.Length; i++) {
                        PointLayers[i].Visible = false;
                    }
                    LineLayer.Visible = false;
                }
            }
        }

        /// <summary>
        /// A spot gets a line only if it is mapped, younger than the band's line lifetime, and its
        /// DE callsign is not in the ExcludeLineCalls setting.
        /// </summary>
        private bool CheckLineEnabled(Spot spot, DateTime now, TimeSpan maxLineAge) {
            TimeSpan age = now - spot.UTC;
            if (spot.IsMap && age < maxLineAge && !Settings.Default.ExcludeLineCalls.Contains(spot.DE.Callsign)) {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Invoke runs the removal on the UI thread and waits for it, so the lambda still sees the
        /// same First node. The list node is removed only after that, in this order.
        /// </summary>
        public void RemoveOldSpots(Dispatcher dispatcher, ObservableCollection<Spot> spotCollection) {
            lock (this.SpotListLock) {
                var now = DateTime.UtcNow;
                while (this.SpotList.Count > 0 &&
                       (now - this.SpotList.First.Value.UTC) > MaxAge) {
                    // The model's SpotLock is taken for writing around the collection change so
                    // readers of the shared collection see a consistent list.
                    dispatcher.Invoke(new Action(() => { MainWindow.Model.SpotLock.EnterWriteLock();
                                                         try {spotCollection.Remove(this.SpotList.First.Value);
                                                              MainWindow.Model.Main.NumberSpotsText.Text = MainWindow.Model.SpotCollection.Count.ToString();
                                                         }
                                                         finally { MainWindow.Model.SpotLock.ExitWriteLock(); }}));
                    this.SpotList.RemoveFirst();
                }
            }
        }

        /// <summary>
        /// Clears the whole passed collection, not only the entries that came from this layer, and
        /// then empties this layer's list.
        /// </summary>
        public void RemoveAllSpots(Dispatcher dispatcher, ObservableCollection<Spot> spotCollection) {
            lock (this.SpotListLock) {
                dispatcher.Invoke(new Action(() => { MainWindow.Model.SpotLock.EnterWriteLock();
                                                     try { spotCollection.Clear();
                                                           MainWindow.Model.Main.NumberSpotsText.Text = MainWindow.Model.SpotCollection.Count.ToString();
                                                     } finally { MainWindow.Model.SpotLock.ExitWriteLock(); }}));
                this.SpotList.Clear();
            }
        }

        

        
        private static CustomLayer Skimmers;

        /// <summary>
        /// For each band it creates one line layer and Thresh.Length point layers, then the shared
        /// skimmer glyph, label and near-side layers.
        /// </summary>
        public static void Init(Model model) {
            foreach (var band in Band.Bands) {
                var line = Map.Atlas.Map.CustomLayers.Add(EnumLayerKind.LK_LINES);
                EnumColor color = band.DxColor;
                line.BrushColor = band.DxColor;
                line.PenColor = band.DxColor;
                var pts = new CustomLayer[SpotsLayer.Thresh.Length];
                for (int i = 0; i < pts.Length; i++) {
                    var spotLayer = Map.Atlas.Map.CustomLayers.Add(EnumLayerKind.LK_POINTS);
                    spotLayer.BrushColor = color;
                    spotLayer.PenColor = EnumColor.clBlack;
                    // Point size grows with the bucket: 2, 4, 6 and 8 for buckets 0 to 3.
                    spotLayer.PointSize = i * 2 + 2;
                    pts[i] = spotLayer;
                }
                band.Layer = new SpotsLayer(pts, line, band.BandFreqMHz);
            }
            Skimmers = Map.Atlas.Map.CustomLayers.Add(EnumLayerKind.LK_GLYPHS);
            // The glyph file is resolved next to the running executable, not the current
            // directory.
            string appPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string glyphFile = Path.Combine(appPath, Settings.Default.GlyphFile);
            Skimmers.LoadGlyphsFromFile(glyphFile, 1, 15);
            Labels = Map.Atlas.Map.CustomLayers.Add(EnumLayerKind.LK_LABELS);
            NearSide = Map.Atlas.Map.CustomLayers.Add(EnumLayerKind.LK_LINES);
            NearSide.BrushColor = EnumColor.clRed;
            NearSide.PenColor = EnumColor.clRed;
        }

        

        /// <summary>
        /// Returns true only for a callsign not yet indexed; an existing entry is kept, not
        /// replaced.
        /// </summary>
        public static bool AddSkimmer(Call skimmer) {
            SkimmerLock.EnterWriteLock();
            try {
                Call existSkimmer;
                SkimmerIndex.TryGetValue(skimmer.Callsign, out existSkimmer);
                if (existSkimmer == null) {
                    SkimmerIndex[skimmer.Callsign] = skimmer;
                    return true;
                }
            } finally {
                SkimmerLock.ExitWriteLock();
            }
            return false;
        }

        /// <summary>
        /// Returns null when no band covers the frequency.
        /// </summary>
        public static SpotsLayer Lookup(double freq) {
            Band band = Band.Lookup(freq);
            return band != null ? band.Layer : null;
        }

        private static CustomLayer Labels;
        private static CustomLayer NearSide;

        /// <summary>
        /// Shows one label at the given position, white for a skimmer and yellow otherwise,
        /// replacing any label shown before.
        /// </summary>
        public static void ShowLabel(float lat, float lon, string str, bool isSkimmer) {
            object[] list = new object[] {new object[] {lon, lat, str}};
            Map.Atlas.Map.BeginUpdate();
            Labels.BrushColor = isSkimmer ? EnumColor.clWhite : EnumColor.clYellow;
            Labels.PenColor = EnumColor.clBlack;
            Labels.LabelsTransparent = false;
            Labels.OffsetLabel = true;
            Labels.SetData(list);
            Labels.Visible = true;
            Map.Atlas.Map.EndUpdate();
        }

        public static void HideLabel() {
            // The null check lets this run before Init has created the label layer.
            if (Labels != null) {
                Map.Atlas.Map.BeginUpdate();
                Labels.Visible = false;
                Map.Atlas.Map.EndUpdate();
            }
        }

        /// <summary>
        /// A null time means current UTC. A given time is also pushed to the atlas clock, but only
        /// when the clock is in fixed mode.
        /// </summary>
        public static void Update(Model model, DateTime? time)
        {
            DateTime now;
            if (time != null) {
                now = (DateTime) time;
                if (Map.Atlas.Clock.FixedMode) {
                    Map.Atlas.Clock.Time = now;
                }
            }
            else {
                now = DateTime.UtcNow;
            }

            Map.Atlas.Map.BeginUpdate();

            Antenna.DrawAllFans();

            if (Settings.Default.ShowSkimmers) {
                SpotsLayer.SkimmerLock.EnterReadLock();
                object[] skimmerList;
                try {
                    // The skimmer positions are copied under the read lock, and the layer is fed
                    // after the lock is released.
                    skimmerList = new object[SpotsLayer.SkimmerIndex.Values.Count];
                    int slidx = 0;
                    foreach (var skimmer in SpotsLayer.SkimmerIndex.Values) {
                        skimmerList[slidx] = new object[] { skimmer.Lon, skimmer.Lat, 0 };
                        slidx++;
                    }
                } finally {
                    SpotsLayer.SkimmerLock.ExitReadLock();
                }
                Skimmers.SetData(skimmerList);
                Skimmers.Visible = true;
            }

            else {
                Skimmers.Visible = false;
            }

            // Each band's Process runs with the same now, so line ages are judged against one
            // instant.
            foreach (var band in Band.Bands) {
                band.Layer.Process(now, model.Dispatcher, band);
            }

            if (!Band.AnySlicesEnabled()) {
                Slice.HideSlices();
            }

            if (Settings.Default.ShowNearSide) {
                // 72 steps of 5 degrees run from 0 through 360 inclusive, giving 73 points; the
                // last repeats the first and closes the ring, hence num+1 slots.
                const int num = 72;
                const double step = 360.0 / num;
                object[] nsList = new object[1];
                object[] ptList = new object[num+1];
                int idx = 0;
                for (double bearing = 0.0; bearing <= 360.0; bearing += step ) {
                    object[] pt = new object[2];
                    double lat, lon;
                    // Each ring point lies at the MinDistance setting from the home position along
                    // the current bearing.
                    ZoneLoc.DestPoint(Map.HomeLatitude, Map.HomeLongitude, bearing, Settings.Default.MinDistance,
                        out lat, out lon);
                    pt[0] = (float)lon;
                    pt[1] = (float)lat;
                    ptList[idx++] = pt;
                }
                nsList[0] = ptList;
                NearSide.SetData(nsList);
                NearSide.Visible = true;
            } else {
                NearSide.Visible = false;
            }

            Map.Atlas.Map.EndUpdate();
        }
    }
}
