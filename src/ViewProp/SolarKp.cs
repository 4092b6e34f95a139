/*
 * Reads a fixed-column text table of geomagnetic Kp values and keeps the last seven days of 3-hour
 * readings in KpValues. It shows the newest reading on a gauge, a sparkline and two storm/noise
 * text lines. ProcessLine skips comment lines and requires 30 tokens per data line. It takes the
 * date from the first ten characters and reads eight Kp columns starting at token 22. Each value
 * is keyed by the end of its 3-hour slot, and CurrentValueDate follows the last one added, which
 * NextProcessTime uses for scheduling. SetValue trims the series and updates the UI on the
 * dispatcher thread.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls.Gauge;

namespace ViewProp
{
    public class SolarKp : ASolarProcess
    {
        public double PredictedKp { get; set; }

        public SortedLinkedList<DateTime, double> KpValues { get; set; }

        public SolarKp(Uri dataUri, GraphicIndicator indicator, Model model) : base(dataUri, indicator, model)
        {
            this.KpValues = new SortedLinkedList<DateTime, double>();
        }

        public override void ProcessLine(string line, int lineCnt, DateTime now)
        {
            if (line.StartsWith(":", StringComparison.InvariantCulture) || line.StartsWith("#", StringComparison.InvariantCulture))
            {
            }
            else
            {
                // A space goes before every minus sign, so values that run into each other split
                // apart. For example, '2.33-1.00' becomes '2.33 -1.00', which lets the line reach
                // the expected token count.
                line = line.Replace("-", " -");
                line = line.Trim();

                // Lines under 79 characters are dropped before Substring and token indexing run on
                // them.
                if (line.Length < 79) // Line length causes Exception
                {
                    return;
                }

                string[] tokens = line.Split(ASolarProcess.CharSepSpace, StringSplitOptions.RemoveEmptyEntries);

                // Any other token count is treated as a line without the expected layout and
                // ignored without logging.
                if (tokens.Length == 30)
                {
                    DateTime date;
                    // The date comes from fixed columns, e.g. '2023 07 13', not from the tokens.
                    var dateStr = line.Substring(0, 10);

                    var res = DateTime.TryParseExact(dateStr, "yyyy MM dd", new CultureInfo("en-US"), DateTimeStyles.None, out date);

                    if (res)
                    {
                        var earliest = now - TimeSpan.FromDays(7);

                        // The lower bound is inclusive here, unlike the strict > used by the JSON
                        // readers.
                        if (date >= earliest)
                        {
                            // Tokens 22 to 29 are read as the day's eight 3-hour slots, in order.
                            for (int i = 0; i < 8; i++)
                            {
                                string kp = tokens[i + 22];

                                // The first -1.00 ends the day: later slots on the line are not
                                // read, even if they hold values.
                                if (kp != "-1.00") // data is missing for some part of this time range.
                                {
                                    float kpAt;
                                    var p = float.TryParse(kp, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out kpAt);

                                    if (p)
                                    {
                                        // Slot i ends (i+1)*3 hours after the date's midnight, so
                                        // i=0 gives 03:00 and i=7 gives midnight of the next day.
                                        var predictedDate = date + TimeSpan.FromHours((i + 1) * 3); // This is the end of the time period

                                        this.KpValues.Add(predictedDate, kpAt);
                                        // This is overwritten on every slot, so it ends as the
                                        // last slot added from the last line parsed.
                                        this.CurrentValueDate = predictedDate;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        this.Model.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Model.Main.AddDebug(DateTime.UtcNow + ": Error parsing Kp date: " + line);
                        }));
                    }
                }
            }
        }

        public override DateTime NextProcessTime()
        {
            DateTime nextTimeToProcess;

            if (this.CurrentValueDate != null && !this.HadError)
            {
                // Example: a last slot ending at 12:00 schedules 15:36 plus Dither seconds, since
                // 3.6 hours is 3 h 36 min.
                nextTimeToProcess = this.CurrentValueDate.Value + TimeSpan.FromHours(3.6) + TimeSpan.FromSeconds(this.Dither);
            }
            else
            {
                nextTimeToProcess = this.LastProcessed.Value + TimeSpan.FromMinutes(5);
            }

            return nextTimeToProcess;
        }

        public override void SetValue(DateTime now)
        {
            var earliest = now - TimeSpan.FromDays(7);

            this.KpValues.Trim(earliest);

            if (this.KpValues.Tail != null)
            {
                this.Model.Dispatcher.Invoke(new Action(() =>
                {
                    // Unlike the other readers, CurrentValue and CurrentValueDate are assigned
                    // inside the dispatcher call.
                    this.CurrentValue = this.KpValues.Tail.Value;
                    this.CurrentValueDate = this.KpValues.Tail.Key;

                    this.Indicator.Value = this.CurrentValue;

                    this.Model.Main.KpGauge.ToolTip = string.Format("Kp as of {0:d-MMM-yy HH:mmZ} = {1:0.0}", this.CurrentValueDate, this.CurrentValue);

                    this.Model.Main.KpSpark.MaxXValue = now.Ticks;
                    this.Model.Main.KpSpark.MinXValue = earliest.Ticks;

                    this.Model.Main.KpSpark.ItemsSource = null;
                    this.Model.Main.KpSpark.ItemsSource = this.KpValues;

                    string info1, info2;

                    // Bands include their upper edge: 2.0 is quiet, 4.33 falls in the G1 band
                    // (over 4, up to 5), and anything above 8 is G5.
                    if (this.CurrentValue <= 2)
                    {
                        info1 = "No geomag impact on HF";
                        info2 = "Noise S0–S2 below 10 MHz";
                    }
                    else if (this.CurrentValue <= 4)
                    {
                        info1 = "Minor HF fade high lats";
                        info2 = "Noise S2–S3 below 10 MHz";
                    }
                    else if (this.CurrentValue <= 5)
                    {
                        info1 = "G1 storm; HF fade higher lats";
                        info2 = "Noise S4–S6 below 10 MHz";
                    }
                    else if (this.CurrentValue <= 6)
                    {
                        info1 = "G2 storm; HF fade higher lats";
                        info2 = "Noise S6–S9 below 10 MHz";
                    }
                    else if (this.CurrentValue <= 7)
                    {
                        info1 = "G3 storm; HF intermittent";
                        info2 = "Noise S9–S20 below 10 MHz";
                    }
                    else if (this.CurrentValue <= 8)
                    {
                        info1 = "G4 storm; HF sporadic";
                        info2 = "Noise S20–S30";
                    }
                    else
                    {
                        info1 = "G5 storm; HF impossible";
                        info2 = "Noise S30+";
                    }

                    this.Model.Main.KpInfo1.Text = info1;
                    this.Model.Main.KpInfo2.Text = info2;
                }));
            }
        }
    }
}
