/*
 * Models one station callsign and works out where it is. The constructor splits slash-separated
 * forms and derives the WPX prefix. Lookup builds each Call once, keeps it in the process-wide
 * MemoryCache, runs DeterminePrefix against the Alias and Prefix indexes, and may seed Grid from
 * RBN skimmer data. FillIn later copies fields from a Qrz lookup. The Lat, Lon and zone getters
 * read Prefix as their last fallback, so they rely on DeterminePrefix having run first, which
 * Lookup does before handing the object out.
 */
using System;
using System.Linq;
using System.Xml;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.Globalization;


namespace ViewProp
{
    /// <summary>
    /// Instances sort by Callsign through CompareTo at the end of the class.
    /// </summary>
    public class Call : IComparable
    {
        public string Callsign { get; set; }
        public string Subcall { get; set; }
        public bool Filled { get; set; }

        public string Fname { get; set; }
        public string Lname { get; set; }
        public string Name { get; set; }  // constructed from first/last names

        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string State { get; set; }

        public string Zip { get; set; }
        public string Country { get; set; }

        public string WPX { get; set; }

        /// <summary>
        /// Backing stores for qrz.com or state coordinates written through the Lat/Lon setters. The
        /// getters use them only when at least one of the pair is more than one degree from zero.
        /// </summary>
        private float? _Lat;    // from qrz.com, may be null
        private float? _Lon;    // from qrz.com, may be null

        /// <summary>
        /// Picks a latitude by priority: the user's own configured position, then Grid, then the
        /// state's position for spot-state, then stored coordinates, then Alias, then Prefix.
        /// Setting Lat stores the raw value, but reading it back may return a different source.
        /// </summary>
        public float Lat
        {
            get
            {
                // Every branch below assigns latitude, so the 999 start value never reaches the
                // return.
                float latitude = 999.0f;
                bool gotit = false;

                if (Callsign == Properties.Settings.Default.UserCallsign)
                {
                    latitude = Properties.Settings.Default.UserLatitude;
                    gotit = true;
                }
                else if (!String.IsNullOrEmpty(Grid)
                    && (String.IsNullOrEmpty(Geoloc) || (Geoloc == "state") || (Geoloc == "spot-state") || (Geoloc == "dxcc") || (Geoloc == "none")))
                {
                    // Grid wins whenever Geoloc is empty or one of the listed coarse values. Any
                    // other Geoloc skips the grid and falls through to the stored coordinates.
                    // Example: Geoloc "state" with Grid "FN42" gives GridToLat("FN42").
                    latitude = GridToLat(Grid);
                    gotit = true;
                }
                else if (!String.IsNullOrEmpty(Geoloc) && (Geoloc == "spot-state") && !String.IsNullOrEmpty(State))
                {
                    // A spot-state call with a recognised state takes USState's latitude. An
                    // unknown state name falls through to the stored coordinates below.
                    USState s = USState.GetState(State);
                    if (s != null)
                    {
                        latitude = (float)s.Latitude;
                        gotit = true;
                    }
                }

                if (!gotit)
                {
                    // Example: _Lat 0.5 with _Lon 0.3 is ignored and Alias or Prefix is used
                    // instead. _Lat 0.5 with _Lon -70 is accepted.
                    if ((_Lat != null) && ((Math.Abs(_Lat.Value) > 1.0F) || ((_Lon != null) && (Math.Abs(_Lon.Value) > 1.0F))))
                    {
                        latitude = _Lat.Value;
                        gotit = true;
                    }
                    else if (Alias != null)
                    {
                        latitude = Alias.Latitude;
                        gotit = true;
                    }
                    else
                    {
                        latitude = Prefix.Latitude;
                        gotit = true;
                    }
                }

                if (latitude > 90.0f)
                {
                    return latitude;
                }
                else
                {
                    return latitude;
                }
            }
            set
            {
                _Lat = value;
            }
        }

