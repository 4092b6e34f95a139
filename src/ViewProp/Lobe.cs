/*
 * Describes one serializable antenna lobe by its width, its offset from the antenna bearing and
 * its shade, and draws it on the DxAtlas map as a filled fan from the user's location. CreateLayer
 * must run before DrawFan, because both branches of DrawFan read Layer. Layer has no DataMember,
 * so it is not serialized.
 */
using System;
using System.Runtime.Serialization;

namespace ViewProp
    {
    [DataContract]
    public class Lobe
        {
        /// <summary>
        /// Radius of the fan, in whatever distance unit ZoneLoc.DestPoint takes.
        /// </summary>
        const double MaxFanDist = 19980.0;

        DxAtlas.CustomLayer Layer { get; set; }

        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public Double Fov { get; set; }
        [DataMember]
        public Double BearingOffset { get; set; }

        sbyte _shade;
        [DataMember]
        public sbyte Shade
            {
            get { return _shade; }
            // Clamps the value to 0 through 15: 20 becomes 15 and -3 becomes 0.
            set { _shade = value < 16 ? value > 0 ? value : (sbyte)0 : (sbyte)15; }
            }

        [DataMember]
        public Boolean IsActive { get; set; }

        public Lobe(String name, Double fov, Double bearingOffset, sbyte shade, Boolean enabled)
            {
            Name = name;
            Fov = fov;
            BearingOffset = bearingOffset;
            Shade = shade;
            IsActive = enabled;
            }

        public void CreateLayer()
            {
            Layer = Map.Atlas.Map.CustomLayers.Add(DxAtlas.EnumLayerKind.LK_AREAS);
            }

        public void DrawFan(Double bearing, Boolean antennaActive)
            {
            if (Properties.Settings.Default.ShowAntennas && antennaActive && IsActive)
                {
                // Points per edge, so the polygon has 3 × 36 = 108 vertices: out from home along
                // the start edge, around the arc at MaxFanDist, then back along the end edge.
                const int fuzziness = 36;

                // The fan is centred on bearing plus BearingOffset. With bearing 90, offset 0 and
                // Fov 60, it spans 60 to 120.
                double startBearing = bearing + BearingOffset - Fov / 2;
                object[] array = new object[1];
                object[] o = new object[fuzziness * 3];
                double reverseLon, reverseLat;

                for (int n = 0; n < fuzziness; n++)
                    {
                    ZoneLoc.DestPoint(Properties.Settings.Default.UserLatitude, Properties.Settings.Default.UserLongitude, startBearing, MaxFanDist / (double)(fuzziness - 1) * n, out reverseLon, out reverseLat);
                    // DestPoint returns longitude first, but each vertex is stored as a
                    // latitude-then-longitude pair of floats.
                    o[n] = new object[] { (float)reverseLat, (float)reverseLon };
                    }
                for (int n = 0; n < fuzziness; n++)
                    {
                    ZoneLoc.DestPoint(Properties.Settings.Default.UserLatitude, Properties.Settings.Default.UserLongitude, startBearing + Fov / (double)(fuzziness - 1) * n, MaxFanDist, out reverseLon, out reverseLat);
                    o[n + fuzziness] = new object[] { (float)reverseLat, (float)reverseLon };
                    }
                for (int n = 0; n < fuzziness; n++)
                    {
                    ZoneLoc.DestPoint(Properties.Settings.Default.UserLatitude, Properties.Settings.Default.UserLongitude, startBearing + Fov, MaxFanDist / (double)(fuzziness - 1) * ((double)(fuzziness - 1) - n), out reverseLon, out reverseLat);
                    o[n + 2 * fuzziness] = new object[] { (float)reverseLat, (float)reverseLon };
                    }

                // The vertex array is wrapped in a one-element array before SetData.
                array[0] = o;

                Layer.AreaBrightness = Shade;
                Layer.SetData(array);
                Layer.Visible = true;
                }
            else
                Layer.Visible = false;
            }
        }
    }
