/*
 * Tracks the integral proton flux for the >=10 MeV channel over the last seven days and grades it
 * on the R1–R5 radiation-storm scale on a gauge, a sparkline and two text lines. ProcessLine
 * deserializes the JSON array into the shared electron/proton record and keeps only that channel.
 * It stores each flux as log10 in SolarProtonValues. SetValue trims the series, restores the Tail
 * value with Math.Pow(10, ...) and updates the UI on the dispatcher thread. ProcessArchive reruns
 * the inherited Process with a fixed seven-day URI, and NextProcessTime polls every five minutes.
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
    public class SolarProton : ASolarProcess
    {
        public SortedLinkedList<DateTime, double> SolarProtonValues { get; set; }

        public SolarProton(Uri dataUri, GraphicIndicator indicator, Model model) : base(dataUri, indicator, model)
        {
            this.SolarProtonValues = new SortedLinkedList<DateTime, double>();
        }

        public override void ProcessArchive(DateTime now)
        {
            // Fixed seven-day archive URI handed to the inherited Process together with now.
            var uri = new Uri("https://services.swpc.noaa.gov/json/goes/primary/integral-protons-7-day.json");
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

                foreach (SolarElectronProtonInfo protonItem in listFlareInfo)
                {
                    // Only the >=10 MeV channel is stored; rows for other energies at the same
                    // timestamp are skipped.
                    if (protonItem.energy == ">=10 MeV")
                    {
                        DateTime flareDate;

                        var res = DateTime.TryParseExact(protonItem.time_tag, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.None, out flareDate);

                        if (res)
                        {
                            flareDate = flareDate.ToUniversalTime();

                            if (flareDate > earliest)
                            {
                                // A flux of 150 is stored as about 2.18, so each decade takes
                                // equal height on the sparkline. SetValue reverses this with
                                // Math.Pow.
                                var protonFlux = Math.Log10(protonItem.flux);

                                this.SolarProtonValues.Add(flareDate, protonFlux);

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
                            // An unparsable time_tag is logged on the UI thread and only that
                            // entry is skipped.
                            this.Model.Dispatcher.Invoke(new Action(() =>
                            {
                                this.Model.Main.AddDebug(DateTime.UtcNow + ": Error parsing solar proton date: " + protonItem.time_tag);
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

            this.SolarProtonValues.Trim(earliest);

            if (this.SolarProtonValues.Tail != null)
            {
                this.CurrentValueDate = this.SolarProtonValues.Tail.Key;
                // Converts the stored logarithm back to raw flux for the gauge, tooltip and
                // thresholds.
                this.CurrentValue = Math.Pow(10, this.SolarProtonValues.Tail.Value);

                this.Model.Dispatcher.Invoke(new Action(() =>
                {
                    this.Indicator.Value = this.CurrentValue;

                    // g2 gives two significant digits, so 15000 prints as 1.5E+04.
                    this.Model.Main.ProtonGauge.ToolTip = string.Format("Proton flux at {0:d-MMM-yy HH:mmZ} = {1:g2}", this.CurrentValueDate, this.CurrentValue);

                    this.Model.Main.SolarProtonSpark.MaxXValue = now.Ticks;
                    this.Model.Main.SolarProtonSpark.MinXValue = earliest.Ticks;

                    this.Model.Main.SolarProtonSpark.ItemsSource = null;
                    // Clearing first forces the sparkline to re-read the same list instance.
                    this.Model.Main.SolarProtonSpark.ItemsSource = this.SolarProtonValues;

                    var protons = this.CurrentValue;

                    string info1, info2;

                    // Each R level starts at ten times the one below: 150 is R2, 12000 is R4, and
                    // anything under 10 is Normal.
                    if (protons >= 100000)
                    {
                        info1 = "R5: Extreme radiation storm";
                        info2 = "Complete HF blackout in polar regions";
                    }
                    else if (protons >= 10000)
                    {
                        info1 = "R4: Severe radiation storm";
                        info2 = "Partial HF blackout in polar regions";
                    }
                    else if (protons >= 1000)
                    {
                        info1 = "R3: Strong radiation storm";
                        info2 = "Degraded HF in polar regions";
                    }
                    else if (protons >= 100)
                    {
                        info1 = "R2: Moderate radiation storm";
                        info2 = "Small impacts on HF in polar regions";
                    }
                    else if (protons >= 10)
                    {
                        info1 = "R1: Minor radiation storm";
                        info2 = "Very minor impact on polar HF";
                    }
                    else
                    {
                        info1 = "Normal";
                        info2 = "No impact on HF in polar regions";
                    }

                    this.Model.Main.ProtonInfo1.Text = info1;
                    this.Model.Main.ProtonInfo2.Text = info2;
                }));
            }
        }
    }
}