        /// <summary>
        /// Uses the same priority order as Lat, so both getters draw the pair from one source. Keep
        /// the two sets of conditions in step when changing either.
        /// </summary>
        public float Lon
        {
            get
            {
                if (Callsign == Properties.Settings.Default.UserCallsign)
                {
                    return Properties.Settings.Default.UserLongitude;
                }
                else if (!String.IsNullOrEmpty(Grid)
                    && (String.IsNullOrEmpty(Geoloc) || (Geoloc == "state") || (Geoloc == "spot-state") || (Geoloc == "dxcc") || (Geoloc == "none")))
                {
                    return GridToLon(Grid);
                }
                else
                {
                    if (!String.IsNullOrEmpty(Geoloc) && (Geoloc == "spot-state") && !String.IsNullOrEmpty(State))
                    {
                        USState s = USState.GetState(State);
                        if (s != null)
                        {
                            return (float)s.Longitude;
                        }
                    }

                    if ((_Lon != null) && ((Math.Abs(_Lon.Value) > 1.0F) || ((_Lat != null) && (Math.Abs(_Lat.Value) > 1.0F))))
                    {
                        return _Lon.Value;
                    }
                    else if (Alias != null)
                    {
                        return Alias.Longitude;
                    }
                    else
                    {
                        return Prefix.Longitude;
                    }
                }
            }
            set
            {
                _Lon = value;
            }
        }
        /// <summary>
        /// Great-circle result from ZoneLoc between the map's home point and this call's derived
        /// Lat/Lon, truncated toward zero. Each read recomputes it, so it follows later changes
        /// made by FillIn.
        /// </summary>
        public Int32 Dist
        {
            get
            {
                double d = ZoneLoc.Distance(Map.HomeLatitude, Map.HomeLongitude, Lat, Lon);
                return (Int32)d;
            }
        }
        public string Grid { get; set; }

        public string County { get; set; }
        public string Ccode { get; set; }

        public string Fips { get; set; }

        public string Land { get; set; }

        public string Efdate { get; set; }

        public string Class { get; set; }

        public string Codes { get; set; }

        public string Qslmgr { get; set; }
        public string Email { get; set; }
        public string Url { get; set; }
        public string Uviews { get; set; }
        public string Bio { get; set; }
        public string Biodate { get; set; }
        public string Image { get; set; }
        public string Imageinfo { get; set; }
        public string Moddate { get; set; }

        public string Eqsl { get; set; }
        public string Mqsl { get; set; }

        private short? _Cqzone;
        /// <summary>
        /// Prefers the qrz.com zone filled in by FillIn, then the alias zone when it has one, then
        /// the prefix zone.
        /// </summary>
        public short Cqzone
        {
            get
            {
                if (_Cqzone != null)
                {
                    return _Cqzone.Value;
                }
                else if ((Alias != null) && (Alias.CqZone != null))
                {
                    return Alias.CqZone.Value;
                }
                else
                {
                    return Prefix.CqZone;
                }
            }
            set
            {
                _Cqzone = value;
            }
        }
        private short? _Ituzone;
        /// <summary>
        /// Same fallback chain as Cqzone: qrz.com value, then alias, then prefix.
        /// </summary>
        public short Ituzone
        {
            get
            {
                if (_Ituzone != null)
                {
                    return _Ituzone.Value;
                }
                else if ((Alias != null) && (Alias.ItuZone != null))
                {
                    return Alias.ItuZone.Value;
                }
                else
                {
                    return Prefix.ItuZone;
                }
            }
            set
            {
                _Ituzone = value;
            }
        }

        public string Lotw { get; set; }

        public string User { get; set; }

        public string Geoloc { get; set; }

        /// <summary>
        /// Shared by every cached Call. The sliding expiration drops an entry only after four hours
        /// without a cache access.
        /// </summary>
        public static CacheItemPolicy Policy = new CacheItemPolicy { SlidingExpiration = TimeSpan.FromHours(4) };
        /// <summary>
        /// Makes Lookup's read, build and insert one step, so two threads cannot each build and
        /// cache the same callsign.
        /// </summary>
        static object CacheLock = new object();

        static char[] CharSep = new char[] { '/' };

        /// <summary>
        /// Filled in by DeterminePrefix. Alias stays null unless an exact or partial alias match is
        /// used.
        /// </summary>
        public Alias Alias;
        public Prefix Prefix;

        /// <summary>
        /// Computed once on the first Key read and never reset.
        /// </summary>
        private string _Key = null;

        // Make guesses about how long this part of the call sign should be (up to five letters)

