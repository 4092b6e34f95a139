/*
 * Keeps daily sunspot numbers for the last 30 days and maps the newest one to an HF band outlook
 * on a gauge, a sparkline and two text lines. ProcessLine deserializes the JSON array. On the
 * first load, while the series is empty, it takes the final 30 entries; after that it adds only
 * the final entry. ExtractSunspotEntry parses one entry's date and stores its swpc_ssn count.
 * NextProcessTime aims for 03:30 each day once a non-zero value exists. SetValue trims the window
 * and updates the UI on the dispatcher thread.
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
    /// Only Obsdate and swpc_ssn are mapped; the smoothed and predicted fields in the feed are
    /// ignored.
    /// </summary>
    public class SolarSunspotInfo
    {
        public string Obsdate { get; set; }

        public int swpc_ssn { get; set; }
    }

    public class SolarSunspots : ASolarProcess
    {
        /// <summary>
        /// A public field rather than a property; a null Head marks the first load in ProcessLine.
        /// </summary>
        public SortedLinkedList<DateTime, int> SunspotValues;
        
        public SolarSunspots(Uri dataUri, GraphicIndicator indicator, Model model) : base(dataUri, indicator, model)
        {
            this.SunspotValues = new SortedLinkedList<DateTime, int>();
        }

        public override void ProcessLine(string line, int lineCnt, DateTime now)
        {
            if (line.Contains("]"))
            {
                //[  

                //{"Obsdate":"2023-07-22T00:00:00","smoothed_ssn":174.2,"swpc_ssn":121,"smoothed_f10.7":147.2,"predicted_f10.7_low":176.7,"predicted_f10.7_high":181.1,"predicted_swpc_ssn_low":178,"predicted_swpc_ssn_high":189}
                //{"Obsdate":"2023-07-23T00:00:00","smoothed_ssn":176.7,"swpc_ssn":183,"smoothed_f10.7":152.2,"predicted_f10.7_low":176.3,"predicted_f10.7_high":181.6,"predicted_swpc_ssn_low":177,"predicted_swpc_ssn_high":189}
                //{"Obsdate":"2023-07-24T00:00:00","smoothed_ssn":181.7,"swpc_ssn":156,"smoothed_f10.7":155.9,"predicted_f10.7_low":177.3,"predicted_f10.7_high":182.6,"predicted_swpc_ssn_low":178,"predicted_swpc_ssn_high":190}
                //{"Obsdate":"2023-07-25T00:00:00","smoothed_ssn":182.2,"swpc_ssn":133,"smoothed_f10.7":157.2,"predicted_f10.7_low":179.2,"predicted_f10.7_high":186.1,"predicted_swpc_ssn_low":180,"predicted_swpc_ssn_high":193}
                //{"Obsdate":"2023-07-26T00:00:00","smoothed_ssn":184.8,"swpc_ssn":156,"smoothed_f10.7":157.7,"predicted_f10.7_low":182.8,"predicted_f10.7_high":187.8,"predicted_swpc_ssn_low":185,"predicted_swpc_ssn_high":194}
                //{"Obsdate":"2023-07-27T00:00:00","smoothed_ssn":187.5,"swpc_ssn":144,"smoothed_f10.7":160.2,"predicted_f10.7_low":183.7,"predicted_f10.7_high":189.3,"predicted_swpc_ssn_low":187,"predicted_swpc_ssn_high":195}
                //{"Obsdate":"2023-07-28T00:00:00","smoothed_ssn":184.0,"swpc_ssn":162,"smoothed_f10.7":159.9,"predicted_f10.7_low":181.6,"predicted_f10.7_high":188.4,"predicted_swpc_ssn_low":184,"predicted_swpc_ssn_high":194}
                //{"Obsdate":"2023-07-29T00:00:00","smoothed_ssn":184.6,"swpc_ssn":134,"smoothed_f10.7":160.5,"predicted_f10.7_low":181.4,"predicted_f10.7_high":187.2,"predicted_swpc_ssn_low":183,"predicted_swpc_ssn_high":192}
                //{"Obsdate":"2023-07-30T00:00:00","smoothed_ssn":181.9,"swpc_ssn":160,"smoothed_f10.7":157.7,"predicted_f10.7_low":180.7,"predicted_f10.7_high":185.7,"predicted_swpc_ssn_low":183,"predicted_swpc_ssn_high":189}
                //{"Obsdate":"2023-07-31T00:00:00","smoothed_ssn":178.7,"swpc_ssn":151,"smoothed_f10.7":154.2,"predicted_f10.7_low":177.9,"predicted_f10.7_high":183.4,"predicted_swpc_ssn_low":180,"predicted_swpc_ssn_high":187}
                //{"Obsdate":"2023-08-01T00:00:00","smoothed_ssn":174.9,"swpc_ssn":146,"smoothed_f10.7":149.9,"predicted_f10.7_low":177.3,"predicted_f10.7_high":182.8,"predicted_swpc_ssn_low":179,"predicted_swpc_ssn_high":185}
                //]
                List<SolarSunspotInfo> listSunspotInfo = JsonConvert.DeserializeObject<List<SolarSunspotInfo>>(line);

                // Example: with 40 entries, the loop reads indexes 10 to 39. With fewer than 30
                // entries, or once the series holds data, only the last entry is taken. Both paths
                // assume the array has at least one entry.
                if (this.SunspotValues.Head == null && listSunspotInfo.Count >= 30)
                {
                    // Get the past 30 days
                    for (int i = listSunspotInfo.Count - 30; i < listSunspotInfo.Count; i++)
                    {
                        this.ExtractSunspotEntry(listSunspotInfo, i);
                    }
                }
                else
                {
                    // Simply get the latest value
                    this.ExtractSunspotEntry(listSunspotInfo, listSunspotInfo.Count - 1);
                }
            }
        }

        /// <summary>
        /// Adds one entry without any window check; SetValue's Trim is what keeps the 30-day span.
        /// </summary>
        private void ExtractSunspotEntry(List<SolarSunspotInfo> sunspotList, int entryNum)
        {
            SolarSunspotInfo fluxItem = sunspotList[entryNum];

            var dateField = fluxItem.Obsdate;
            var sunspotCount = fluxItem.swpc_ssn;

            // 2023-07-28T00:00:00

            DateTime date;

            // The format must match Obsdate exactly; a mismatch is logged and the entry is
            // skipped.
            var res = DateTime.TryParseExact(dateField, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

            if (res)
            {
                this.SunspotValues.Add(date, sunspotCount);
            }
            else
            {
                this.Model.Dispatcher.Invoke(new Action(() =>
                {
                    this.Model.Main.AddDebug(DateTime.UtcNow + ": Error parsing sunspot number date: " + dateField);
                }));
            }
        }

        public override DateTime NextProcessTime()
        {
            DateTime nextTimeToProcess;

            // After an error, retry in five minutes regardless of any value already held.
            if (this.HadError)
            {
                nextTimeToProcess = this.LastProcessed.Value + TimeSpan.FromMinutes(5);
            }
            else if (this.CurrentValue == 0)
            {
                nextTimeToProcess = this.LastProcessed.Value + TimeSpan.FromHours(1);
            }
            else
            {
                // Dither is used as the seconds field, so it must be 0 to 59 or the DateTime
                // constructor throws. Example: last processed at 01:00 gives 03:30 the same day.
                // At 03:25, 03:30 is within 10 minutes, so the run moves to 03:30 the next day.
                nextTimeToProcess = new DateTime(this.LastProcessed.Value.Year, this.LastProcessed.Value.Month, this.LastProcessed.Value.Day, 3, 30, (int)this.Dither);

                if (nextTimeToProcess < this.LastProcessed.Value + TimeSpan.FromMinutes(10))
                {
                    nextTimeToProcess += TimeSpan.FromDays(1);
                }
            }

            return nextTimeToProcess;
        }

        public override void SetValue(DateTime now)
        {
            var earliest = now - TimeSpan.FromDays(30);

            this.SunspotValues.Trim(earliest);

            if (this.SunspotValues.Tail != null)
            {
                // Tail supplies both the displayed count and its date; NextProcessTime also reads
                // CurrentValue.
                this.CurrentValue = this.SunspotValues.Tail.Value;
                this.CurrentValueDate = this.SunspotValues.Tail.Key;

                this.Model.Dispatcher.Invoke(new Action(() =>
                {
                    this.Indicator.Value = this.CurrentValue;

                    this.Model.Main.SunspotGauge.ToolTip = string.Format("Sunspots as of {0:d-MMM-yy HH:mmZ} = {1}", this.CurrentValueDate, this.CurrentValue);

                    // ItemsSource is cleared before the axis range changes and the same list is
                    // rebound, so the sparkline re-reads it.
                    this.Model.Main.SunspotSpark.ItemsSource = null;
                    this.Model.Main.SunspotSpark.MinXValue = earliest.Ticks;
                    this.Model.Main.SunspotSpark.MaxXValue = now.Ticks;

                    this.Model.Main.SunspotSpark.ItemsSource = this.SunspotValues;

                    // Bands include their lower edge: 121 from the sample falls in 105–159, 'up to
                    // 10m, with 6m openings', and 160 or more reads 'up through 6m'.
                    if (this.CurrentValue < 10)
                    {
                        this.Model.Main.SunspotText1.Text = "Poor conditions on HF";

                        this.Model.Main.SunspotText2.Text = "Bands above 40m unusable";
                    }
                    else if (this.CurrentValue < 35)
                    {
                        this.Model.Main.SunspotText1.Text = "Poor to fair conditions on HF";

                        this.Model.Main.SunspotText2.Text = "up through 20m";
                    }
                    else if (this.CurrentValue < 70)
                    {
                        this.Model.Main.SunspotText1.Text = "Fair conditions on HF";

                        this.Model.Main.SunspotText2.Text = "up through 15m";
                    }
                    else if (this.CurrentValue < 105)
                    {
                        this.Model.Main.SunspotText1.Text = "Fair to good conditions on HF";

                        this.Model.Main.SunspotText2.Text = "up through 10m";
                    }
                    else if (this.CurrentValue < 160)
                    {
                        this.Model.Main.SunspotText1.Text = "Excellent conditions on HF";

                        this.Model.Main.SunspotText2.Text = "up to 10m, with 6m openings";
                    }
                    else
                    {
                        this.Model.Main.SunspotText1.Text = "Excellent conditions on HF";

                        this.Model.Main.SunspotText2.Text = "up through 6m";
                    }

                }));

            }
        }
    }
}
