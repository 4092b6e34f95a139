using System;
using System.Text;
using System.Linq;
using System.Windows;
using DxAtlas;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace ViewProp
{
    /// <summary>
    /// Describes an individual Filter. This class is used both as the defnition of the filter in
    /// XML format and as a run-time instance of a filter on a chart or on the path grid.
    /// </summary>
    [DataContract]
    public class Filter : ChartInfo
    {
        #region public chart location properties

        /// <summary>
        /// Page (tab) number in the main application window for this filter (not filter ID).
        /// </summary>
        [DataMember] public int PageNumber { get; set; }

        /// <summary>
        /// Chart number within the page in the main application window for this filter.
        /// </summary>
        [DataMember] public int ChartNumber { get; set; }

        internal string _ChartGroup;

        #endregion

        #region public serializable properties

        /// <summary>
        /// Name (label) of the filter (for an individual pie/bar slice).
        /// </summary>
        [DataMember] public string Name { get; set; }

        /// <summary>
        /// True if the filter is for the path grid, false otherwise.
        /// </summary>
        [DataMember] public bool IsPathGrid { get; set; }

        /// <summary>
        /// True if the filter is for a chart, false otherwise.
        /// </summary>
        [DataMember] public bool IsChart { get; set; }

        /// <summary>
        /// True if the filter is for the map, false otherwise.
        /// </summary>
        [DataMember] public bool IsMap { get; set; }

        /// <summary>
        /// True if the filter is for the telnet window, false otherwise.
        /// </summary>
        [DataMember] public bool IsTelnet { get; set; }

        /// <summary>
        /// True if the filter is for the SNR window, false otherwise.
        /// </summary>
        [DataMember] public bool IsSNR { get; set; }

        /// <summary>
        /// Chart group name (categorization) for this filter. Groups are optional but
        /// allow the chart group dropdown to filter the shown charts.
        /// </summary>
        [DataMember]
        public string ChartGroup
        {
            // When no Model exists yet, as while loading saved filters, the group is kept in
            // _ChartGroup. Once a Model exists, the chart cell at PageNumber and ChartNumber holds
            // the group, and those indexes must be inside ChartArray.
            get
            {
                if (MainWindow.Model != null)
                    return MainWindow.Model.ChartArray[PageNumber][ChartNumber].Group;
                else
                    return _ChartGroup;
            }
            set
            {
                // A null group is stored as an empty string and other values are trimmed, so " DX
                // " and "DX" are the same group.
                string s = (value == null) ? string.Empty : value.Trim();
                if (MainWindow.Model != null)
                    MainWindow.Model.ChartArray[PageNumber][ChartNumber].Group = s;
                else
                    _ChartGroup = s;
            }
        }

        /// <summary>
        /// Distant callsign(s).
        /// Exact match required. Use commas for multiple selection.
        /// "+" for suffix wildcard; e.g. "K+".
        /// </summary>
        [DataMember] public CriteriaStringList DE { get; set; }

        /// <summary>
        /// Frequency range.
        /// Keyed on double frequency values in kilohertz. E.g. 1800 for 160m; 28480 for 10m; 29000 for 10m.
        /// You must use high/low range for rows with more than one value. Ex: low=24, high=30 for
        /// 12m and 10m.
        /// </summary>
        [DataMember] public CriteriaDoubleRange Freq { get; set; }

        /// <summary>
        /// Band name(s).
        /// Exact matches on, for example, "20m". Can be a comma separated list: "20m, 17m". For WARC bands, use "12m" and "30m".
        /// </summary>
        [DataMember] public CriteriaStringList Bands { get; set; }

        /// <summary>
        /// DX callsign(s).
        /// Exact match required. Use commas for multiple selection.
        /// "+" for suffix wildcard; e.g. "K+".
        /// </summary>
        [DataMember] public CriteriaStringList DX { get; set; }

        /// <summary>
        /// SNR range.
        /// Keyed on SNR value for distant callsigns.
        /// You must use high/low range for rows with more than one value.
        /// </summary>
        [DataMember] public CriteriaSnrRange SNR { get; set; }

        /// <summary>
        /// WPM range.
        /// Keyed on WPM value for distant callsigns.
        /// You must use high/low range for rows with more than one value, such as 60-99.
        /// </summary>
        [DataMember] public CriteriaShortRange WPM { get; set; }

        /// <summary>
        /// Type(s).
        /// Exact match on type(s). Use commas for multiple types, for example "RBN, CQ, MI, BEA, NCDXF, IARU".
        /// "+" for starts-with; e.g. "BE+" for "BEA", and "N" for non-blank strings.
        /// Standard types: R=RBN, CQ=CQ, BM/MI=Map Interface, BE=Beacon, NCDXF=NCDXF Beacon, BCN=generic, IARU=IARU
        /// </summary>
        [DataMember] public CriteriaStringList Types { get; set; }
        
        /// <summary>
        /// Country (DXCC) prefix(es).
        /// Exact match on one or more prefixes separated by commas.
        /// "+" for starts-with.
        /// </summary>
        [DataMember] public CriteriaStringList Prefixes { get; set; }
        
        /// <summary>
        /// Iso continent code(s).
        /// Exact match on one or more ISO codes separated by commas, for example, "NA, AF".
        /// "NA"=N. America, "SA"=S. America, "EU"=Europe, "AF"=Africa, "OC"=Oceania, "AS"=Asia.
        /// Use comma separator without space.
        /// </summary>
        [DataMember] public CriteriaStringList Cont { get; set; }
        
        /// <summary>
        /// CQ zone(s).
        /// Exact match on one or more CQ Zone numbers, eg. "3, 5".
        /// Not compatible with ITU Zones. Zone ranges not supported, for example, Asia can't be done.
        /// </summary>
        [DataMember] public CriteriaStringList CQ { get; set; }
        
        /// <summary>
        /// ITU zone(s).
        /// Exact match on numbers such as "16, 13".
        /// Not compatible with Area.
        /// </summary>
        [DataMember] public CriteriaStringList ITU { get; set; }

        /// <summary>
        /// ITU area(s).
        /// Exact match one or more areas from the DX Atlas Area dropdown, such as "MA, IO, C". Use comma separator without space.
        /// </summary>
        [DataMember] public CriteriaStringList Area { get; set; }
        
        /// <summary>
        /// US State(s).
        /// Exact match on one or more state codes (ST fields) like "NE" for Nebraska.
        /// </summary>
        [DataMember] public CriteriaStringList State { get; set; }

        /// <summary>
        /// Distance from home location.
        /// For UI filter tool.
        /// Maximum spot distance from home location, in miles.
        /// </summary>
        [DataMember] public CriteriaRadius Radius { get; set; }
        
        /// <summary>
        /// Azimuth from home location.
        /// For UI filters tool.
        /// Azimuth to DX from home location.
        /// </summary>
        [DataMember] public CriteriaAzmRange Azm { get; set; }

        /// <summary>
        /// Distance range of the spot.
        /// </summary>
        [DataMember] public CriteriaDoubleRange Dist { get; set; }

        #endregion

        #region public static collections

        /// <summary>
        /// Organization of filters by chart page. Index 0 is reserved for the path grid filters.
        /// </summary>
        public static ObservableCollection<Filter>[] Filters = new ObservableCollection<Filter>[2];

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="label">Label and name of the filter.</param>
        /// <param name="pageNumber">Page (tab) number in the main application window for this filter (not filter ID).</param>
        /// <param name="chartNumber">Chart number within the page in the main application window for this filter.</param>
        public Filter(string label, int pageNumber, int chartNumber)
        {
            // New filters are enabled, shown only on charts, and every criteria object is created.
            // Check can then be called on all of them without null tests.
            this.IsEnabled = true;
            this.Label = label;
            this.ColorName = "Aqua";
            this.PageNumber = pageNumber;
            this.ChartNumber = chartNumber;
            this.Name = label;
            this.IsPathGrid = false;
            this.IsChart = true;
            this.IsMap = false;

            // initialize filter defaults

            this.DE = new CriteriaStringList();
            this.Freq = new CriteriaDoubleRange();
            this.Bands = new CriteriaStringList();
            this.DX = new CriteriaStringList();
            this.SNR = new CriteriaSnrRange();
            // WPM gets High = 99 so the range is valid (low 0 < high 99) as soon as the criterion
            // is enabled. With both bounds at zero it would never match.
            this.WPM = new CriteriaShortRange() { High = 99 };
            this.Types = new CriteriaStringList();
            this.Prefixes = new CriteriaStringList();
            this.Cont = new CriteriaStringList();
            this.CQ = new CriteriaStringList();
            this.ITU = new CriteriaStringList();
            this.Area = new CriteriaStringList();
            this.State = new CriteriaStringList();
            // The radius starts at 1000 and is compared with ZoneLoc.Distance, so it has to be in
            // the same unit that method returns.
            this.Radius = new CriteriaRadius() { Params = 1000 };
            this.Azm = new CriteriaAzmRange();
            this.Dist = new CriteriaDoubleRange();
        }

        /// <summary>
        /// Checks to see if this filter matches the incoming spot.
        /// </summary>
        /// <param name="spot">Incoming spot to test.</param>
        /// <returns>True if the filter matches the spot, according to the logic in
        /// Criteria&lt;T&gt;.Check and its derivatives.</returns>
        public bool IsMatch(Spot spot)
        {
            // return value, indicating if the filter matched the input spot
            bool res = true;

            // specified if at least one filter was executed
            bool active = false;

            // indicates if at least one filter matched
            bool match = false;

            // check if the filter is enabled; if not, then it never matches and we are done
            if (!this.IsEnabled)
            {
                // A disabled filter leaves active and match false, and the final test then returns
                // false.
                res = false;
            }
            else
            {
                // NOTE: the following order is rather arbitrary but optimized in a way that
                // ulikely filters are executed first

                // NOTE: if a filter returned true, then we don't have to execute any remaining
                // filters, hence the short-circuit logic at each step

                // during execution, each call to Check will execute the filter if it is enabled
                // and will also clear the "match" flag on a filter miss; on a filter hit it will 
                // also set the "active" flag and set "match" only if it is false

                bool dummy =
                        DE.Check(spot.DE.Callsign, null, null, ref res, ref active, ref match) ||
                        Freq.Check(spot.Freq, 0, null, ref res, ref active, ref match) ||
                        Bands.Check(spot.Band, null, null, ref res, ref active, ref match) ||
                        DX.Check(spot.DX.Callsign, null, null, ref res, ref active, ref match) ||
                        (!spot.IgnoreSnrWpm && SNR.Check(spot.dB, spot.WPM, spot.Type, ref res, ref active, ref match)) ||
                        (!spot.IgnoreSnrWpm && WPM.Check(spot.WPM, 0, null, ref res, ref active, ref match)) ||
                        Types.Check(spot.Type, null, null, ref res, ref active, ref match) ||
                        Prefixes.Check(spot.Pfx, null, null, ref res, ref active, ref match) ||
                        Cont.Check(spot.Continent, null, null, ref res, ref active, ref match) ||
                        CQ.Check(spot.CQ.ToString(), null, null, ref res, ref active, ref match) ||
                        ITU.Check(spot.ITU.ToString(), null, null, ref res, ref active, ref match) ||
                        Area.Check(spot.Area, null, null, ref res, ref active, ref match) ||
                        State.Check(spot.State, null, null, ref res, ref active, ref match) ||
                        Radius.Check(spot.Lat, spot.Lon, null, ref res, ref active, ref match) ||
                        Azm.Check(spot.Azm, 0, null, ref res, ref active, ref match) ||
                        Dist.Check(spot.Dist, 0, null, ref res, ref active, ref match);
            }

            // this is subtle but also simple.  result is true only if all enabled filters
            // match. but at least one filter must be enabled
            bool ret = res && (match ? active : true);
            // Check sets match when an OR criterion is enabled and active when one hits. With no
            // OR criterion the result is res alone; otherwise at least one of them has to hit.
            return ret;
        }

        /// <summary>
        /// Initializes default filters such as individual bands groups.
        /// </summary>
        /// <param name="Bands">Static collection of the band data, obtained from the
        /// on-disk Bands.cs object.</param>
        public static void CreateDefaultFilters(ObservableCollection<Band> Bands)
        {
            // initialize filters by chart array; filters[0] is for the path grid
            int pageNum = 0;
            int chartNum = 0;
            ObservableCollection<Filter> fl = new ObservableCollection<Filter>();

            // "Total" lists every named band in one string separated by single spaces, for example
            // "160m 80m 40m". How it is split depends on CharSep in the base class.
            Filter filter = new Filter("Total", pageNum, chartNum++);
            filter.ColorName = "Black";
            bool first = true;
            StringBuilder sb = new StringBuilder();
            foreach (Band b in Bands)
                if (!string.IsNullOrEmpty(b.BandName))
                {
                    if (!first)
                        sb.Append(' ');
                    else
                        first = false;

                    sb.Append(b.BandName);
                }

            filter.Bands.Params = sb.ToString();
            filter.Bands.IsEnabled = true;
            fl.Add(filter);

            // Only bands flagged IsBandChart get their own chart. These filters also feed the map
            // and the path grid, and take the band's colour and enabled state.
            foreach (Band b in Bands)
                if (b.IsBandChart && !string.IsNullOrEmpty(b.BandName))
                {
                    filter = new Filter(b.BandName, pageNum, chartNum++);
                    filter.Bands.Params = b.BandName;
                    filter.Bands.IsEnabled = true;
                    filter.Color = b.Color;
                    filter.IsEnabled = b.IsEnabled;
                    filter.IsMap = true;
                    filter.IsPathGrid = true;
                    fl.Add(filter);
                }

            // Page 0 is always the path grid page. Chart numbers run from 0 in the order the
            // filters were added, with Total at 0.
            Filters[0] = fl;    // path grid tab (page index zero)

            // now create headings for the 10 charts on the second tab in split mode
            fl = new ObservableCollection<Filter>();

            // Split charts bearing headings now customizable by overwriting the data 
            // embedded in the Filters array, which is ByPage, ByCell. ByPage[0] always contains
            // the path grid, which is not split into directionals.

            pageNum++;
            // Chart numbering starts again at 0 on the second page.
            chartNum = 0;

            // Each sector runs from Params up to AzmHigh. Each sector's high is the next one's
            // low, so the ten sectors cover the whole circle with no gap.
            filter = new Filter("22°", pageNum, chartNum++); filter.Azm.Params = 22; filter.Azm.AzmHigh = 38; filter.Azm.IsEnabled = true;
            fl.Add(filter);
            filter = new Filter("38°", pageNum, chartNum++); filter.Azm.Params = 38; filter.Azm.AzmHigh = 80; filter.Azm.IsEnabled = true;
            fl.Add(filter);
            filter = new Filter("80°", pageNum, chartNum++); filter.Azm.Params = 80; filter.Azm.AzmHigh = 110; filter.Azm.IsEnabled = true;
            fl.Add(filter);
            filter = new Filter("110°", pageNum, chartNum++); filter.Azm.Params = 110; filter.Azm.AzmHigh = 154; filter.Azm.IsEnabled = true;
            fl.Add(filter);
            filter = new Filter("154°", pageNum, chartNum++); filter.Azm.Params = 154; filter.Azm.AzmHigh = 258; filter.Azm.IsEnabled = true;
            fl.Add(filter);
            filter = new Filter("258°", pageNum, chartNum++); filter.Azm.Params = 258; filter.Azm.AzmHigh = 286; filter.Azm.IsEnabled = true;
            fl.Add(filter);
            filter = new Filter("286°", pageNum, chartNum++); filter.Azm.Params = 286; filter.Azm.AzmHigh = 304; filter.Azm.IsEnabled = true;
            fl.Add(filter);
            filter = new Filter("304°", pageNum, chartNum++); filter.Azm.Params = 304; filter.Azm.AzmHigh = 322; filter.Azm.IsEnabled = true;
            fl.Add(filter);
            filter = new Filter("322°", pageNum, chartNum++); filter.Azm.Params = 322; filter.Azm.AzmHigh = 342; filter.Azm.IsEnabled = true;
            fl.Add(filter);
            // The last sector's high (22) is below its low (342), so it spans north through 0°.
            // Any change to the sector bounds must keep this wrap.
            filter = new Filter("342°", pageNum, chartNum++); filter.Azm.Params = 342; filter.Azm.AzmHigh = 22; filter.Azm.IsEnabled = true;
            fl.Add(filter);

            // Filters has only two slots, so only pages 0 and 1 exist.
            Filters[1] = fl;    // split by azimuth page (page index 1)
        }
    }

    /// <summary>
    /// Filter type used commonly for primitive types where ranges are not applicable.
    /// Implements the logic for a single filter instance.
    /// </summary>
    [DataContract]
    public class CriteriaStringList : Criteria<string, string>
    {
        /// <summary>
        /// Specified if wildcard matching is enabled.
        /// </summary>
        private bool HasPlus { get; set; }

        /// <summary>
        /// Specifies if wildcard match codes have been compiled in this collection.
        /// </summary>
        private bool EndsPlus { get; set; }

        /// <summary>
        /// Array of exact spot match tokens, such as call signs.
        /// </summary>
        private List<string> ParamList { get; set; }

        /// <summary>
        /// Array of wildcard character tokens, such as K* for K.
        /// </summary>
        private List<string> PlusList { get; set; }

        /// <summary>
        /// Get or set the matching criteria tokens as a string.
        /// The setter compiles the token array for faster filter operations
        /// and also sets the wildcard parameter to the default.
        /// </summary>
        [DataMember]
        public override string Params
        {
            get { return base.Params; }
            
            set
            {
                // Each assignment rebuilds the token lists from scratch, so no tokens from an
                // earlier value remain.
                base.Params = value;

                ParamList = new List<string>();
                PlusList = new List<string>();
                HasPlus = false;

                // compile for faster filtering
                if (!string.IsNullOrEmpty(value))
                {
                    // A null or empty value leaves both lists empty and HasPlus false, so Match
                    // finds nothing.
                    string[] l = value.Split(CharSep);
                    foreach (string s in l)
                        if (s == "+")
                        {
                            // A lone "+" sets HasPlus. Then any incoming value ending in "+"
                            // matches, whatever comes before it.
                            HasPlus = true;
                        }
                        else if (s.EndsWith("+") && s.Length > 1)
                        {
                            // Every "+" is removed, not only the last one. So "K+" is stored as
                            // "K" in PlusList.
                            string s2 = s.Replace("+", string.Empty);
                            PlusList.Add(s2);
                        }
                        else
                        {
                            ParamList.Add(s);
                        }
                }
            }
        }

        /// <summary>
        /// Internal implementation of the filter logic.
        /// </summary>
        /// <param name="incoming">Input token to be filtered.</param>
        /// <param name="dummy">Unused parameter.</param>
        /// <param name="dummy2">Unused parameter.</param>
        /// <returns>True if the filter matches.</returns>
        protected override bool Match(string incoming, string dummy, string dummy2)
        {
            // indicates if a filter matched
            bool res = false;

            // only do something if filtering is enabled and the tokens have been compiled
            if (IsEnabled && ParamList != null)
            {
                // A plus token matches any value that starts with it, after the value's "+" signs
                // are removed. Otherwise a value ending in "+" needs a lone "+", and any other value
                // an exact, case-sensitive entry in ParamList.
                bool ep = incoming.EndsWith("+");
                string k = incoming.Replace("+", string.Empty);
                bool startsWithPlusToken = PlusList.Any(p => k.StartsWith(p, StringComparison.Ordinal));

                if (ep)
                    res = HasPlus || startsWithPlusToken;
                else
                    res = ParamList.Contains(incoming) || startsWithPlusToken;
            }

            // A disabled criterion always returns false here.
            return res;
        }
    }

    /// <summary>
    /// Filter type for double values with a low/high range.
    /// Implements the logic for a single filter instance.
    /// </summary>
    [DataContract]
    public class CriteriaDoubleRange : Criteria<double, double>
    {
        /// <summary>
        /// Lower bound for matching spots.
        /// Inherits Upper bound for matching spots from the base class.
        /// Filtering on SNR uses both Upper and Lower bounds because the upper bound
        /// in that case is the highest SNR to accept.
        /// </summary>
        [DataMember] public double High { get; set; }

        /// <summary>
        /// Internal implementation of the filter logic.
        /// </summary>
        /// <param name="num">Value to filter.</param>
        /// <param name="dummy">Unused parameter.</param>
        /// <param name="dummy2">Unused parameter.</param>
        /// <returns>True if the filter matches.</returns>
        protected override bool Match(double num, double dummy, string dummy2)
        {
            // indicates if a filter matched
            bool res = false;

            // only do something if filtering is enabled
            if (IsEnabled)
            {
                // validate range
                double low = base.Params;
                // Both bounds at zero, or low not below High, makes the range invalid, and it
                // never matches. Both ends are inclusive: low 14000 and High 14350 match 14074 and
                // 14350.
                if ((low != 0 || High != 0) && low < High)
                {
                    // check for match
                    if (num >= low && num <= High)
                        res = true;
                }
            }

            return res;
        }
    }

    /// <summary>
    /// Filter type for short values with a low/high range.
    /// </summary>
    [DataContract]
    public class CriteriaShortRange : Criteria<short, short>
    {
        /// <summary>
        /// Lower bound for matching spots.
        /// Inherits Upper bound for matching spots from the base class.
        /// Filtering on SNR uses both Upper and Lower bounds because the upper bound
        /// in that case is the highest SNR to accept.
        /// </summary>
        [DataMember] public short High { get; set; }

        /// <summary>
        /// Internal implementation of the filter logic.
        /// </summary>
        /// <param name="num">Value to filter.</param>
        /// <param name="dummy">Unused parameter.</param>
        /// <param name="dummy2">Unused parameter.</param>
        /// <returns>True if the filter matches.</returns>
        protected override bool Match(short num, short dummy, string dummy2)
        {
            // indicates if a filter matched
            bool res = false;

            // only do something if filtering is enabled
            if (IsEnabled)
            {
                // validate range
                short low = base.Params;
                // The same rules as the double range apply. With the default 0..99 a speed of 25
                // matches, but so does a speed of 0.
                if ((low != 0 || High != 0) && low < High)
                {
                    // check for match
                    if (num >= low && num <= High)
                        res = true;
                }
            }

            return res;
        }
    }

    /// <summary>
    /// CriteriaDoubleRange for SNR, but SNR is filtered by skipping CW events at
    /// zero WPM.
    /// </summary>
    [DataContract]
    public class CriteriaSnrRange : CriteriaDoubleRange
    {
        /// <summary>
        /// Constructor. Initializes the defaults for Upper and Lower bounds.
        /// </summary>
        public CriteriaSnrRange() : base() { High = 99; }

        /// <summary>
        /// Internal implementation of the filter logic.
        /// </summary>
        /// <param name="snr">Value to filter.</param>
        /// <param name="wpm">Speed of CW event.</param>
        /// <param name="spotType">Type of spot, CW or not.</param>
        /// <returns>True if the filter matches.</returns>
        protected override bool Match(double snr, double wpm, string spotType)
        {
            // indicates if a filter matched
            bool res = false;

            // DAtlas sends 0db for CW events when the WPM isn't known yet.  We don't want to count
            // "no data" as a '0" SNR reading, so don't post a count.
            if (wpm > 0 || (spotType != "CW" && spotType != "CW+"))
                res = base.Match(snr, 0, null);

            // A CW or "CW+" spot with zero WPM always returns false here, so a placeholder 0 dB
            // reading is never counted as a real SNR.
            return res;
        }
    }

    /// <summary>
    /// Filter on the distance of a spot from a center location.
    /// The base class parameter holds the maximum distance.
    /// </summary>
    [DataContract]
    public class CriteriaRadius : Criteria<double, double>
    {
        /// <summary>
        /// Radius center.
        /// </summary>
        [DataMember] public double Latitude { get; set; }

        /// <summary>
        /// Radius center.
        /// </summary>
        [DataMember] public double Longitude { get; set; }

        /// <summary>
        /// Internal implementation of the filter logic.
        /// </summary>
        /// <param name="lat">Value to filter. Latitude.</param>
        /// <param name="lon">Value to filter. Longitude.</param>
        /// <param name="dummy">Unused parameter.</param>
        /// <returns>True if the filter matches.</returns>
        protected override bool Match(double lat, double lon, string dummy)
        {
            // Params holds the maximum distance from the centre set by Latitude and Longitude.
            double dist = base.Params;

            // find the distance from the current lat/lon
            double dist2 = ZoneLoc.Distance(Latitude, Longitude, lat, lon);

            // The test is strictly less than, so a spot exactly at the radius is excluded. A spot
            // whose Lat and Lon are both 0 is measured like any real position.
            return dist2 < dist;
        }
    }
}
