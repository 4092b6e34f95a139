/*
 * Declares the program's typed per-user settings on top of ApplicationSettingsBase, with one
 * shared instance reached through Default. Every property is a thin wrapper: its getter reads the
 * base indexer under the property's own name and unboxes to the declared type, and its setter
 * writes the boxed value back under that same name. The attributes on each property mark it as per
 * user and give the text the provider converts into the starting value when nothing has been
 * stored yet. Values changed through setters stay in memory until the base class is asked to save
 * them.
 */
using System.Configuration;

namespace ViewProp.Properties
{
    /// <summary>
    /// The program's user settings, kept per user by the .NET settings provider. State.Restore
    /// migrates them by Version.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks the instance so the base indexer locks around each read and write,
        /// and hands the same object back, which is why the cast to Settings holds; the static
        /// initializer runs once, so every caller shares this one object.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Read-only, so callers cannot swap the instance; a value set through Default is seen by
        /// every later reader in the process.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The About window reads this value into its name text, so changing the default changes
        /// what About shows on a fresh settings store.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("ViewProp")]
        public string AppName
        {
            // The indexer key must equal the property name exactly; a key that names no setting
            // property makes the base class throw rather than return null.
            get { return (string)this["AppName"]; }
            // The setter only changes the in-memory value; it reaches the user's stored settings
            // when the base class saves.
            set { this["AppName"] = value; }
        }

        /// <summary>
        /// Kept as a string, not a System.Version, so comparing it with the assembly version needs
        /// parsing or formatting by the caller.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Version
        {
            get { return (string)this["Version"]; }
            set { this["Version"] = value; }
        }

