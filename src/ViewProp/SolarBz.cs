/*
 * Reads a JSON array of magnetic-field samples and shows the newest bz_gsm reading on a gauge, a
 * sparkline and two text lines. ProcessLine parses only a line that holds a closing bracket, so
 * the whole array must arrive on that line. It keeps each reading from the last seven days in
 * SolarBzValues, keyed by its timestamp. SetValue then trims the series to the same seven-day
 * window and pushes the Tail entry to the UI on the dispatcher thread. NextProcessTime schedules
 * the next run five minutes after LastProcessed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using Telerik.Windows.Controls.Gauge;

namespace ViewProp
{
    /// <summary>
    /// Only time_tag and bz_gsm are mapped; Json.NET ignores the other fields seen in the sample by
    /// default.
    /// </summary>
    public class SolarBzInfo
    {
        public string time_tag { get; set; }

        public double bz_gsm { get; set; }
    }

    public class SolarBz : ASolarProcess
    {
        /// <summary>
        /// Readings keyed by sample time; SetValue binds this same instance to the sparkline.
        /// </summary>
        public SortedLinkedList<DateTime, double> SolarBzValues { get; set; }

        public SolarBz(Uri dataUri, GraphicIndicator indicator, Model model) : base(dataUri, indicator, model)
        {
            this.SolarBzValues = new SortedLinkedList<DateTime, double>();
        }

        public override void ProcessArchive(DateTime now)
        {
            
        }

        public override void ProcessLine(string line, int lineCnt, DateTime now)
        {
            if (line.Contains("]"))
            {
                //[
                //{"time_tag": "2023-07-13T06:09:00Z", "status": 0, "bt": 5.8, "bx_gsm": -0.8, "by_gsm": -4.6, "bz_gsm": -2.8, "theta_gsm": -149.5, "phi_gsm": 259.8},
                //{"time_tag": "2023-07-13T06:10:00Z", "status": 0, "bt": 5.9, "bx_gsm": -0.9, "by_gsm": -4.5, "bz_gsm": -2.7, "theta_gsm": -145.7, "phi_gsm": 258.7}
                //]
                List<SolarBzInfo> listBzInfo = JsonConvert.DeserializeObject<List<SolarBzInfo>>(line);

                // An entry must be strictly newer than this point, so one stamped exactly seven
                // days before now is skipped.
                var earliest = now - TimeSpan.FromDays(7);

                foreach (SolarBzInfo bzItem in listBzInfo)
                {
                    DateTime bzDate;

                    var res = DateTime.TryParseExact(bzItem.time_tag, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out bzDate);

                    if (res)
                    {
                        if (bzDate > earliest)
                        {
                            this.SolarBzValues.Add(bzDate, bzItem.bz_gsm);

                            // Keeps the newest date seen across the array, whatever order the
                            // entries come in. A comparison with a null DateTime? is false, hence
                            // the explicit null check.
                            if (this.CurrentValueDate == null || bzDate > this.CurrentValueDate)
                            {
                                this.CurrentValueDate = bzDate;
                            }
                        }
                    }
                    else
                    {
                        // A bad time_tag is logged instead of thrown, and the loop moves on to the
                        // next entry. Invoke runs the log call on the UI thread and waits for it
                        // to finish.
                        this.Model.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Model.Main.AddDebug(DateTime.UtcNow + ": Error parsing solar Bz date: " + bzItem.time_tag);
                        }));
                    }
                }
            }
        }

        public override DateTime NextProcessTime()
        {
            DateTime nextTimeToProcess = this.LastProcessed.Value + TimeSpan.FromMinutes(5);

            return nextTimeToProcess;
        }

        public override void SetValue(DateTime now)
        {
            var earliest = now - TimeSpan.FromDays(7);

            this.SolarBzValues.Trim(earliest);

            // If nothing is left after trimming, the UI is not touched and the previous values
            // stay on screen.
            if (this.SolarBzValues.Tail != null)
            {
                this.CurrentValueDate = this.SolarBzValues.Tail.Key;
                this.CurrentValue = this.SolarBzValues.Tail.Value;

                this.Model.Dispatcher.Invoke(new Action(() =>
                {
                    this.Indicator.Value = this.CurrentValue;

                    this.Model.Main.BzGauge.ToolTip = string.Format("Bz at {0:d-MMM-yy HH:mmZ} = {1}", this.CurrentValueDate, this.CurrentValue);

                    this.Model.Main.BzSpark.MaxXValue = now.Ticks;
                    this.Model.Main.BzSpark.MinXValue = earliest.Ticks;

                    // Clearing ItemsSource first makes the sparkline re-read the collection,
                    // because assigning the same instance again would not register as a change.
                    this.Model.Main.BzSpark.ItemsSource = null;
                    this.Model.Main.BzSpark.ItemsSource = this.SolarBzValues;

                    string info1, info2;

                    var bz = this.CurrentValue;

                    // Bands step down by 10. For example, -2.8 is Minor (>= -10), -25 is Strong,
                    // and anything below -40 is Extreme; zero or positive is Normal.
                    if (bz >= 0)
                    {
                        info1 = "Normal";
                        info2 = "No enhancement of mag storms";
                    } else if (bz >= -10)
                    {
                        info1 = "Minor";
                        info2 = "enhancement of mag storms";
                    }
                    else if (bz >= -20)
                    {
                        info1 = "Moderate";
                        info2 = "enhancement of mag storms";
                    }
                    else if (bz >= -30)
                    {
                        info1 = "Strong";
                        info2 = "enhancement of mag storms";
                    }
                    else if (bz >= -40)
                    {
                        info1 = "Severe";
                        info2 = "enhancement of mag storms";
                    }
                    else
                    {
                        info1 = "Extreme";
                        info2 = "enhancement of mag storms";
                    }

                    this.Model.Main.BzInfo1.Text = info1;
                    this.Model.Main.BzInfo2.Text = info2;
                }));
            }
        }

    }
}
