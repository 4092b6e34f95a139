using System;
using System.Collections.Generic;
using System.IO;
using ViewProp.Properties;

namespace ViewProp
{
    /// <summary>
    /// Loads two-letter state codes with their latitude and longitude from a text file into a
    /// static dictionary that GetState searches. IsPrimaryPrefixServed checks a callsign prefix
    /// against a fixed list. Init must run once before any lookup, since a second run would re-add
    /// the same codes.
    /// </summary>
    public class USState
    {
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public static Dictionary<string, USState> AllStates = new Dictionary<string,USState>();

        public static USState GetState(string name) {
            USState state = null;
            // Anything but a two-character name returns null without a lookup; the match is
            // case-sensitive.
            if (name != null && name.Length == 2) {
                AllStates.TryGetValue(name, out state);
            }
            return state;
        }

        public static bool IsPrimaryPrefixServed(Prefix pfx)  {
            if (pfx != null) {
                string pre = pfx.PrimaryPrefix;
                if (pre == "K" || pre == "KH0" || pre == "KP4" || pre == "KP2" || pre == "KH8") {
                    return true;
                }
            }
            return false;
        }

        static char[] SepChars = new char[] { ',', ' ' };
         
        public static void Init() {
            using (var stream = new FileStream(Settings.Default.StateListFile, FileMode.Open, FileAccess.Read)) {
                using (var reader = new StreamReader(stream)) {
                    string line;
                    while ((line = reader.ReadLine()) != null) {
                        // Lines of four characters or fewer and lines starting with # are skipped.
                        if (line.Length > 4 && line[0] != '#') {
                            // Commas and spaces both separate fields, so "NY, 40.7, -74.0" yields
                            // three parts.
                            var parts = line.Split(SepChars, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length == 3 && parts[0].Length == 2) {
                                var state = new USState();
                                state.Name      = parts[0];
                                // Invariant culture makes a dot the decimal separator whatever the
                                // system locale; a bad number throws.
                                state.Latitude  = Convert.ToDouble(parts[1], System.Globalization.CultureInfo.InvariantCulture);
                                state.Longitude = Convert.ToDouble(parts[2], System.Globalization.CultureInfo.InvariantCulture);
                                // A repeated code throws, because Add refuses an existing key.
                                AllStates.Add(state.Name, state);
                            }
                        }
                    }
                }
            }
        }
    }
}
