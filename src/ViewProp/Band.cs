/*
 * Models the radio bands that items are drawn and charted on, each with display options and an
 * inherited color. CreateDefaultBands builds the standard list and stores it in the static Bands
 * collection. Lookup and AnySlicesEnabled read that collection, so Bands must be assigned before
 * either is called. Lookup reduces a frequency in kHz to a whole-MHz key and matches it against
 * each band's BandFreqMHz.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace ViewProp
{
    [DataContract]
    public class Band : ChartInfo
    {
        [DataMember]
        public String BandName { get; set; }

        static char[] CharSep = { ' ', ',', ';' };
        /// <summary>
        /// This is the whole-MHz key that Lookup compares against, and "6m" uses 51 to match
        /// Lookup's collapse of 50 MHz and up. A name not listed, such as the default "kHz" entry,
        /// gives 0. So Lookup of any frequency from 0 to 999 kHz returns the first such band in
        /// Bands.
        /// </summary>
        public Int32 BandFreqMHz
        {
            get
            {
                int band = 0;
                switch (BandName)
                {
                    case "160m":
                        band = 1;
                        break;
                    case "80m":
                        band = 3;
                        break;
                    case "60m":
                        band = 5;
                        break;
                    case "40m":
                        band = 7;
                        break;
                    case "30m":
                        band = 10;
                        break;
                    case "20m":
                        band = 14;
                        break;
                    case "17m":
                        band = 18;
                        break;
                    case "15m":
                        band = 21;
                        break;
                    case "12m":
                        band = 24;
                        break;
                    case "10m":
                        band = 28;
                        break;
                    case "6m":
                        band = 51;
                        break;
                }
                return band;
            }
        }

        [DataMember, Obsolete] public bool IsTotal { get; set; }
        [DataMember] public bool ShowLines { get; set; }
        [DataMember] public double LineLifetime { get; set; }
        [DataMember] public bool ShowSlices { get; set; }
        [DataMember] public double SliceAngle { get; set; }
        [DataMember] public double SliceDepth { get; set; }
        [DataMember, Obsolete] public bool IsPathGrid { get; set; }
        [DataMember] public bool IsBandChart { get; set; }
        [DataMember] public bool IsMap { get; set; }
        [DataMember, Obsolete] public int MinSNR { get; set; }
        private string _Types;
        [DataMember, Obsolete]
        public string Types
        {
            get
            {
                return _Types;
            }
            set
            {
                _Types = value;
            }
        }
        [Obsolete] public List<String> TypesList { get; set; }

        [DataMember, Obsolete] public bool IsExcept { get; set; }

        public SpotsLayer Layer { get; set; }
        public static ObservableCollection<Band> Bands;

        /// <summary>
        /// Object initializers run after this constructor, so CreateDefaultBands can still switch
        /// IsBandChart off for the kHz, 60m and 6m entries.
        /// </summary>
        public Band()
        {
            IsEnabled = true;
            IsBandChart = true;
            LineLifetime = 3600;
            SliceAngle = 6;
            SliceDepth = 200;
        }
        
        /// <summary>
        /// Label stays null until it is set, as CreateDefaultBands does from BandName.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }

        /// <summary>
        /// Returns the first band in Bands whose key equals the frequency's MHz, or null if none
        /// matches. The cast binds before the division, so 14074.5 becomes 14074 and then 14 by
        /// integer division, which matches 20m.
        /// </summary>
        public static Band Lookup(double freq)
        {
            // convert kHz to MHz
            int m = (int)freq/1000;
            // All of 6m (50000 kHz and up) collapses to 51, and 10m's top (29000 to 29700 kHz)
            // to 28.
            if (m >= 50)
                m = 51;
            else if (m == 29)
                m = 28;
            Band band = null;
            foreach (Band b in Bands)
            {
                if (b.BandFreqMHz == m)
                {
                    band = b;
                    break;
                }
            }
            return band;
        }

        /// <summary>
        /// Returns true at the first band with ShowSlices set; an empty collection gives false.
        /// </summary>
        public static bool AnySlicesEnabled()
        {
            foreach (Band b in Bands)
            {
                if (b.ShowSlices)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// As a side effect this replaces the static Bands collection, and it returns that same
        /// instance.
        /// </summary>
        public static ObservableCollection<Band> CreateDefaultBands()
        {
            var col = new ObservableCollection<Band>()
            {
                new Band() { Color = Color.DarkGray, BandName = "kHz", IsBandChart = false },
                new Band() { Color = Color.Maroon, BandName = "160m" },
                new Band() { Color = Color.Aqua, BandName = "80m" },
                new Band() { Color = Color.LightGray, BandName = "60m", IsBandChart = false },
                new Band() { Color = Color.Yellow, BandName = "40m" },
                new Band() { Color = Color.Green, BandName = "30m" },
                new Band() { Color = Color.Fuchsia, BandName = "20m" },
                new Band() { Color = Color.Olive, BandName = "17m" },
                new Band() { Color = Color.Blue, BandName = "15m" },
                new Band() { Color = Color.Purple, BandName = "12m" },
                new Band() { Color = Color.Lime, BandName = "10m" },
                new Band() { Color = Color.Navy, BandName = "6m", IsBandChart = false },
            };
            // Copying BandName into Label makes ToString show the band name.
            foreach (Band b in col)
            {
                b.Label = b.BandName;
            }
            Bands = col;
            return col;
        }
    }
}
