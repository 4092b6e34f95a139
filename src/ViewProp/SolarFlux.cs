/*
 * Tracks the daily solar radio flux over the last 30 days and maps the newest value to an HF band
 * outlook on a gauge, a sparkline and two text lines. PreProcess clears CurrentValueDate before a
 * pass. ProcessLine then parses the JSON array, keeps each in-window flux truncated to an int and
 * capped at 300, and records the latest report time in CurrentValueDate. NextProcessTime schedules
 * the next fetch at a fixed offset from that report hour. It falls back to a 15-minute retry after
 * an error or when no date is set. SetValue trims the series and pushes the Tail value to the UI
 * on the dispatcher thread.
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
    /// Matches the feed's JSON fields. ninety_day_mean and rec_count are nullable so entries
    /// without them still deserialize. Only time_tag and flux are used below.
    /// </summary>
    public class SolarFluxInfo
    {
        public string time_tag { get; set; }

        public int frequency { get; set; }

        public double flux { get; set; }

        public string reporting_schedule { get; set; }

        public string avg_begin_date { get; set; }

        public double? ninety_day_mean { get; set; }

        public int? rec_count { get; set; }
    }

    public class SolarFlux : ASolarProcess
    {
        /// <summary>
        /// Integer flux values keyed by report time, each capped at 300 when added.
        /// </summary>
        public SortedLinkedList<DateTime, int> SolarFluxValues { get; set; }

        /// <summary>
        /// CurrentDataDate is not read or written anywhere in this class.
        /// </summary>
        private string CurrentDataDate { get; set; }

        public SolarFlux(Uri dataUri, GraphicIndicator indicator, Model model) : base(dataUri, indicator, model)
        {
            this.SolarFluxValues = new SortedLinkedList<DateTime, int>();
        }

        /// <summary>
        /// With the date cleared, the newest-date check in ProcessLine starts fresh. If nothing
        /// sets it again before NextProcessTime runs, scheduling takes the 15-minute retry path.
        /// </summary>
        public override void PreProcess()
        {
            this.CurrentValueDate = null;
        }

        public override void ProcessLine(string line, int lineCnt, DateTime now)
        {
            if (line.Contains("]"))
            {
                //[  
                //{"time_tag":"2023-07-22T17:00:00","frequency":2695,"flux":83.0,"reporting_schedule":"Daily","avg_begin_date":"2018-01-01T14:30:00","ninety_day_mean":110.7,"rec_count":932},  
                //{"time_tag":"2023-07-23T17:00:00","frequency":2695,"flux":85.0,"reporting_schedule":"Daily","avg_begin_date":"2018-01-01T14:30:00","ninety_day_mean":108.4,"rec_count":933},  
                //{"time_tag":"2023-07-24T17:00:00","frequency":2695,"flux":85.0,"reporting_schedule":"Daily","avg_begin_date":"2018-01-01T14:30:00","ninety_day_mean":106.5,"rec_count":934},  
                //{"time_tag":"2023-07-25T17:00:00","frequency":2695,"flux":85.0,"reporting_schedule":"Daily","avg_begin_date":"2018-01-01T14:30:00","ninety_day_mean":104.9,"rec_count":935},  
                //{"time_tag":"2023-07-26T17:00:00","frequency":2695,"flux":84.0,"reporting_schedule":"Daily","avg_begin_date":"2018-01-01T14:30:00","ninety_day_mean":103.6,"rec_count":936},  
                //{"time_tag":"2023-07-27T17:00:00","frequency":2695,"flux":83.0,"reporting_schedule":"Daily","avg_begin_date":"2018-01-01T14:30:00","ninety_day_mean":102.3,"rec_count":937},  
                //{"time_tag":"2023-07-28T17:00:00","frequency":2695,"flux":82.0,"reporting_schedule":"Daily","avg_begin_date":"2018-01-01T14:30:00","ninety_day_mean":101.1,"rec_count":938},  
                //{"time_tag":"2023-07-29T17:00:00","frequency":2695,"flux":80.0,"reporting_schedule":"Daily","avg_begin_date":"2018-01-01T14:30:00","ninety_day_mean":99.8,"rec_count":939},  
                //{"time_tag":"2023-07-30T17:00:00","frequency":2695,"flux":80.0,"reporting_schedule":"Daily","avg_begin_date":"2018-01-01T14:30:00","ninety_day_mean":98.7,"rec_count":940},  
                //{"time_tag":"2023-07-31T17:00:00","frequency":2695,"flux":81.0,"reporting_schedule":"Daily","avg_begin_date":"2018-01-01T14:30:00","ninety_day_mean":97.9,"rec_count":941},  
                //{"time_tag":"2023-08-01T17:00:00","frequency":2695,"flux":83.0,"reporting_schedule":"Daily","avg_begin_date":"2018-01-01T14:30:00","ninety_day_mean":97.1,"rec_count":942}  
                //]  
                List<SolarFluxInfo> solarFluxList = JsonConvert.DeserializeObject<System.Collections.Generic.List<SolarFluxInfo>>(line);

                // The flux window is 30 days, and SetValue trims to the same span.
                var earliest = now - TimeSpan.FromDays(30);

                foreach (SolarFluxInfo fluxItem in solarFluxList)
                {
                    DateTime fluxDate;

                    // A time_tag that does not match this exact format is logged below and
                    // skipped.
                    var res = DateTime.TryParseExact(fluxItem.time_tag, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out fluxDate);

                    if (res)
                    {
                        if (fluxDate > earliest)
                        {
                            // The flux is truncated toward zero before capping: 83.0 gives 83,
                            // 85.9 gives 85, and 352.7 gives 300.
                            var fluxValue = (int)fluxItem.flux > 300 ? 300 : (int)fluxItem.flux;

                            this.SolarFluxValues.Add(fluxDate, fluxValue);

                            // Tracks the newest accepted date whatever the entry order; the null
                            // check is needed because a comparison with null is false.
                            if (this.CurrentValueDate == null || fluxDate > this.CurrentValueDate)
                            {
                                this.CurrentValueDate = fluxDate;
                            }
                        }
                    }
                    else
                    {
                        this.Model.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Model.Main.AddDebug(DateTime.UtcNow + ": Error parsing solar flux date: " + fluxItem.time_tag);
                        }));
                    }

                }
            }
        }




        public override DateTime NextProcessTime()
        {
            DateTime nextTimeToProcess;

            // Scheduling from the report time needs a date and an error-free pass; otherwise the
            // retry branch below is used.
            if (this.CurrentValueDate != null && !this.HadError)
            {
                // Current data already have a date. Add some hours and some random seconds for the next process.

                var currentHour = this.CurrentValueDate.Value.Hour;

                // Example: a report stamped 17:00 schedules 20:10 plus Dither seconds, and one
                // stamped 20:00 schedules 22:10. Any other hour adds 19 hours, so 22:00 leads to
                // 17:10 the next day.
                if (currentHour == 17)
                {
                    nextTimeToProcess = this.CurrentValueDate.Value + TimeSpan.FromHours(3); // refresh at 20:00.
                }
                else if(currentHour == 20)
                {
                    nextTimeToProcess = this.CurrentValueDate.Value + TimeSpan.FromHours(2); // refresh at 22:00.
                }
                else
                {
                    nextTimeToProcess = this.CurrentValueDate.Value + TimeSpan.FromHours(19);
                }

                // The 10 minutes and Dither seconds are added after whichever of the three offsets
                // was chosen.
                nextTimeToProcess += TimeSpan.FromMinutes(10) + TimeSpan.FromSeconds(this.Dither);
            }
            else
            {
                // Fallback retry; LastProcessed must already hold a value here, or .Value throws.
                nextTimeToProcess = this.LastProcessed.Value + TimeSpan.FromMinutes(15);
            }

            return nextTimeToProcess;
        }

        public override void SetValue(DateTime now)
        {
            var earliest = now - TimeSpan.FromDays(30);

            this.SolarFluxValues.Trim(earliest);

            if (this.SolarFluxValues.Tail != null)
            {
                this.CurrentValue = this.SolarFluxValues.Tail.Value;
                this.CurrentValueDate = this.SolarFluxValues.Tail.Key;

                this.Model.Dispatcher.Invoke(new Action(() =>
                {
                    this.Indicator.Value = this.CurrentValue;

                    this.Model.Main.SolarFluxGauge.ToolTip = string.Format("Solar Flux as of {0:d-MMM-yy HH:mmZ} = {1}", this.CurrentValueDate, this.CurrentValue);

                    // ItemsSource is cleared before the axis range changes and the same list is
                    // rebound, so the sparkline re-reads it.
                    this.Model.Main.SolarFluxSpark.ItemsSource = null;
                    this.Model.Main.SolarFluxSpark.MinXValue = earliest.Ticks;
                    this.Model.Main.SolarFluxSpark.MaxXValue = now.Ticks;

                    this.Model.Main.SolarFluxSpark.ItemsSource = this.SolarFluxValues;

                    string info1, info2;

                    // Bands include their lower edge: 83 falls in 'Poor to fair' (70–89), 150 in
                    // 'Excellent' (150–199), and 200 or more, up to the 300 cap, in the top band.
                    if (this.CurrentValue < 70)
                    {
                        info1 = "Very poor conditions on HF";

                        info2 = "Bands above 40m unusable";
                    }
                    else if (this.CurrentValue < 90)
                    {
                        info1 = "Poor to fair conditions on HF";

                        info2 = "bands up through 20m";
                    }
                    else if (this.CurrentValue < 120)
                    {
                        info1 = "Fair conditions on HF";

                        info2 = "bands up through 15m";
                    }
                    else if (this.CurrentValue < 150)
                    {
                        info1 = "Fair to good conditions on HF";

                        info2 = "bands up through 10m";
                    }
                    else if (this.CurrentValue < 200)
                    {
                        info1 = "Excellent conditions on HF";

                        info2 = "up to 10m, with 6m openings";
                    }
                    else
                    {
                        info1 = "Reliable communications on HF";

                        info2 = "bands up through 6m";
                    }

                    this.Model.Main.SolarFluxInfo1.Text = info1;
                    this.Model.Main.SolarFluxInfo2.Text = info2;
                }));
            }
        }

    }
}
