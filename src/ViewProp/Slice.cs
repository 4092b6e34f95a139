/*
 * Draws wedge-shaped areas on a DX Atlas map, shaded by signal strength, for a band's spots. Init
 * must run first to create fifteen area layers of rising brightness. Update then sorts mappable
 * spots into those layers by dB, builds a sixteen-point outline for each spot, and hands each
 * group to its layer. HideSlices turns every layer off; the layers and wedge sizes are static and
 * shared.
 */
using System;
using System.Collections.Generic;
using DxAtlas;

namespace ViewProp
{
    public class Slice
    {
        /// <summary>
        /// The index is the strength bucket; entries stay null until Init runs, so Update and
        /// HideSlices depend on it having been called.
        /// </summary>
        private static Slice[] AllSlices = new Slice[15];

        // Reference to the graphics layer:
        private CustomLayer SliceLayer { get; set; }

        // Whether this slice is active in the fading sequence.
        private bool IsActive { get; set; }

        // Preferences.
        private static double SliceAngle;
        private static double SliceDist;

        #region Constructor
        /// <summary>
        /// Create a new slice and attach it to the atlas.
        /// </summary>
        /// <param name="atlas">Atlas object to add the new slice to</param>
        /// <param name="shade">Intensity level</param>
        public Slice(Atlas atlas, sbyte shade)
        {
            SliceLayer = atlas.Map.CustomLayers.Add(EnumLayerKind.LK_AREAS);
            // The brightness is one more than the bucket index, so Init gives the layers
            // brightness 1 through 15.
            SliceLayer.AreaBrightness = shade = (sbyte)(shade + 1);
            IsActive = true;
        }
        #endregion

        #region Work Methods
        /// <summary>
        /// Show all the slices currently active.
        /// </summary>
        /// <param name="slices"></param>
        private void ShowSlices(object[] slices)
        {
            // An empty bucket, or no band with slices enabled, hides the layer, so shapes from an
            // earlier Update are not left showing.
            if (slices.Length != 0 && Band.AnySlicesEnabled())
            {
                SliceLayer.SetData(slices);
                SliceLayer.Visible = true;
            }
            else
            {
                SliceLayer.Visible = false;
            }
        }
   
        /// <summary>
        /// Initialize all slices.
        /// </summary>
        /// <param name="atlas"></param>
        public static void Init(Atlas atlas)
        {
            for (sbyte i = 0; i < AllSlices.Length; i++)
            {
                AllSlices[i] = new Slice(atlas, i);
            }
        }
        
        /// <summary>
        /// Clear map of old slices.
        /// </summary>
        public static void HideSlices()
        {
            for (int i = 0; i < AllSlices.Length; i++)
            {
                AllSlices[i].SliceLayer.Visible = false;
            }
        }