        private Regex Callrg = new Regex(@"\b([A-Z0-9][A-Z]*)([0-9]{1,4})([A-Z]{1,5})\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches a leading digit or letter, up to three more letters, then one to four digits.
        /// For example "W1AW" gives "W1", "VP2MXX" gives "VP2" and "3D2AB" gives "3D2".
        /// </summary>
        private Regex WPXrg = new Regex(@"([A-Z0-9][A-Z]{0,3})([0-9]{1,4})", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Only sets Callsign and WPX; prefix and alias resolution happen in DeterminePrefix,
        /// called from Lookup.
        /// </summary>
        public Call(string callsign)
        {
            Callsign = callsign;

            // Example splits: "KH6/W1AW" gives main W1AW and follow KH6. "W1AW/4" gives main W1AW
            // and follow 4.
            string[] splitcall = callsign.Split(CharSep);
            if (splitcall.Length == 1)
            {
                WPX = GetBasicWPX(callsign);
            }
            else
            {
                string mainCallsign;
                string followCall;

                if (splitcall.Length == 2)
                {
                    // The longer part is taken as the real call, and a "QRP" suffix is always the
                    // follow part. On equal lengths, as in "VP2M/W1AW", the second part becomes
                    // the main call.
                    if ((splitcall[0].Length > splitcall[1].Length) || (splitcall[1] == "QRP"))
                    {
                        mainCallsign = splitcall[0];
                        followCall = splitcall[1];
                    }
                    else
                    {
                        mainCallsign = splitcall[1];
                        followCall = splitcall[0];
                    }
                }
                else if (splitcall.Length == 3)
                {
                    // Three parts are read as prefix/call/suffix. For "KH6/W1AW/P" the main call
                    // is W1AW and the follow part is KH6.
                    mainCallsign = splitcall[1];
                    followCall = splitcall[0];
                }
                else
                {
                    // Four or more parts leave WPX null. Callsign keeps the full slashed string.
                    return;
                }

                string sub = followCall;
                if (String.IsNullOrEmpty(sub))
                {
                    // A trailing or leading slash, as in "W1AW/", strips the call down to W1AW.
                    // Callsign is rewritten here, but Lookup still caches under the original
                    // string.
                    callsign = mainCallsign;
                    Callsign = mainCallsign;
                    WPX = GetBasicWPX(callsign);
                }
                else if ((sub == "A") || (sub == "M") || (sub == "MM") || (sub == "B") || (sub == "P") || (sub == "E") || (sub == "J") || (sub == "QRP") || (sub == "AM"))
                {
                    // Operating-mode suffixes do not change the prefix. The regex runs on the
                    // whole string, so "W1AW/P" still yields "W1".
                    WPX = GetBasicWPX(callsign);
                }
                else
                {
                    Int32 iTest;
                    bool isNumeric = Int32.TryParse(sub, out iTest);
                    if (isNumeric)
                    {
                        // A numeric follow part replaces the call's digits. For "W1AW/4", group 1
                        // is "W", so WPX becomes "W4". If the regex fails, WPX stays null.
                        Match match = WPXrg.Match(mainCallsign);
                        if (match.Success)
                        {
                            string letters = match.Groups[1].Value;
                            WPX = letters + sub;
                        }
                    }
                    else
                    {
                        if (sub.Length > 0)
                        {
                            // A non-numeric follow part is the prefix itself. "KH6" ends in a
                            // digit and is kept, while "F" becomes "F0".
                            string endchar = sub.Substring(sub.Length - 1);
                            isNumeric = Int32.TryParse(endchar, out iTest);
                            if (isNumeric)
                            {
                                WPX = sub;
                            }
                            else
                            {
                                WPX = sub + "0";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first WPXrg match in the string, or null when nothing matches.
        /// </summary>
        private string GetBasicWPX(string callsign)
        {
            string ret = null;

            Match match = WPXrg.Match(callsign);
            if (match.Success)
            {
                ret = match.Value;
            }

            return ret;
        }

        /// <summary>
        /// Fills this call from qrz.com data at most once per instance, guarded by Filled.
        /// onlyFromCache restricts the lookup to Qrz's cache. When Qrz reports cacheIt, the
        /// location, address and zone block is skipped and only the descriptive fields are copied.
        /// </summary>
        public void FillIn(Model model, bool onlyFromCache)
        {
            if (!Filled)
            {
                bool fromCache;
                XmlNamespaceManager nsmgr;
                string expiration;
                bool cacheIt;
                XmlDocument doc = null;
                string root;
                if (onlyFromCache)
                {
                    doc = Qrz.LookupCallFromCache(Callsign, out root, out nsmgr, out expiration, out fromCache, out cacheIt);
                }
                else
                {
                    doc = Qrz.LookupCall(Callsign, out root, out nsmgr, out fromCache, out cacheIt);
                }

                if (cacheIt)
                {
                    this.Filled = true;
                }

                // A null document with cacheIt false leaves Filled false, so a later FillIn call
                // tries again.
                if (doc != null)
                {
                    string error = Qrz.QuerySession(doc, nsmgr, "Error");
                    if (String.IsNullOrEmpty(error))
                    {
                        // The result is used only if it carries a "call" node. Otherwise it is
                        // only logged, and Filled is still set at the end.
                        string nodeValue = Qrz.Query(doc, nsmgr, "call");
                        if (!String.IsNullOrEmpty(nodeValue))
                        {
                            Fname = Qrz.Query(doc, nsmgr, "fname") ?? String.Empty;
                            Lname = Qrz.Query(doc, nsmgr, "name") ?? String.Empty;

                            // Example: fname "JOHN" with an empty name gives Name "John". Both
                            // empty gives "".
                            Name = "";
                            string fname = FormatName(Fname);
                            string lname = FormatName(Lname);
                            if (fname.Length > 0)
                            {
                                if (lname.Length > 0)
                                {
                                    Name = fname + " " + lname;
                                }
                                else
                                {
                                    Name = fname;
                                }
                            }
                            else if (lname.Length > 0)
                            {
                                Name = lname;
                            }

                            if (!cacheIt)
                            {
                                string tmpGeoloc = Qrz.Query(doc, nsmgr, "geoloc");
                                // An existing spot-state setting survives a qrz geoloc of "dxcc"
                                // or "none", so the getters keep using the state position. Any
                                // other qrz value replaces it.
                                if (Geoloc == "spot-state")
                                {
                                    if ((tmpGeoloc != "dxcc") && (tmpGeoloc != "none"))
                                    {
                                        Geoloc = tmpGeoloc;
                                    }
                                }
                                else
                                {
                                    Geoloc = tmpGeoloc;
                                }

                                Addr1 = Qrz.Query(doc, nsmgr, "addr1");
                                Addr2 = Qrz.Query(doc, nsmgr, "addr2");

                                // State is read only for these primary prefixes. A recognised
                                // state also writes its coordinates into _Lat/_Lon, which become
                                // the reference point for the distance check below.
                                if ((Prefix.PrimaryPrefix == "K") || (Prefix.PrimaryPrefix == "KH6") || (Prefix.PrimaryPrefix == "KL7"))
                                {
                                    string tmpState = Qrz.Query(doc, nsmgr, "state");
                                    USState s = USState.GetState(tmpState);
                                    if (s != null)
                                    {
                                        State = tmpState;
                                        Lat = (float)s.Latitude;
                                        Lon = (float)s.Longitude;
                                    }
                                }
                                else
                                {
                                    State = String.Empty; // don't cache "NONE" or something else funkily
                                }

                                Zip = Qrz.Query(doc, nsmgr, "zip");
                                Country = Qrz.Query(doc, nsmgr, "country");

                                string lat = Qrz.Query(doc, nsmgr, "lat");
                                if (lat != null)
                                {
                                    float latf = (float)Convert.ToDouble(lat, CultureInfo.InvariantCulture);
                                    string slon = Qrz.Query(doc, nsmgr, "lon");
                                    if (slon != null)
                                    {
                                        float lonf = (float)Convert.ToDouble(slon, CultureInfo.InvariantCulture);
                                        // The qrz coordinates are accepted only if they fall under
                                        // 6000 from the position the getters currently report,
                                        // which may come from the state set above, the grid, the
                                        // alias or the prefix.
                                        double d = ZoneLoc.Distance(Lat, Lon, latf, lonf);
                                        if (d < 6000.0)
                                        {
                                            Lat = latf;
                                            Lon = lonf;
                                        }
                                    }
                                }

                                // A grid already set, for example from RBN data in Lookup, is kept
                                // rather than replaced by qrz's grid.
                                if (Grid == null)
                                {
                                    Grid = Qrz.Query(doc, nsmgr, "grid");
                                }

                                County = Qrz.Query(doc, nsmgr, "county");
                                Ccode = Qrz.Query(doc, nsmgr, "ccode");
                                Fips = Qrz.Query(doc, nsmgr, "fips");
                                Land = Qrz.Query(doc, nsmgr, "land");
                                // QueryInt results go into the nullable backing fields. A null
                                // result lets the Cqzone/Ituzone getters fall back to the alias or
                                // prefix.
                                _Cqzone = Qrz.QueryInt(doc, nsmgr, "cqzone");
                                _Ituzone = Qrz.QueryInt(doc, nsmgr, "ituzone");
                                User = Qrz.Query(doc, nsmgr, "user");
                            }

                            Efdate = Qrz.Query(doc, nsmgr, "efdate");
                            Class = Qrz.Query(doc, nsmgr, "class");
                            Codes = Qrz.Query(doc, nsmgr, "codes");
                            Qslmgr = Qrz.Query(doc, nsmgr, "qslmgr");
                            Email = Qrz.Query(doc, nsmgr, "email");
                            Url = Qrz.Query(doc, nsmgr, "url");
                            Uviews = Qrz.Query(doc, nsmgr, "u_views");
                            Bio = Qrz.Query(doc, nsmgr, "bio");
                            Biodate = Qrz.Query(doc, nsmgr, "biodate");
                            Image = Qrz.Query(doc, nsmgr, "image");
                            Imageinfo = Qrz.Query(doc, nsmgr, "imageinfo");
                            Moddate = Qrz.Query(doc, nsmgr, "moddate");
                            Eqsl = Qrz.Query(doc, nsmgr, "eqsl");
                            Mqsl = Qrz.Query(doc, nsmgr, "mqsl");
                            Lotw = Qrz.Query(doc, nsmgr, "lotw");

                            // Only fresh, non-cached results are echoed, and only when the setting
                            // is on. Dispatcher.Invoke runs the text append on the UI thread and
                            // blocks until it finishes.
                            if (!fromCache && Properties.Settings.Default.ShowQrzCom)
                            {
                                model.Dispatcher.Invoke(new Action(() =>
                                {
                                    model.Main.AddSpotText(String.Format("qrz.com XML call: {0}, name = {1}, lat = {2}, lon = {3}, dist = {4}", Callsign, Name, _Lat, _Lon, Dist));
                                }));
                            }
                        }
                        else
                        {
                            model.Dispatcher.Invoke(new Action(() =>
                            {
                                model.Main.AddDebug(String.Format("Call field missing from qrz.com result. Call = {0}, root = {1}", Callsign, root));
                            }));
                        }
                    }
                    else
                    {
                        if (Properties.Settings.Default.ShowQrzCom)
                        {
                            model.Dispatcher.Invoke(new Action(() =>
                            {
                                // Not-found results are reported only for fresh lookups. root is
                                // shown separately when it differs from Callsign.
                                if (error.Contains("Not found"))
                                {
                                    if (!fromCache)
                                    {
                                        if (Callsign == root)
                                        {
                                            model.Main.AddSpotText(String.Format("qrz.com call not found: {0}", root));
                                        }
                                        else
                                        {
                                            model.Main.AddSpotText(String.Format("qrz.com call not found: {0} ({1})", root, Callsign));
                                        }
                                    }
                                }
                                else
                                {
                                    model.Main.AddSpotText(String.Format("qrz.com XML error. Call = {0}, root = {1}, error = {2}", Callsign, root, error));
                                }
                            }));
                        }
                    }
                    // Set after any non-null document, errors included, so this instance does not
                    // query again.
                    Filled = true;
                }
            }
        }

        /// <summary>
        /// Changes only names that are entirely upper case; mixed-case and empty names come back
        /// unchanged. After ToTitleCase, any callsign-shaped token such as "W1aw" is uppercased
        /// again, and listed words such as " Iii" and "Arrl " are restored. FillIn passes non-null
        /// strings.
        /// </summary>
        private string FormatName(string name)
        {
            if ((name.Length > 0) && (name == name.ToUpper()))
            {
                name = name.ToTitleCase();

                MatchCollection matches = Callrg.Matches(name);
                foreach (Match m in matches)
                {
                    name = name.Replace(m.Value, m.Value.ToUpper());
                }
                name = name.Replace("Ncdxf", "NCDXF").Replace(" Iii", " III").Replace(" Dx", " DX").Replace("Arrl ", "ARRL ");
                name = name.Replace("Iota ", "IOTA ").Replace(" Hq", " HQ");
            }

            return name;
        }

        /// <summary>
        /// Resolution order: exact alias, then the longest alias prefix, then the longest Prefix
        /// index entry strictly longer than that alias match. Example for "W1AW": it tries "W1A",
        /// "W1", "W", and never the full string or the empty string.
        /// </summary>
        private void DeterminePrefix()
        {
            string origcall = Callsign;
            // TryGetValue writes the result straight into the Alias field, and the branch below
            // checks it for null.
            Alias.ExactIndex.TryGetValue(Callsign, out this.Alias);
            if (this.Alias != null)
            {
                this.Prefix = this.Alias.Prefix;
                Subcall = origcall;
            }
            else
            {
                string aliasIndex = null;
                Alias alias = null;
                string callt;
                // KG4 calls of any length other than five are looked up as KA4. Only the lookup
                // copy changes; Callsign keeps KG4.
                if (Callsign.StartsWith("KG4") && (Callsign.Length != 5))
                {
                    callt = Callsign.Replace("KG4", "KA4");
                }
                else
                {
                    callt = Callsign;
                }
                for (int i = callt.Length - 1; i > 0; i--)
                {
                    aliasIndex = callt.Substring(0, i);
                    Alias.AliasIndex.TryGetValue(aliasIndex, out alias);
                    if (alias != null)
                    {
                        break;
                    }
                }

                string prefixIndex = null;
                Prefix pfx = null;
                // When an alias matched, only strictly longer prefixes are tried, so a more
                // specific prefix overrides the alias. If neither is found, Prefix stays
                // unassigned.
                int min = (alias != null) ? aliasIndex.Length : 0;
                for (int i = callt.Length - 1; i > min; i--)
                {
                    prefixIndex = callt.Substring(0, i);
                    Prefix.PrefixIndex.TryGetValue(prefixIndex, out pfx);
                    if (pfx != null)
                    {
                        Subcall = prefixIndex;
                        this.Prefix = pfx;
                        break;
                    }
                }

                // The alias is used only when no longer prefix matched. When a prefix wins, Alias
                // keeps the value written by the exact lookup.
                if ((alias != null) && (pfx == null))
                {
                    Subcall = aliasIndex;
                    this.Alias = alias;
                    this.Prefix = alias.Prefix;
                }
            }
        }

        /// <summary>
        /// Fixed at the first read; later changes to the position, for example from FillIn, do not
        /// update it. The numbers are formatted with the current culture.
        /// </summary>
        public string Key
        {
            get
            {
                if (_Key == null)
                {
                    _Key = String.Format("{0}++{1}", Lat, Lon);
                }
                return _Key;
            }
        }

        /// <summary>
        /// Converts a position to a six-character Maidenhead locator. Example: lat 41.7, lon -72.7.
        /// Longitude n is 107.3, giving field 5 'F', square 3 and subsquare 15 'p'. Latitude n is
        /// 131.7, giving field 13 'N', square 1 and subsquare 16 'q'. The result is "FN31pq".
        /// </summary>
        public static string LatLonToGrid(float lat, float lon)
        {
            char[] g = new char[6];
            float n;

            // first pair: longitude
            n = lon + 180;
            int longField = (int)(n / 20);
            int longSquare = (int)((n % 20) / 2);
            int longSubsq = (int)((n - ((int)(n / 2) * 2)) * 12);
            g[0] = (char)((int)'A' + longField);
            g[2] = (char)((int)'0' + longSquare);
            g[4] = (char)((int)'a' + longSubsq);

            // second pair: latitude
            n = lat + 90;
            int latField = (int)(n / 10);
            int latSquare = (int)(n % 10);
            int latSubsq = (int)((n - (int)(n / 1)) * 24);
            g[1] = (char)((int)'A' + latField);
            g[3] = (char)((int)'0' + latSquare);
            g[5] = (char)((int)'a' + latSubsq);

            return new String(g);
        }

        /// <summary>
        /// Letters count from 'J', so 'A' maps to -90. Four characters return the square's centre,
        /// six the subsquare's centre. Example: "FN31pq" gives 40 + 1 + 16/24 + 1/48 = 41.6875.
        /// Other lengths or out-of-range characters return 0.
        /// </summary>
        public static float GridToLat(string grid)
        {
            grid = grid.ToUpperInvariant();

            double lat = 0.0;
            if (grid.Length >= 4)
            {
                char latre = grid[1];
                char ladig = grid[3];

                if ((latre >= 'A') && (latre <= 'R')
                    && (ladig >= '0') && (ladig <= '9'))
                {
                    if (grid.Length == 4)
                    {
                        int latreval = (int)latre - (int)'J';
                        int ladigval = (int)ladig - (int)'0';

                        lat = latreval * 10 + ladigval + 0.5;
                    }
                    else if (grid.Length == 6)
                    {
                        char lasubrng = grid[5];

                        if ((lasubrng >= 'A') && (lasubrng <= 'X'))
                        {
                            int latreval = (int)latre - (int)'J';
                            int ladigval = (int)ladig - (int)'0';
                            int lasubval = (int)lasubrng - (int)'A';

                            double ladelta = 1.0 / 24.0;

                            lat = latreval * 10 + ladigval + ladelta * lasubval + ladelta * 0.5;

                        }
                    }
                }
            }

            return (float)lat;
        }

        /// <summary>
        /// Example: "FN31pq" gives -80 + 6 + 15/12 + 1/24, about -72.71. Invalid or unsupported
        /// grids return 0.
        /// </summary>
        public static float GridToLon(string grid)
        {
            grid = grid.ToUpperInvariant();

            double lon = 0.0;
            if (grid.Length >= 4)
            {
                char lonre = grid[0];
                char lodig = grid[2];

                int lonreval = (int)lonre - (int)'J';
                int lodigval = (int)lodig - (int)'0';

                if ((lonre >= 'A') && (lonre <= 'R')
                    && (lodig >= '0') && (lodig <= '9'))
                {
                    if (grid.Length == 4)
                    {
                        lon = lonreval * 20 + lodigval * 2 + 1; // returns CENTER of grid square
                    }
                    else if (grid.Length == 6)
                    {
                        char losubrng = grid[4];

                        if ((losubrng >= 'A') && (losubrng <= 'X'))
                        {
                            int lasubval = (int)losubrng - (int)'A';

                            double landelta = 1.0 / 12.0;

                            lon = lonreval * 20 + lodigval * 2 + landelta * lasubval + landelta * 0.5;
                        }
                    }

                    if (lon > 180.0)
                    {
                        lon -= 360.0;
                    }
                }
            }

            return (float)lon;
        }

        public override string ToString()
        {
            return Callsign;
        }

        /// <summary>
        /// Returns one shared Call per input string, building it under the lock. The cache key is
        /// the string as passed in, even if the constructor shortened Callsign.
        /// </summary>
        public static Call Lookup(string callsign)
        {
            ObjectCache cache = MemoryCache.Default;
            Call c = null;
            lock (CacheLock)
            {
                c = cache[callsign] as Call;
                if (c == null)
                {
                    c = new Call(callsign);
                    c.DeterminePrefix();

                    if (RbnSkimmerInfo.RbnInfo != null)
                    {
                        RbnSkimmerInfo rbn;
                        if (RbnSkimmerInfo.RbnInfo.TryGetValue(callsign, out rbn))
                        {
                            string grid = rbn.grid;
                            // RBN grids are accepted only as four or six characters, with letters
                            // then digits and field letters no later than 'R'. The grid is stored
                            // in its original case because GridToLat and GridToLon uppercase it
                            // themselves.
                            if ((!String.IsNullOrEmpty(grid)) && ((grid.Length == 4) || (grid.Length == 6))
                                && (char.IsLetter(grid, 0)) && (char.IsLetter(grid, 1)) && (char.IsDigit(grid, 2)) && (char.IsDigit(grid, 3)))
                            {
                                string upgrid = grid.ToUpperInvariant();
                                if ((upgrid[0] <= 'R') && (upgrid[1] <= 'R'))
                                {
                                    c.Grid = grid;
                                }
                                else
                                {
                                    grid = null;
                                }
                            }
                        }
                    }

                    cache.Set(callsign, c, Call.Policy, null);
                }
            }
            return c;
        }
        /// <summary>
        /// Casting throws InvalidCastException for a non-Call argument. The order is
        /// culture-sensitive string comparison of Callsign.
        /// </summary>
        public int CompareTo(object obj)
        {
            Call c = (Call)obj;

            return Callsign.CompareTo(c.Callsign);
        }
    }
}
