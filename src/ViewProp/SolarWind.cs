/*
 * Keeps up to seven days of solar wind readings and shows the latest one. ProcessArchive passes
 * the seven-day plasma feed address to the base class's Process. ProcessLine turns the JSON rows
 * into time-sorted values, and SetValue trims old ones and pushes the newest to the gauge,
 * tooltip, sparkline and two text lines on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Telerik.Windows.Controls.ChartView;

namespace ViewProp
{
  /// <summary>
  /// Implements the recurring calculation of solar wind forecast
  /// </summary>
  public class SolarWind : ASolarProcess
  {
    /// <summary>
    /// Keyed by UTC time; a row for a time already held overwrites that value instead of adding a
    /// node.
    /// </summary>
    public SortedLinkedList<DateTime, double> SolarWindValues { get; set; }

    public SolarWind(Uri dataUri, Telerik.Windows.Controls.Gauge.GraphicIndicator indicator, Model model) : base(dataUri, indicator, model)
    {
      SolarWindValues = new SortedLinkedList<DateTime, double>();
    }

    public override void ProcessArchive(DateTime now)
    {
      Uri dataUri = new Uri("https://services.swpc.noaa.gov/products/solar-wind/plasma-7-day.json");

      Process(now, dataUri);
    }

    public override void PreProcess()
    {

    }

    public override void ProcessLine(string line, int lineCnt, DateTime now)
    {
      // Only a line containing ']' is parsed, and the whole JSON array is read from that one line.
      if (line.Contains("]"))
      {
        List<List<string>> climbale = JsonConvert.DeserializeObject<List<List<string>>>(line);
        DateTime earliest = now - TimeSpan.FromDays(7);

        foreach (List<string> item in climbale)
        {
          if (!String.IsNullOrEmpty(item[0]) && !String.IsNullOrEmpty(item[2]))
          {
            // Rows whose first cell does not begin with a year digit, such as a header row, are
            // skipped; column 2 holds the value shown in km/s.
            if (item[0].StartsWith("2", StringComparison.InvariantCulture)) // we start with only the year
            {
              DateTime date;
              if (DateTime.TryParseExact(item[0], "yyyy-MM-dd HH:mm:ss.FFF", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
              {
                if (date > earliest)
                {
                  double value = Double.Parse(item[2], System.Globalization.CultureInfo.InvariantCulture);

                  SolarWindValues.Add(date, value);
                }
              }
            }
          }
        }
      }
    }

    public override DateTime NextProcessTime()
    {
      // Gives a one-minute polling interval after the last processing.
      DateTime nextTime = (DateTime)LastProcessed + TimeSpan.FromMinutes(1);

      return nextTime;
    }

    public override void SetValue(DateTime now)
    {
      DateTime earliest = now - TimeSpan.FromDays(7);

      SolarWindValues.Trim(earliest);

      if (SolarWindValues.Tail != null)
      {
        CurrentValue = SolarWindValues.Tail.Value;
        CurrentValueDate = SolarWindValues.Tail.Key;

        Model.Dispatcher.Invoke(new Action(() =>
        {
          Indicator.Value = (double)CurrentValue;

          Model.Main.SolarWindGauge.ToolTip = String.Format("Solar Wind as of {0:d-MMM-yy HH:mmZ} = {1} km/s", CurrentValueDate, CurrentValue);

          // ItemsSource is cleared before being set again because the list instance is the same
          // each time, and assigning the same reference would not make the sparkline redraw.
          Model.Main.SolarWindSpark.ItemsSource = null;
          Model.Main.SolarWindSpark.MaxXValue = (double)now.Ticks;
          Model.Main.SolarWindSpark.MinXValue = (double)earliest.Ticks;
          Model.Main.SolarWindSpark.ItemsSource = SolarWindValues;

          string info;
          string detail;

          // Bands are inclusive at the top, e.g. 550 km/s falls in the 600 band and reads S6–S9;
          // anything above 800 lands in the last band.
          if (CurrentValue <= 400)
          {
            info = "Little to no impact on HF";
            detail = "Noise S0–S3";
          }
          else if (CurrentValue <= 500)
          {
            info = "HF fade higher latitudes";
            detail = "Noise S4–S6";
          }
          else if (CurrentValue <= 600)
          {
            info = "HF fade higher latitudes";
            detail = "Noise S6–S9";
          }
          else if (CurrentValue <= 700)
          {
            info = "HF intermittent";
            detail = "Noise S9–S20";
          }
          else if (CurrentValue <= 800)
          {
            info = "HF sporadic";
            detail = "Noise S20–S30";
          }
          else
          {
            info = "HF impossible";
            detail = "Noise S30+";
          }

          Model.Main.SolarWindInfo1.Text = info;
          Model.Main.SolarWindInfo2.Text = detail;

        }));
      }
    }
  }
}
