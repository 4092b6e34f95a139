using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ViewProp
    {
    /// <summary>
    /// An antenna pointed at Bearing, drawn on the map as the fans of its four lobes. The three
    /// antennas are saved in the state file.
    /// </summary>
    [DataContract]
    public class Antenna
        {
        public static List<Antenna> Antennas;

        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public Double Bearing { get; set; }
        [DataMember]
        public Boolean IsActive { get; set; }
        [DataMember]
        public List<Lobe> Lobes { get; set; }

        public Antenna(String name, Double bearing, Boolean enabled)
            {
            Name = name;
            Bearing = bearing;
            IsActive = enabled;
            // A main lobe, a back lobe and two side lobes; only the main lobe starts enabled.
            Lobes = new List<Lobe>
                {
                new Lobe("Main", 60.0, 0.0, 4, true),
                new Lobe("Back", 60.0, 180.0, 2, false),
                new Lobe("Side 1", 30.0, 90.0, 1, false),
                new Lobe("Side 2", 30.0, 270.0, 1, false)
                };
            }

        /// <summary>
        /// Used when there is no state file.
        /// </summary>
        public static void CreateAll()
            {
            Antennas = new List<Antenna>
                {
                new Antenna("Antenna 1", 0.0, false),
                new Antenna("Antenna 2", 0.0, false),
                new Antenna("Antenna 3", 0.0, false)
                };
            }

        public static void CreateLayers()
            {
            foreach (Antenna antenna in Antennas)
                foreach (Lobe lobe in antenna.Lobes)
                    lobe.CreateLayer();
            }

        public static void DrawAllFans()
            {
            foreach (Antenna antenna in Antennas)
                antenna.DrawFans();
            }

        public void DrawFans()
            {
            foreach (Lobe lobe in Lobes)
                lobe.DrawFan(Bearing, IsActive);
            }
        }
    }