        /// <summary>
        /// Split spots into slices by signal strength and display.
        /// </summary>
        /// <param name="spotList"></param>
        public static void Update(LinkedList<Spot> spotList, Band band)
        {
            // Non-positive band settings fall back to a 6 degree wedge and a depth of 200, in
            // whatever units ZoneLoc.Distance returns.
            SliceAngle = band.SliceAngle > 0 ? band.SliceAngle : 6;
            SliceDist = band.SliceDepth > 0 ? band.SliceDepth : 200;

            // The first pass only counts spots per bucket, so each bucket's array can be sized
            // exactly; the second pass must bucket the same way or its fill index would run past
            // the end.
            int[] maxConfigurations = new int[AllSlices.Length];
            foreach (Spot spot in spotList)
            {
                if (spot.IsMap && spot.dB > 0)
                {
                    int index = 0;
                    if (spot.dB > 7)
                    {
                        // dB 1 to 7 go to bucket 0, then each bucket spans three dB: 8 to 10 give
                        // 1, 20 gives 5, and 50 gives 15, which is clamped to the last bucket, 14.
                        index = (spot.dB - 8) / 3 + 1;
                        if (index >= AllSlices.Length)
                        {
                            index = AllSlices.Length - 1;
                        }
                    }
                    maxConfigurations[index]++;
                }
            }

            object[][] slices = new object[AllSlices.Length][];
            for (int i = 0; i < slices.Length; i++)
            {
                slices[i] = new object[maxConfigurations[i]];
            }

            int numAzimuths = 5;
            int numStrips = 3;
            int[] configurations = new int[slices.Length];
            foreach (Spot spot in spotList)
            {
                if (spot.IsMap && spot.dB > 0)
                {
                    int i = 0;
                    if (spot.dB > 7)
                    {
                        i = (spot.dB - 8) / 3 + 1;
                        if (i >= AllSlices.Length)
                        {
                            i = AllSlices.Length - 1;
                        }
                    }

                    Call c;
                    // Spot types ending in "+" draw the wedge from the DX station; all other types
                    // draw it from the DE station.
                    if (spot.Type.EndsWith("+"))
                        c = spot.DX;
                    else
                        c = spot.DE;

                    // Outline points of the slice.
                    object[] slice = new object[numStrips * 2 + numAzimuths * 2];

                    double baseAzimuth = ZoneLoc.Bearing(c.Lat, c.Lon, spot.Plot.Lat, spot.Plot.Lon);
                    double baseDistance = ZoneLoc.Distance(c.Lat, c.Lon, spot.Plot.Lat, spot.Plot.Lon);

                    // The left edge sits half the angle before the bearing and is wrapped if
                    // negative: a bearing of 2 with an angle of 6 gives -1, then 359.
                    double left = baseAzimuth - SliceAngle / 2;
                    if (left < 0)
                    {
                        left += 360;
                    }
                    
                    // The near edge is half the depth short of the spot; if that falls below zero
                    // it becomes 10, so a distance of 50 with a depth of 200 gives 10.
                    double alpha0 = baseDistance - SliceDist / 2;
                    if (alpha0 < 0)
                    {
                        alpha0 = 10;
                    }

                    double lat;
                    double lon;

                    int k = 0;
                    // The outline walks the left edge outward, then the far arc from left to
                    // right, then the right edge inward, then the near arc back, filling all 16
                    // points as lon, lat pairs; with a depth of 200 the edge points lie 100 apart.
                    for (int j = 0; j < numStrips; j++)
                    {
                        double dist = alpha0 + SliceDist / (numStrips - 1) * j;
                        ZoneLoc.DestPoint(c.Lat, c.Lon, left, dist, out lat, out lon);
                        slice[k++] = new object[] { (float)lon, (float)lat };
                    }

                    // The far arc steps the azimuth by a quarter of the angle, which is 1.5
                    // degrees for a 6 degree wedge.
                    for (int j = 0; j < numAzimuths; j++)
                    {
                        double azimuth = left + (SliceAngle / (numAzimuths - 1)) * j;
                        ZoneLoc.DestPoint(c.Lat, c.Lon, azimuth, alpha0 + SliceDist, out lat, out lon);
                        slice[k++] = new object[] { (float)lon, (float)lat };
                    }

                    for (int j = 0; j < numStrips; j++)
                    {
                        double dist = alpha0 + SliceDist - SliceDist / (numStrips - 1) * j;
                        ZoneLoc.DestPoint(c.Lat, c.Lon, left + SliceAngle, dist, out lat, out lon);
                        slice[k++] = new object[] { (float)lon, (float)lat };
                    }

                    for (int j = 0; j < numAzimuths; j++)
                    {
                        double azimuth = left + SliceAngle - (SliceAngle / (numAzimuths - 1)) * j;
                        ZoneLoc.DestPoint(c.Lat, c.Lon, azimuth, alpha0, out lat, out lon);
                        slice[k++] = new object[] { (float)lon, (float)lat };
                    }
                    // configurations holds the next free slot for each bucket, and it ends equal
                    // to the first pass's counts.
                    slices[i][configurations[i]++] = slice;
                }
            } // Assign data to slices.

            // Display all slices.
            for (int i = 0; i < slices.Length; i++)
            {
                // Every bucket is passed on, empty ones included, so each layer shows only this
                // Update's spots.
                AllSlices[i].ShowSlices(slices[i]);
            }
        } // Update

        #endregion // Work Methods
    } // Class Slice
} // End namespace
