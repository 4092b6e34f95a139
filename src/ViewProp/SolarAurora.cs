/*
 * Parses a text feed of hemispheric aurora power into two time-keyed series, north and south,
 * converted to a 1 to 10 index. It then shows the latest values on gauges, sparklines and summary
 * text. ProcessLine is fed one line at a time and fills both series. SetValue trims them to the
 * last seven days and updates the display on the UI thread. Fetches repeat every five minutes plus
 * the inherited Dither in seconds.
 */
namespace ViewProp
{
    using System;
    using System.Windows.Input;
    using DxAtlas;
    using System.Windows;
    using Telerik.Windows.Controls.Gauge;
    using System.Globalization;
    using System.Linq;

    public class SolarAurora : ASolarProcess
    {
        public SortedLinkedList<DateTime, double> AuroraNValues { get; set; }
        public SortedLinkedList<DateTime, double> AuroraSValues { get; set; }
        public DateTime AuroraSDate { get; set; }

        public SolarAurora(Uri dataUri, GraphicIndicator indicator, Model model)
            : base(dataUri, indicator, model)
        {
            AuroraNValues = new SortedLinkedList<DateTime, double>();
            AuroraSValues = new SortedLinkedList<DateTime, double>();
        }

        public override void PreProcess()
        {
            // nothing to do for this one
        }

        public override void ProcessArchive(DateTime now)
        {
            // nothing to do for this one
        }

        /// <summary>
        /// Only lines not starting with ':' or '#' and splitting into exactly four columns are
        /// used. The timestamp comes from the first 16 characters in the form yyyy-MM-dd_HH:mm.
        /// Column 2 feeds the north series and column 3 the south. A column that fails to parse is
        /// skipped without affecting the other.
        /// </summary>
        public override void ProcessLine(string line, int lineCnt, DateTime now)
        {
            if (!line.StartsWith(":", StringComparison.InvariantCulture) &&
                !line.StartsWith("#", StringComparison.InvariantCulture))
            {
                line = line.Trim();
                string[] cols = line.Split(CharSepSpace, StringSplitOptions.RemoveEmptyEntries);
                if (cols.Length == 4)
                {
                    string sdate = line.Substring(0, 16);
                    bool success = DateTime.TryParseExact(sdate, "yyyy-MM-dd_HH:mm", new CultureInfo("en-US"),
                        DateTimeStyles.None, out DateTime date);

                    if (success)
                    {
                        double y = 0;
                        double x = 0;
                        success = double.TryParse(cols[2], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out x);
                        if (success)
                        {
                            y = EstimateHPI(x);
                            AuroraNValues.Add(date, y);
                        }
                        success = double.TryParse(cols[3], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out x);
                        if (success)
                        {
                            y = EstimateHPI(x);
                            AuroraSValues.Add(date, y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each threshold is about 1.58 times the previous one. For example, 2.4 gives 1, 10 gives
        /// 5 because it lies between 9.82 and 15.49, and 100 gives 10.
        /// </summary>
        private double EstimateHPI(double hp)
        {
            double r = 0;
            if (hp < 2.5)
            {
                r = 1;
            }
            else if (hp < 3.94)
            {
                r = 2;
            }
            else if (hp < 6.22)
            {
                r = 3;
            }
            else if (hp < 9.82)
            {
                r = 4;
            }
            else if (hp < 15.49)
            {
                r = 5;
            }
            else if (hp < 24.44)
            {
                r = 6;
            }
            else if (hp < 38.57)
            {
                r = 7;
            }
            else if (hp < 60.9)
            {
                r = 8;
            }
            else if (hp < 96.12)
            {
                r = 9;
            }
            else
            {
                r = 10;
            }

            return r;
        }

        /// <summary>
        /// Requires LastProcessed to have a value; with a Dither of 0, a run at 12:00 is next due
        /// at 12:05.
        /// </summary>
        public override DateTime NextProcessTime()
        {
            return LastProcessed.Value + TimeSpan.FromMinutes(5) + TimeSpan.FromSeconds(Dither);
        }

        /// <summary>
        /// Nothing is shown unless both trimmed series still hold an entry. CurrentValue and its
        /// date come from the last north entry.
        /// </summary>
        public override void SetValue(DateTime now)
        {
            DateTime earliest = now - TimeSpan.FromDays(7);
            AuroraNValues.Trim(earliest);
            AuroraSValues.Trim(earliest);
            if (AuroraNValues.Head != null && AuroraSValues.Head != null)
            {
                CurrentValue = AuroraNValues.Tail.Value;
                CurrentValueDate = AuroraNValues.Tail.Key;

                AuroraSDate = AuroraSValues.Tail.Key;

                Model.Dispatcher.Invoke(new Action(() =>
                {
                    Indicator.Value = CurrentValue;
                    Model.Main.AuroraNGauge.ToolTip = string.Format("Northern aurora at {0:d-MMM-yy HH:mmZ} = {1}", CurrentValueDate, CurrentValue);

                    // The source is cleared first so that reassigning the same list makes the
                    // sparkline rebind. The X range spans the seven-day window in ticks.
                    Model.Main.AuroraNorthSpark.ItemsSource = null;
                    Model.Main.AuroraNorthSpark.MaxXValue = now.Ticks;
                    Model.Main.AuroraNorthSpark.MinXValue = earliest.Ticks;
                    Model.Main.AuroraNorthSpark.ItemsSource = AuroraNValues;

                    double y = AuroraSValues.Tail.Value;
                    Model.Main.AuroraSNeedle.Value = y;
                    Model.Main.AuroraSGauge.ToolTip = string.Format("Southern aurora at {0:d-MMM-yy HH:mmZ} = {1}", AuroraSDate, y);

                    Model.Main.AuroraSouthSpark.ItemsSource = null;
                    Model.Main.AuroraSouthSpark.MaxXValue = now.Ticks;
                    Model.Main.AuroraSouthSpark.MinXValue = earliest.Ticks;
                    Model.Main.AuroraSouthSpark.ItemsSource = AuroraSValues;

                    // The label uses the larger of the two indices, so north 9 and south 7 give
                    // "Moderate aurora event".
                    double max = Math.Max(CurrentValue, y);
                    string sEvent = "";
                    if (max >= 12)
                        sEvent = "Extreme aurora event";
                    else if (max >= 11)
                        sEvent = "Severe aurora event";
                    else if (max >= 10)
                        sEvent = "Strong aurora event";
                    else if (max >= 9)
                        sEvent = "Moderate aurora event";
                    else if (max >= 8)
                        sEvent = "Minor aurora event";
                    else if (max >= 6)
                        sEvent = "Active aurora";
                    else
                        sEvent = "Normal aurora";
                    Model.Main.AuroraEvent.Text = sEvent;
                    // For example, north 5 and south 8 produce "Oval extends 62–67°N, 56°S".
                    Model.Main.AuroraExtent.Text = "Oval extends " + GetAuroraRange(CurrentValue) + "N, " + GetAuroraRange(y) + "S";
                }));
            }
        }

        /// <summary>
        /// Uses the same cut points as the event label to turn an index into latitude text.
        /// </summary>
        private string GetAuroraRange(double aur)
        {
            if (aur >= 12)
                return "40°";
            else if (aur >= 11)
                return "45°";
            else if (aur >= 10)
                return "50°";
            else if (aur >= 9)
                return "55°";
            else if (aur >= 8)
                return "56°";
            else if (aur >= 6)
                return "58–60°";
            else
                return "62–67°";
        }
    }
}
