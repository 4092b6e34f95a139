/*
 * Saves and restores bands, filters and antennas as one data-contract object in a file under the
 * user's application-data folder. The constructor captures the current static lists, and after
 * deserialization OnDeserialized writes the loaded lists back into those statics. Restore sets
 * Root, upgrades older settings step by step, and fills in default bands and filters; Save writes
 * Root back.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.IO;
using System;
using System.Collections.ObjectModel;
using ViewProp.Properties;

namespace ViewProp
{
    [DataContract]
    public class State
    {
        [DataMember]
        public ObservableCollection<Band> Bands { get; set; }

        [DataMember]
        public ObservableCollection<Filter>[] Filters { get; set; }

        [DataMember]
        public List<Antenna> Antennas;

        /// <summary>
        /// Holds references to the live static collections, so a later Save writes whatever they
        /// contain by then.
        /// </summary>
        public State() {
            Antennas = Antenna.Antennas;
            Bands = Band.Bands;
            Filters = Filter.Filters;
        }

        [OnDeserialized]
        protected void OnDeserialized(StreamingContext context) {
            Antenna.Antennas = Antennas;
            Band.Bands = Bands;
            if (Filters != null) {
                Filter.Filters = Filters;
            }
        }

        public static State Root;

        public static void Save() {
            ViewProp.Properties.Settings.Default.Save();
            // Settings are always saved, but the state file only once Root and its antennas exist;
            // FileMode.Create overwrites any earlier file.
            if (Root != null && Root.Antennas != null) {
                using (var stream = new FileStream(StateFilePath(), FileMode.Create, FileAccess.Write)) {
                    var serializer = new DataContractSerializer(typeof(State));
                    serializer.WriteObject(stream, Root);
                }
            }
        }

        public static void Restore() {
            string path = StateFilePath();
            if (File.Exists(path)) {
                // Restore from state file
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                    var serializer = new DataContractSerializer(typeof(State));
                    Root = (State)serializer.ReadObject(stream); // This will restore Antenna.Antennas
                }
            }
            else {
                Antenna.CreateAll();
                Root = new State();
            }

            // An empty version marks settings that predate versioning; bands are then rebuilt.
            // Each upgrade block rewrites the version, so a fresh install passes through every
            // later block in the same call.
            if (string.IsNullOrEmpty(Settings.Default.Version)) {
                Root.Bands = null; // Needs initialization
                Settings.Default.Version = "2013-06-09";
            }
            if (Settings.Default.Version == "2013-06-09") {
                // The telnet port is moved from 23 to 8001 only if it was never changed from 23.
                if (Settings.Default.TelnetPort == 23) {
                    Settings.Default.TelnetPort = 8001;
                }
                Settings.Default.Version = "2013-08-24";
            }

            if (Root.Bands == null) {
                Root.Bands = Band.CreateDefaultBands();
            }

            // Default filters are built from Root.Bands, so this step must follow the
            // default-bands step.
            if (Root.Filters == null || Root.Filters[0] == null) {
                Filter.CreateDefaultFilters(Root.Bands);
                Root.Filters = Filter.Filters;
            }
        }

        public static string StateFilePath() {
            var path = System.IO.Path.Combine(AppDataPath(), Settings.Default.StateFile);
            return path;
        }

        public static string AppDataPath() {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            path = System.IO.Path.Combine(path, Settings.Default.AppName);
            return path;
        }
    }
}
