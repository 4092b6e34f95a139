/*
 * Exposes application settings as properties for a property page, with Category, DisplayName and
 * Description attributes giving each one's group, label and help text. Each getter reads
 * Properties.Settings.Default, and each setter writes back to it. Several setters also copy the
 * new value into static members of SpotsLayer, so spot handling uses it without reloading
 * settings. Setting LegendLinkToMain also changes which window owns the legend dialog. Values are
 * written only to the in-memory settings object; nothing in this class saves them.
 */
using System.ComponentModel;
using System;

namespace ViewProp
{
    /// <summary>
    /// Property page.
    /// </summary>
    [DisplayName("General Properties")]
    public class Props
    {
        /// <summary>
        /// Whether to ignore all 'call heard' type spots.
        /// </summary>
        [Category("Path Grid"), DisplayName("Ignore call heard"),
        Description("Whether to ignore all 'call heard' type spots (blank spot type from Skimmer).")]
        public bool IgnoreCallHeard
        {
            get { return Properties.Settings.Default.IgnoreCallHeard; }
            // Only the stored setting changes here; there is no SpotsLayer copy to keep in step.
            set { Properties.Settings.Default.IgnoreCallHeard = value; }
        }

        [Category("Path Grid"), DisplayName("Max spot age (sec)"),
        Description("How long spots stay on the Path Grid and the map, in seconds. Applies to new spots only.")]
        public double MaxAgeSeconds
        {
            get { return Properties.Settings.Default.MaxAgeSeconds; }
            // Keeps the setting in seconds and gives SpotsLayer.MaxAge a TimeSpan, so entering 90
            // yields 1 minute 30 seconds.
            set { Properties.Settings.Default.MaxAgeSeconds = value; SpotsLayer.MaxAge = TimeSpan.FromSeconds(value); }
        }

        [Category("Path Grid"), DisplayName("Distant dupe (sec)"),
        Description("Number of seconds within which spots with the same distant call are considered duplicates (the one with the higher SNR will be displayed). Applies to new spots only.")]
        public double MaxElapsedSeconds
        {
            get { return Properties.Settings.Default.MaxElapsedSeconds; }
            // Seconds become SpotsLayer.MaxElapsed, the window for same-distant-call duplicates,
            // and are kept apart from the exact-duplicate window below.
            set { Properties.Settings.Default.MaxElapsedSeconds = value; SpotsLayer.MaxElapsed = TimeSpan.FromSeconds(value); }
        }

        [Category("Path Grid"), DisplayName("Exact dupe (sec)"),
        Description("Number of seconds within which spots with the same DE, DX and freq are considered exact duplicates. Applies to new spots only.")]
        public double MaxIdenticalSeconds
        {
            get { return Properties.Settings.Default.MaxIdenticalSeconds; }
            // Seconds become SpotsLayer.MaxIdentical, so the setting and the live value stay equal
            // after each edit.
            set { Properties.Settings.Default.MaxIdenticalSeconds = value; SpotsLayer.MaxIdentical = TimeSpan.FromSeconds(value); }
        }

        [Category("Path Grid"), DisplayName("Max average (min)"),
        Description("Max spot age for it to be used in the moving average SNR, in minutes.")]
        public double MaxAverageMinutes
        {
            get { return Properties.Settings.Default.MaxAverageMinutes; }
            // Unlike the three values above, this one is in minutes and goes through
            // TimeSpan.FromMinutes, so 2.5 means 150 seconds.
            set { Properties.Settings.Default.MaxAverageMinutes = value; SpotsLayer.MaxAverage = TimeSpan.FromMinutes(value); }
        }

        [Category("Map"), DisplayName("Num spots small dot"),
        Description("Maximum number of spots shown with a small dot when they resolve to the same lat/lon.")]
        public int SpotSizeLowLimit
        {
            get { return Properties.Settings.Default.SpotSizeLowLimit; }
            // The count goes to both SpotsLayer.LowLimit and Thresh[0]; changing only one would
            // let the two copies disagree.
            set { Properties.Settings.Default.SpotSizeLowLimit = value; SpotsLayer.LowLimit = value; SpotsLayer.Thresh[0] = value; }
        }

        [Category("Map"), DisplayName("Num spots med dot"),
        Description("Maximum number of spots shown with a medium dot when they resolve to the same lat/lon.")]
        public int SpotSizeMedLimit
        {
            get { return Properties.Settings.Default.SpotSizeMedLimit; }
            // Medium dot limit fills Thresh[1], between the small limit in slot 0 and the large
            // limit in slot 2.
            set { Properties.Settings.Default.SpotSizeMedLimit = value; SpotsLayer.MedLimit = value; SpotsLayer.Thresh[1] = value; }
        }

        [Category("Map"), DisplayName("Num spots large dot"),
        Description("Maximum number of spots shown with a large dot when they resolve to the same lat/lon.")]
        public int SpotSizeHighLimit
        {
            get { return Properties.Settings.Default.SpotSizeHighLimit; }
            // Large dot limit fills Thresh[2], the last of the three threshold slots.
            set { Properties.Settings.Default.SpotSizeHighLimit = value; SpotsLayer.HighLimit = value; SpotsLayer.Thresh[2] = value; }
        }

        [Category("Map"), DisplayName("Show duplicate paths"),
        Description("Show all paths for the same DX")]
        public bool ShowDupePaths
        {
            get { return Properties.Settings.Default.ShowDupePaths; }
            set { Properties.Settings.Default.ShowDupePaths = value; }
        }

        [Category("Application"), DisplayName("Link legend dialog"),
        Description("True if the legend dialog should minimize at the same time as the main ViewProp window.")]
        public bool LegendLinkToMain
        {
            get { return Properties.Settings.Default.LegendLinkToMain; }
            set
            {
                Properties.Settings.Default.LegendLinkToMain = value;
                // A WPF owned window minimizes with its owner, so true ties the legend to the main
                // window and false clears the owner to detach it; both branches need
                // MainWindow.Model.Main and its LegendDialog to already exist.
                if (value)
                    MainWindow.Model.Main.LegendDialog.Owner = MainWindow.Model.Main;
                else
                    MainWindow.Model.Main.LegendDialog.Owner = null;
            }
        }

        [Category("Application"), DisplayName("Prompt on close"),
        Description("True to confirm exit when you close the application.")]
        public bool PromptOnClose
        {
            get { return Properties.Settings.Default.PromptOnClose; }
            set { Properties.Settings.Default.PromptOnClose = value; }
        }
    }
}
