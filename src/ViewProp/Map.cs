using DxAtlas;
using System;

namespace ViewProp
{
    /// <summary>
    /// Map-related constants and DxAtlas setup.
    /// </summary>
    public class Map
    {
        /// <summary>
        /// Reference to the DxAtlas control instance.
        /// </summary>
        public static Atlas Atlas { get; set; }

        /// <summary>
        /// Initialize the DxAtlas control as a COM component.
        /// </summary>
        public static void Init(IDxAtlasEvents_MouseMovedEventHandler MapMouseMoved)
        {
            try
            {
                // The control is created by COM class id. If it is not registered, this throws and
                // the catch block ends the whole process.
                Atlas = (Atlas)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("B12E9F88-0F2F-41C3-9C06-508172A27061")));
                // A saved left and top are applied only when MapSetPosition is set. Width and
                // height are always restored.
                if (Properties.Settings.Default.MapSetPosition)
                {
                    Atlas.Left = ViewProp.Properties.Settings.Default.MapLeft;
                    Atlas.Top = ViewProp.Properties.Settings.Default.MapTop;
                }

                Atlas.Width = ViewProp.Properties.Settings.Default.MapWidth;
                Atlas.Height = ViewProp.Properties.Settings.Default.MapHeight;

                // The map settings are grouped between BeginUpdate and EndUpdate so they are
                // applied together. Visible is set only after EndUpdate.
                Atlas.Map.BeginUpdate();

                Atlas.Map.Projection = MapProjectionStringToEnum(ViewProp.Properties.Settings.Default.MapProjection);
                Atlas.Map.Zoom = ViewProp.Properties.Settings.Default.MapZoom;

                // home location
                Atlas.Map.HomeLatitude = ViewProp.Properties.Settings.Default.UserLatitude;
                Atlas.Map.HomeLongitude = ViewProp.Properties.Settings.Default.UserLongitude;
                // The centre uses HomeLatitude and HomeLongitude, which can be the "other"
                // location. The home marker above always uses the user location.
                Atlas.Map.CenterLatitude = HomeLatitude;
                Atlas.Map.CenterLongitude = HomeLongitude;
                Atlas.Map.ItuZonesVisible = ViewProp.Properties.Settings.Default.ItuZonesVisible;
                Atlas.Map.CqZonesVisible = ViewProp.Properties.Settings.Default.CqZonesVisible;
                Atlas.Map.PrefixesVisible = ViewProp.Properties.Settings.Default.PrefixesVisible;
                Atlas.Map.GrayLineVisible = ViewProp.Properties.Settings.Default.GrayLineVisible;
                Atlas.Map.Dimmed = ViewProp.Properties.Settings.Default.MapDimmed;
                // The clock runs live and shows UTC. ClockFixedMode can change the first setting
                // later.
                Atlas.Clock.FixedMode = false;
                Atlas.Clock.UtcMode = true;
                Atlas.Map.PinsVisible = true;
                Atlas.Map.PinsVisible = false;

                Atlas.Map.EndUpdate();
                Atlas.Visible = true;

                // wire up the map's mouse moved event
                IDxAtlasEvents_Event EventSource = (IDxAtlasEvents_Event)Atlas;
                // The handler is attached after the map is shown. Without this cast to the COM
                // event interface, MouseMoved events would not reach the caller.
                EventSource.MouseMoved += MapMouseMoved;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Error initializing DxAtlas. Please be sure DxAtlas is installed. ViewProp will exit now.", "ViewProp Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // A failure at any step, including a bad saved setting, shows the DxAtlas message
                // and exits with code -1.
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Converts map display format string to the format expected by the DxAtlas COM interop.
        /// </summary>
        /// <param name="proj">One of "Azimuthal", "Rectangular" or "Globe" as a string.</param>
        /// <returns>One of PRJ_AZIMUTHAL, PRJ_RECTANGULAR or PRJ_GLOBE as an Enum.</returns>
        public static EnumProjection MapProjectionStringToEnum(string proj)
        {
            // A null or unknown projection name gives azimuthal, so a bad saved setting still
            // produces a map.
            EnumProjection proj2 = EnumProjection.PRJ_AZIMUTHAL;
            switch (proj)
            {
                case "Azimuthal":
                    proj2 = EnumProjection.PRJ_AZIMUTHAL;
                    break;
                case "Rectangular":
                    proj2 = EnumProjection.PRJ_RECTANGULAR;
                    break;
                case "Globe":
                    proj2 = EnumProjection.PRJ_GLOBE;
                    break;
            }

            return proj2;
        }

        /// <summary>
        /// Switches the map display to the specified projection.
        /// </summary>
        /// <param name="projection">One of "Azimuthal", "Rectangular" or "Globe" according to the standard Atlas interop.</param>
        public static void SetMapProjection(string projection)
        {
            Atlas.Map.Projection = MapProjectionStringToEnum(projection);
            // The zone overlay settings are applied again after every projection change.
            Atlas.Map.ItuZonesVisible = ViewProp.Properties.Settings.Default.ItuZonesVisible;
            Atlas.Map.CqZonesVisible = ViewProp.Properties.Settings.Default.CqZonesVisible;
        }

        /// <summary>
        /// Changes the map center to the specified lat/lon. Should be your home lat/lon.
        /// </summary>
        /// <param name="homeLatitude">Map, DX Bearing and DX Distance default lat/lon.</param>
        /// <param name="homeLongitude">Map, DX Bearing and DX Distance default lat/lon.</param>
        public static void UpdateCenter(float homeLatitude, float homeLongitude)
        {
            Atlas.Map.CenterLatitude = homeLatitude;
            Atlas.Map.CenterLongitude = homeLongitude;
        }

        /// <summary>
        /// Whether the map clock is in Fixed Mode or moving (Fixed Mode=False).
        /// </summary>
        public static void ClockFixedMode(bool value)
        {
            Atlas.Clock.FixedMode = value;
        }

        /// <summary>
        /// Get latitude of the home location from the properties, it will be the user
        /// location or the other location, depending on user selections.
        /// </summary>
        /// <returns>Selected latitude of home location.</returns>
        public static float HomeLatitude
        {
            get
            {
                // HomeLocationUser chooses between the user position and the other position.
                // HomeLongitude uses the same flag, so both always come from the same place.
                if (Properties.Settings.Default.HomeLocationUser)
                    return Properties.Settings.Default.UserLatitude;
                else
                    return Properties.Settings.Default.UserLatitudeOther;
            }
        }

        /// <summary>
        /// Get longitude of the home location from the properties, it will be the user
        /// location or the other location, depending on user selections.
        /// </summary>
        /// <returns>Selected longitude of home location.</returns>
        public static float HomeLongitude
        {
            get
            {
                if (Properties.Settings.Default.HomeLocationUser)
                    return Properties.Settings.Default.UserLongitude;
                else
                    return Properties.Settings.Default.UserLongitudeOther;
            }
        }
    }
}
