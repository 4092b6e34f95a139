/*
 * Tracks the integral electron flux for the >=2 MeV channel over the last seven days and shows the
 * current level on a gauge, a sparkline and two status lines. ProcessLine deserializes the whole
 * JSON array and keeps only that energy channel. It stores each flux as its base-10 logarithm in
 * SolarElectronValues, so the sparkline plots on a log scale. SetValue trims the series, converts
 * the Tail value back for the gauge and thresholds, and updates the UI on the dispatcher thread.
 * ProcessArchive runs the inherited Process against a fixed seven-day URI, and NextProcessTime
 * polls every five minutes.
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
    /// Shared by the electron and proton readers. energy names the channel a flux value belongs to,
    /// and each reader filters on it.
    /// </summary>
    public class SolarElectronProtonInfo
    {
        public string time_tag { get; set; }

        public double flux { get; set; }

        public string energy { get; set; }
    }

    public class SolarElectron : ASolarProcess
    {
        public SortedLinkedList<DateTime, double> SolarElectronValues { get; set; }

        public SolarElectron(Uri dataUri, GraphicIndicator indicator, Model model) : base(dataUri, indicator, model)
        {
            this.SolarElectronValues = new SortedLinkedList<DateTime, double>();
        }

        public override void ProcessArchive(DateTime now)
        {
            // Hands a fixed seven-day archive URI to the inherited Process, which otherwise works
            // as for the regular feed.
            var uri = new Uri("https://services.swpc.noaa.gov/json/goes/primary/integral-electrons-7-day.json");
            this.Process(now, uri);
        }

        public override void ProcessLine(string line, int lineCnt, DateTime now)
        {
            if (line.Contains("]"))
            {
                //[  
                //{"time_tag":"2023-07-24T05:26:00Z","satellite":18,"flux":1.86,"energy":">=2 MeV"},  
                //{"time_tag":"2023-07-24T05:26:00Z","satellite":18,"flux":0.09,"energy":">=4 MeV"},  
                //{"time_tag":"2023-07-24T05:26:00Z","satellite":18,"flux":0.01,"energy":">=0.8 MeV"},  
                //  
                //{"time_tag":"2023-07-24T05:27:00Z","satellite":18,"flux":1.86,"energy":">=2 MeV"},  
                //{"time_tag":"2023-07-24T05:27:00Z","satellite":18,"flux":0.09,"energy":">=4 MeV"},  
                //{"time_tag":"2023-07-24T05:27:00Z","satellite":18,"flux":0.01,"energy":">=0.8 MeV"}  
                //]  
                List<SolarElectronProtonInfo> listFlareInfo = JsonConvert.DeserializeObject<List<SolarElectronProtonInfo>>(line);

                var earliest = now - TimeSpan.FromDays(7);

                foreach (SolarElectronProtonInfo electronItem in listFlareInfo)
                {
                    // In the sample, each timestamp has one row per energy channel. Keeping only
                    // the >=2 MeV rows leaves a single value per time_tag.
                    if (electronItem.energy == ">=2 MeV")
                    {
                        DateTime flareDate;

                        var res = DateTime.TryParseExact(electronItem.time_tag, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.None, out flareDate);

                        if (res)
                        {
                            flareDate = flareDate.ToUniversalTime();

                            if (flareDate > earliest)
                            {
                                // Stored as log10: a flux of 1.86 becomes about 0.27, and
                                // SetValue's Math.Pow turns it back into 1.86. A flux of 0 becomes
                                // negative infinity, which Math.Pow maps back to 0.
                                var electronFlux = Math.Log10(electronItem.flux);

                                this.SolarElectronValues.Add(flareDate, electronFlux);

                                // Keeps the newest accepted date regardless of entry order; the
                                // null check is needed because a comparison with null is false.
                                if (this.CurrentValueDate == null || flareDate > this.CurrentValueDate)
                                {
                                    this.CurrentValueDate = flareDate;
                                }
                            }
                        }
                        else
                        {
                            // An unparsable time_tag is logged on the UI thread and the entry is
                            // skipped.
                            this.Model.Dispatcher.Invoke(new Action(() =>
                            {
                                this.Model.Main.AddDebug(DateTime.UtcNow + ": Error parsing solar electron date: " + electronItem.time_tag);
                            }));
                        }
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

            this.SolarElectronValues.Trim(earliest);

            if (this.SolarElectronValues.Tail != null)
            {
                this.CurrentValueDate = this.SolarElectronValues.Tail.Key;
                // Undoes the log10 applied when the entry was stored, so the gauge, tooltip and
                // thresholds all work on the raw flux.
                this.CurrentValue = Math.Pow(10, this.SolarElectronValues.Tail.Value);

                this.Model.Dispatcher.Invoke(new Action(() =>
                {
                    this.Indicator.Value = this.CurrentValue;

                    // g2 keeps two significant digits, so a flux of 1.86 prints as 1.9.
                    this.Model.Main.ElectronGauge.ToolTip = string.Format("Electron flux at {0:d-MMM-yy HH:mmZ} = {1:g2}", this.CurrentValueDate, this.CurrentValue);

                    this.Model.Main.SolarElectronSpark.MaxXValue = now.Ticks;
                    this.Model.Main.SolarElectronSpark.MinXValue = earliest.Ticks;

                    // Clearing first forces the sparkline to re-read the same list instance.
                    this.Model.Main.SolarElectronSpark.ItemsSource = null;
                    this.Model.Main.SolarElectronSpark.ItemsSource = this.SolarElectronValues;

                    var electrons = this.CurrentValue;

                    string info1, info2;

                    // Thresholds step by factors of ten: 1.86 is Normal, 150 is Moderate, and 1000
                    // or more is Severe.
                    if (electrons >= 1000)
                    {
                        info1 = "Severe electron alert";
                        info2 = "HF blackouts in polar regions";
                    }
                    else if (electrons >= 100)
                    {
                        info1 = "Moderate electron alert";
                        info2 = "Degraded HF in polar regions";
                    }
                    else if (electrons >= 10)
                    {
                        info1 = "Minor electron alert";
                        info2 = "Minor impacts on polar HF";
                    }
                    else
                    {
                        info1 = "Normal";
                        info2 = "No impact on HF in polar regions";
                    }

                    this.Model.Main.ElectronInfo1.Text = info1;
                    this.Model.Main.ElectronInfo2.Text = info2;
                }));
            }
        }

    }
}