        /// <summary>
        /// A bare file name with no folder, so where it resolves depends on the path the caller
        /// combines it with.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("State.xml")]
        public string StateFile
        {
            get { return (string)this["StateFile"]; }
            set { this["StateFile"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Logs")]
        public string LogFolder
        {
            get { return (string)this["LogFolder"]; }
            set { this["LogFolder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("ViewProp")]
        public string LogSource
        {
            get { return (string)this["LogSource"]; }
            set { this["LogSource"] = value; }
        }

        /// <summary>
        /// Defaults to 300, five minutes when read as seconds; MaxBatchLogSeconds below has the
        /// same default.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public int MaxEventLogSeconds
        {
            // The unboxing cast must match the declared type exactly: the provider builds the
            // stored value from the property type, so the int cast holds, and changing the type to
            // long while keeping this cast would fail at run time.
            get { return (int)this["MaxEventLogSeconds"]; }
            set { this["MaxEventLogSeconds"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public int MaxBatchLogSeconds
        {
            get { return (int)this["MaxBatchLogSeconds"]; }
            set { this["MaxBatchLogSeconds"] = value; }
        }

        /// <summary>
        /// Each data file name is its own setting, so one file can be pointed elsewhere without
        /// touching the others.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("cty.dat")]
        public string CtyDatFile
        {
            get { return (string)this["CtyDatFile"]; }
            set { this["CtyDatFile"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("ITUZones.txt")]
        public string ITUZoneFile
        {
            get { return (string)this["ITUZoneFile"]; }
            set { this["ITUZoneFile"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("StateList.txt")]
        public string StateListFile
        {
            get { return (string)this["StateListFile"]; }
            set { this["StateListFile"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Glyphs.bmp")]
        public string GlyphFile
        {
            get { return (string)this["GlyphFile"]; }
            set { this["GlyphFile"] = value; }
        }

        /// <summary>
        /// The callsign and grid both start empty and carry no format check here; whatever text is
        /// set is stored as given.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserCallsign
        {
            get { return (string)this["UserCallsign"]; }
            set { this["UserCallsign"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserGrid
        {
            get { return (string)this["UserGrid"]; }
            set { this["UserGrid"] = value; }
        }

        /// <summary>
        /// Declared float with a default of 0, so a fresh store puts the user at latitude 0,
        /// longitude 0 until a value is set; the float cast in the getter depends on the type
        /// staying float.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float UserLatitude
        {
            get { return (float)this["UserLatitude"]; }
            set { this["UserLatitude"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float UserLongitude
        {
            get { return (float)this["UserLongitude"]; }
            set { this["UserLongitude"] = value; }
        }

        /// <summary>
        /// True by default; it sits between the two coordinate pairs, and the second pair below
        /// also starts at 0, 0.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool HomeLocationUser
        {
            get { return (bool)this["HomeLocationUser"]; }
            set { this["HomeLocationUser"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float UserLatitudeOther
        {
            get { return (float)this["UserLatitudeOther"]; }
            set { this["UserLatitudeOther"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float UserLongitudeOther
        {
            get { return (float)this["UserLongitudeOther"]; }
            set { this["UserLongitudeOther"] = value; }
        }

        /// <summary>
        /// The three server slots repeat the same trio of enabled flag, host and port; each starts
        /// disabled with an empty host and port 7300, so enabling a slot without entering a host
        /// leaves it with no address.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Server1Enabled
        {
            get { return (bool)this["Server1Enabled"]; }
            set { this["Server1Enabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Server1Host
        {
            get { return (string)this["Server1Host"]; }
            set { this["Server1Host"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("7300")]
        public int Server1Port
        {
            // An int with no range check here, so a value outside 0 to 65535 is stored as given.
            get { return (int)this["Server1Port"]; }
            set { this["Server1Port"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Server2Enabled
        {
            get { return (bool)this["Server2Enabled"]; }
            set { this["Server2Enabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Server2Host
        {
            get { return (string)this["Server2Host"]; }
            set { this["Server2Host"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("7300")]
        public int Server2Port
        {
            get { return (int)this["Server2Port"]; }
            set { this["Server2Port"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Server3Enabled
        {
            get { return (bool)this["Server3Enabled"]; }
            set { this["Server3Enabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Server3Host
        {
            get { return (string)this["Server3Host"]; }
            set { this["Server3Host"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("7300")]
        public int Server3Port
        {
            get { return (int)this["Server3Port"]; }
            set { this["Server3Port"] = value; }
        }

        /// <summary>
        /// Enabled by default, unlike the three server slots, which all start disabled.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool PskReporterEnabled
        {
            get { return (bool)this["PskReporterEnabled"]; }
            set { this["PskReporterEnabled"] = value; }
        }

        /// <summary>
        /// Declared double, so the default text 300 converts to 300.0; reading it as int would need
        /// the cast changed together with the type.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public double PskReporterInterval
        {
            get { return (double)this["PskReporterInterval"]; }
            set { this["PskReporterInterval"] = value; }
        }

        /// <summary>
        /// Off by default; the user name and password below start empty.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EnableQrz
        {
            get { return (bool)this["EnableQrz"]; }
            set { this["EnableQrz"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string QrzUserName
        {
            get { return (string)this["QrzUserName"]; }
            set { this["QrzUserName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string QrzPassword
        {
            get { return (string)this["QrzPassword"]; }
            set { this["QrzPassword"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("XmlCache")]
        public string XmlCacheFolder
        {
            get { return (string)this["XmlCacheFolder"]; }
            set { this["XmlCacheFolder"] = value; }
        }

        /// <summary>
        /// Defaults to 30 and is a double, so fractional day counts such as 0.5 are kept as given.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("30")]
        public double MaxQrzCacheAgeDays
        {
            get { return (double)this["MaxQrzCacheAgeDays"]; }
            set { this["MaxQrzCacheAgeDays"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowSpotsNearby
        {
            get { return (bool)this["ShowSpotsNearby"]; }
            set { this["ShowSpotsNearby"] = value; }
        }

        /// <summary>
        /// A double with a default of 1000; nothing here forbids zero or negative values.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public double MinDistance
        {
            get { return (double)this["MinDistance"]; }
            set { this["MinDistance"] = value; }
        }

        /// <summary>
        /// Defaults to 0.5, the only default in this class that is not a whole number; the provider
        /// parses it from the attribute text.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0.5")]
        public double SkimToSpotDistFactor
        {
            get { return (double)this["SkimToSpotDistFactor"]; }
            set { this["SkimToSpotDistFactor"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowSpotsList
        {
            get { return (bool)this["ShowSpotsList"]; }
            set { this["ShowSpotsList"] = value; }
        }

        /// <summary>
        /// Held as one string, empty by default; splitting it into separate entries is left to
        /// whoever reads the setting.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SpotsList
        {
            get { return (string)this["SpotsList"]; }
            set { this["SpotsList"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IgnoreCallHeard
        {
            get { return (bool)this["IgnoreCallHeard"]; }
            set { this["IgnoreCallHeard"] = value; }
        }

        /// <summary>
        /// The seconds defaults run 900, 300 and 60 across this and the next two settings; 900
        /// seconds is 15 minutes, the same span as the MaxAverageMinutes default, which is counted
        /// in minutes.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("900")]
        public double MaxAgeSeconds
        {
            get { return (double)this["MaxAgeSeconds"]; }
            set { this["MaxAgeSeconds"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public double MaxElapsedSeconds
        {
            get { return (double)this["MaxElapsedSeconds"]; }
            set { this["MaxElapsedSeconds"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("60")]
        public double MaxIdenticalSeconds
        {
            get { return (double)this["MaxIdenticalSeconds"]; }
            set { this["MaxIdenticalSeconds"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("15")]
        public double MaxAverageMinutes
        {
            get { return (double)this["MaxAverageMinutes"]; }
            set { this["MaxAverageMinutes"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public double MinUpdateInterval
        {
            get { return (double)this["MinUpdateInterval"]; }
            set { this["MinUpdateInterval"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double MaxUpdateInterval
        {
            get { return (double)this["MaxUpdateInterval"]; }
            set { this["MaxUpdateInterval"] = value; }
        }

        /// <summary>
        /// The three size limits default to 2, 5 and 10, rising from low to high; nothing in this
        /// class keeps them in that order.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int SpotSizeLowLimit
        {
            get { return (int)this["SpotSizeLowLimit"]; }
            set { this["SpotSizeLowLimit"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int SpotSizeMedLimit
        {
            get { return (int)this["SpotSizeMedLimit"]; }
            set { this["SpotSizeMedLimit"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int SpotSizeHighLimit
        {
            get { return (int)this["SpotSizeHighLimit"]; }
            set { this["SpotSizeHighLimit"] = value; }
        }

        /// <summary>
        /// The display switches from here on are independent booleans, each read and written under
        /// its own name, so turning one on changes none of the others.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowDupePaths
        {
            get { return (bool)this["ShowDupePaths"]; }
            set { this["ShowDupePaths"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowNearSide
        {
            get { return (bool)this["ShowNearSide"]; }
            set { this["ShowNearSide"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowSkimmers
        {
            get { return (bool)this["ShowSkimmers"]; }
            set { this["ShowSkimmers"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool EnableLines
        {
            get { return (bool)this["EnableLines"]; }
            set { this["EnableLines"] = value; }
        }

        /// <summary>
        /// An empty string by default; like SpotsList it holds all entries in one string.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ExcludeLineCalls
        {
            get { return (string)this["ExcludeLineCalls"]; }
            set { this["ExcludeLineCalls"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowAntennas
        {
            get { return (bool)this["ShowAntennas"]; }
            set { this["ShowAntennas"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowSpots
        {
            get { return (bool)this["ShowSpots"]; }
            set { this["ShowSpots"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowDist
        {
            get { return (bool)this["ShowDist"]; }
            set { this["ShowDist"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowFilterOther
        {
            get { return (bool)this["ShowFilterOther"]; }
            set { this["ShowFilterOther"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowQrzCom
        {
            get { return (bool)this["ShowQrzCom"]; }
            set { this["ShowQrzCom"] = value; }
        }

        /// <summary>
        /// The two chart headers default to Bands and Bearings and are free text, so any label can
        /// be stored.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Bands")]
        public string ChartFirstHeader
        {
            get { return (string)this["ChartFirstHeader"]; }
            set { this["ChartFirstHeader"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Bearings")]
        public string ChartSecondHeader
        {
            get { return (string)this["ChartSecondHeader"]; }
            set { this["ChartSecondHeader"] = value; }
        }

        /// <summary>
        /// Stored as text rather than an enum, so a value matching no projection is kept as is and
        /// reaches whoever reads it unchanged.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Azimuthal")]
        public string MapProjection
        {
            get { return (string)this["MapProjection"]; }
            set { this["MapProjection"] = value; }
        }

        /// <summary>
        /// A float starting at 1; no lower or upper bound is applied here.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public float MapZoom
        {
            get { return (float)this["MapZoom"]; }
            set { this["MapZoom"] = value; }
        }

        /// <summary>
        /// False by default; the four geometry values below default to 0, 0 and 800 by 600.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool MapSetPosition
        {
            get { return (bool)this["MapSetPosition"]; }
            set { this["MapSetPosition"] = value; }
        }

        /// <summary>
        /// Left and top are ints, so a negative position, such as a window on a screen to the left
        /// of the main one, can be stored.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MapLeft
        {
            get { return (int)this["MapLeft"]; }
            set { this["MapLeft"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MapTop
        {
            get { return (int)this["MapTop"]; }
            set { this["MapTop"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("800")]
        public int MapWidth
        {
            get { return (int)this["MapWidth"]; }
            set { this["MapWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("600")]
        public int MapHeight
        {
            get { return (int)this["MapHeight"]; }
            set { this["MapHeight"] = value; }
        }

        /// <summary>
        /// The four map overlay flags start with only GrayLineVisible True and the zone and prefix
        /// overlays False.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ItuZonesVisible
        {
            get { return (bool)this["ItuZonesVisible"]; }
            set { this["ItuZonesVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CqZonesVisible
        {
            get { return (bool)this["CqZonesVisible"]; }
            set { this["CqZonesVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PrefixesVisible
        {
            get { return (bool)this["PrefixesVisible"]; }
            set { this["PrefixesVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool GrayLineVisible
        {
            get { return (bool)this["GrayLineVisible"]; }
            set { this["GrayLineVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool MapDimmed
        {
            get { return (bool)this["MapDimmed"]; }
            set { this["MapDimmed"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool EnableSolar
        {
            get { return (bool)this["EnableSolar"]; }
            set { this["EnableSolar"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TelnetEnabled
        {
            get { return (bool)this["TelnetEnabled"]; }
            set { this["TelnetEnabled"] = value; }
        }

        /// <summary>
        /// Port 8001 by default, separate from the 7300 default of the server slots.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("8001")]
        public int TelnetPort
        {
            get { return (int)this["TelnetPort"]; }
            set { this["TelnetPort"] = value; }
        }

        /// <summary>
        /// The propagation options that follow all default to False, with an empty pseudo call, so
        /// none takes effect until it is set.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TelnetPropSpots
        {
            get { return (bool)this["TelnetPropSpots"]; }
            set { this["TelnetPropSpots"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TelnetPropShortExpire
        {
            get { return (bool)this["TelnetPropShortExpire"]; }
            set { this["TelnetPropShortExpire"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TelnetPropResetCalls
        {
            get { return (bool)this["TelnetPropResetCalls"]; }
            set { this["TelnetPropResetCalls"] = value; }
        }

        /// <summary>
        /// Empty by default and not checked here, so any text, including spaces, is stored as
        /// given.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TelnetPropPseudoCall
        {
            get { return (string)this["TelnetPropPseudoCall"]; }
            set { this["TelnetPropPseudoCall"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TelnetPropTopBand
        {
            get { return (bool)this["TelnetPropTopBand"]; }
            set { this["TelnetPropTopBand"] = value; }
        }

        /// <summary>
        /// True by default, like PromptOnClose below.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool LegendLinkToMain
        {
            get { return (bool)this["LegendLinkToMain"]; }
            set { this["LegendLinkToMain"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool PromptOnClose
        {
            // The getter unboxes to bool, which matches the type built from the default text True.
            get { return (bool)this["PromptOnClose"]; }
            // As with every setter here, the new value is only in memory until the settings are
            // saved.
            set { this["PromptOnClose"] = value; }
        }
    }
}
