/*
 * Tracks X-ray flux in the 0.1-0.8nm band, detects flare events and shows them. ProcessLine stores
 * each new sample as log10 of the flux and feeds it through UpdateState, a small state machine
 * over EventTypes. That machine records the current event's header, detail, level and time.
 * SetValue then redraws the chart and sparkline and, when some sample in the batch flagged a
 * change, shows a tray balloon and info text. PreProcess clears the per-batch flags ShowBalloon
 * and GotData, so it has to run before each batch for those flags to describe that batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Windows;
using Telerik.Windows.Controls.ChartView;
using Newtonsoft.Json;

namespace ViewProp
{
  /// <summary>
  /// Implements the recurring calculation of solar forecast
  /// </summary>
  public class SolarXray : ASolarProcess
  {
    // https://www.swpc.noaa.gov/phenomena/solar-flares-radio-blackouts

    public enum EventTypes
    {
      NoEvent,
      NewFlare,
      IncreasingFlare,
      DecreasingFlare
    };

    public SortedLinkedList<DateTime, double> SolarXrayValues { get; set; }
    public XrayAxisLabelConverter Converter { get; set; }
    public EventTypes EventType { get; set; }
    public DateTime ExpireLegend { get; set; }
    public String EventHeader { get; set; }
    public String EventDetail { get; set; }
    public double EventLevel { get; set; }
    public DateTime EventDate { get; set; }
    public bool ShowBalloon { get; set; }
    public bool GotData { get; set; }
    public double EventThreshold { get; set; }
    public bool IsFirst { get; set; }
    /// <summary>
    /// Thresholds on the same log10 scale as the stored samples: R1 is 1e-5, i.e. -5, up to R5 at
    /// 2e-3, about -2.7. EventThreshold starts at R1Level, so a new flare needs flux above 1e-5.
    /// </summary>
    public readonly double R5Level = Math.Log10(2.0E-3);
    public readonly double R4Level = Math.Log10(1.0E-3);
    public readonly double R3Level = Math.Log10(1.0E-4);
    public readonly double R2Level = Math.Log10(5.0E-5);
    public readonly double R1Level = Math.Log10(1.0E-5);
    /// <summary>
    /// Chooses which of the two chart band annotations the next new flare is drawn on.
    /// </summary>
    public bool UseFirstBand { get; set; }

    public SolarXray(Uri dataUri, Telerik.Windows.Controls.Gauge.GraphicIndicator indicator, Model model) : base(dataUri, indicator, model)
    {
      SolarXrayValues = new SortedLinkedList<DateTime, double>();
      Converter = new XrayAxisLabelConverter();
      EventType = EventTypes.NoEvent;
      EventThreshold = R1Level;
      IsFirst = true;
      UseFirstBand = true;
      // Starts an hour in the past so the Normal text can be shown on the first update.
      ExpireLegend = DateTime.UtcNow - TimeSpan.FromHours(1);
    }

    public override void ProcessArchive(DateTime now)
    {
      Uri dataUri = new Uri("https://services.swpc.noaa.gov/json/goes/primary/xrays-7-day.json");

      Process(now, dataUri);
    }

    public override void PreProcess()
    {
      ShowBalloon = false;
      GotData = false;
    }

    public override void ProcessLine(string line, int lineCnt, DateTime now)
    {
      if (line.Contains("]"))
      {  
        List<SolarXrayInfo> climbale = JsonConvert.DeserializeObject<List<SolarXrayInfo>>(line);
        DateTime earliest = now - TimeSpan.FromDays(7);

        // make sure the earliest time is after what we have

        if (SolarXrayValues.Tail != null)
        {
          // Only samples after the later of now minus seven days and the newest stored time are
          // used, so each fetch of the overlapping seven-day feed passes only new samples to
          // UpdateState.
          if (SolarXrayValues.Tail.Key > earliest)
          {
            earliest = SolarXrayValues.Tail.Key;
          }
        }

        foreach (SolarXrayInfo xrayItem in climbale)
        {
          // Samples with any other energy value are ignored.
          if (xrayItem.energy == "0.1-0.8nm")
          {
            DateTime date;

            bool isOk = DateTime.TryParseExact(xrayItem.time_tag, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);
            // The trailing Z marks the time as UTC, so it is parsed to local time; ToUniversalTime
            // turns it back.
            date = date.ToUniversalTime();

            if (isOk)
            {
              if (date > earliest)
              {
                // Flux must be positive because Log10 of zero or a negative number gives no finite
                // level; e.g. flux 1e-4 is stored as -4, the R3 level.
                if (xrayItem.flux > 0)
                {
                  double level = Math.Log10(xrayItem.flux);

                  // Add returns false when that time is already held, so a replaced sample doesn't
                  // go through UpdateState again.
                  bool added = SolarXrayValues.Add(date, level);

                  if (added)
                  {
                    bool ret = UpdateState(date, level);
                    // ORed over the whole batch, so one balloon covers any number of state
                    // changes.
                    ShowBalloon |= ret;
                    GotData = true;

                    // Only the NewFlare transition draws a band, spanning 3 minutes before to 27
                    // minutes after the sample that started the flare.
                    if (EventType == EventTypes.NewFlare & ret)
                    {
                      CartesianPlotBandAnnotation anno;
                      DateTime startDate = EventDate - TimeSpan.FromMinutes(3);
                      DateTime endDate = EventDate + TimeSpan.FromMinutes(27);

                      if (UseFirstBand)
                      {
                        anno = Model.Main.XrayBand1;
                      }
                      else
                      {
                        anno = Model.Main.XrayBand2;
                      }

                      UseFirstBand = !UseFirstBand;

                      // anno and the dates are taken into locals before Invoke, because
                      // UseFirstBand has already been flipped for the next flare.
                      Model.Dispatcher.Invoke(new Action(() =>
                      {
                        anno.From = startDate;
                        anno.To = endDate;
                        anno.Visibility = Visibility.Visible;
                      }));
                    }
                  }
                }
              }
            }
            else
            {
              Model.Dispatcher.Invoke(new Action(() =>
              {
                Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": Error parsing X-ray date: " + xrayItem.time_tag);

              }));

              // An unparseable time tag is logged and stops processing of the remaining samples in
              // this line; samples already added stay.
              break;
            }
          }
        }
      }
    }

    public override DateTime NextProcessTime()
    {
      // Gives a one-minute polling interval after the last processing.
      return (DateTime)LastProcessed + TimeSpan.FromMinutes(1);
    }

    public override void SetValue(DateTime now)
    {
      // Rounds now up to the next whole hour, e.g. 14:37:12.5 gives 15:00:00, and a time exactly
      // on the hour still moves a full hour on. The seven-day window ends there, and samples older
      // than its start are trimmed.
      DateTime chartMax = now - TimeSpan.FromMinutes(now.Minute) - TimeSpan.FromSeconds(now.Second) - TimeSpan.FromMilliseconds(now.Millisecond) + TimeSpan.FromMinutes(60);   // next hour
      DateTime chartMin = chartMax - TimeSpan.FromDays(7);
      DateTime sparkMin = chartMax - TimeSpan.FromDays(7);

      SolarXrayValues.Trim(chartMin);

      // Nothing is redrawn for a batch that added no new samples.
      if (GotData)
      {
        Model.Dispatcher.Invoke(new Action(() =>
        {
          Model.Main.XraySeries.ItemsSource = null;
          Model.Main.XrayTimeAxis.Minimum = chartMin;
          Model.Main.XrayTimeAxis.Maximum = chartMax;
          Model.Main.XraySeries.ItemsSource = SolarXrayValues;

          // zoom to the last hours on first update only
          if (IsFirst)
          {
            // The zoom range is a fraction of the 168-hour axis: (168 - 6.5) / 168 ≈ 0.961. The
            // view therefore shows the axis's last 6.5 hours, between 5.5 and 6.5 hours of them
            // before now depending on the minute.
            Model.Main.XrayChart.HorizontalZoomRangeStart = (double)(7 * 24 - 6.5) / (7 * 24);
            Model.Main.XrayChart.HorizontalZoomRangeEnd = 1;
            IsFirst = false;
          }

          Model.Main.XraySpark.ItemsSource = null;
          Model.Main.XraySpark.MinXValue = sparkMin.Ticks;
          // Unlike the chart axis, the sparkline ends at now, not at the next hour.
          Model.Main.XraySpark.MaxXValue = now.Ticks;
          Model.Main.XraySpark.ItemsSource = SolarXrayValues;

          if (ShowBalloon)
          {
            BalloonNotify notify = new BalloonNotify();
            notify.HeaderText = EventHeader;
            notify.Line1Text = EventDetail;

            // EventLevel here is the level after the whole batch, so the grade can differ from the
            // sample that raised the balloon. The grade also sets how long ExpireLegend holds the
            // event text before Normal may replace it, from 5 minutes up to 4 hours.
            if (EventType == EventTypes.NewFlare || EventType == EventTypes.IncreasingFlare)
            {
              if (EventLevel >= R5Level)
              {
                notify.Line2Text = "R5 storm: HF blackout sunlit side lasting hours";
                this.ExpireLegend = now + TimeSpan.FromHours(4);
              }
              else if (EventLevel >= R4Level)
              {
                notify.Line2Text = "R4 storm: HF blackout sunlit side for 1 to 2 hrs";
                this.ExpireLegend = now + TimeSpan.FromHours(2);
              }
              else if (EventLevel >= R3Level)
              {
                notify.Line2Text = "R3 storm: HF blackout sunlit side for about 1 hr";
                this.ExpireLegend = now + TimeSpan.FromHours(1);
              }
              else if (EventLevel >= R2Level)
              {
                notify.Line2Text = "R2 storm: HF blackout sunlit side 10s of minutes";
                this.ExpireLegend = now + TimeSpan.FromMinutes(40);
              }
              else if (EventLevel >= R1Level)
              {
                notify.Line2Text = "R1 storm: Degraded HF contacts on sunlit side";
                this.ExpireLegend = now + TimeSpan.FromMinutes(15);
              }
              else
              {
                notify.Line2Text = String.Format("{0:d-MMM-yy HH:mmZ}", EventDate);
                this.ExpireLegend = now + TimeSpan.FromMinutes(5);
              }
            }
            else
            {
              notify.Line2Text = String.Format("{0:d-MMM-yy HH:mmZ}", EventDate);
              this.ExpireLegend = now + TimeSpan.FromMinutes(5);
            }

            Model.Main.XrayInfo1.Text = notify.HeaderText;
            Model.Main.XrayInfo2.Text = notify.Line2Text;

            // 20000 is the balloon's timeout in milliseconds.
            Model.Main.NotifyIcon.ShowCustomBalloon(notify, System.Windows.Controls.Primitives.PopupAnimation.Slide, 20000);
          }
          else if ((EventType == EventTypes.NoEvent) && (now > this.ExpireLegend))
          {
            // Shown only once no event is open and the last legend time has passed; until then the
            // info text keeps the last balloon's wording.
            Model.Main.XrayInfo1.Text = "Normal";
            Model.Main.XrayInfo2.Text = "Little or no impact on HF signals";
          }
        }));
      }
    }

    /// <summary>
    /// Updates the event based on the incoming level
    /// </summary>
    /// <param name="date"></param>
    /// <param name="level"></param>
    /// <returns>True if we need to display a balloon</returns>
    private bool UpdateState(DateTime date, double level)
    {
      bool ret = false;

      // Levels are compared by their converter labels, so a change that keeps the same label does
      // not count as a change for a running flare; EventLevel is converted as it stood before this
      // sample.
      string eventLevel = (string)Converter.Convert(EventLevel, null, null, null);
      string incomingLevel = (string)Converter.Convert(level, null, null, null);

      if (EventType == EventTypes.NoEvent)
      {
        // Strictly above EventThreshold, so a sample exactly at the R1 level does not start a
        // flare.
        if (level > EventThreshold)
        {
          EventLevel = level;
          EventHeader = "New X-ray Flare";
          EventDetail = String.Format("{0} Flare", incomingLevel);
          EventDate = date;
          EventType = EventTypes.NewFlare;
          ret = true;
        }
      }
      else if ((EventType == EventTypes.NewFlare ||  EventType == EventTypes.IncreasingFlare) && eventLevel != incomingLevel)
      {
        // While a flare rises, EventLevel follows each sample whose label differs from the
        // recorded one. A drop to a new label marks the peak: EventDetail names the old label
        // while EventLevel takes the lower level, so later rises are measured from there, and
        // EventDate keeps the time of the last increase.
        if (level > EventLevel)
        {
          EventHeader = "Increasing X-ray Flare";
          EventDetail = String.Format("Now {0} Flare", incomingLevel);
          EventDate = date;
          EventLevel = level;
          EventType = EventTypes.IncreasingFlare;
        }
        else
        {
          EventHeader = "Peaked X-ray Flare";
          EventDetail = String.Format("Peak {0} Flare", eventLevel);
          EventLevel = level;
          EventType = EventTypes.DecreasingFlare;
        }

        ret = true;
      }
      else if (EventType == EventTypes.DecreasingFlare)
      {
        // A flare ends only from DecreasingFlare, when the level falls below the threshold.
        // Smaller declines leave EventLevel unchanged, and a rise above it to a new label reopens
        // the flare as IncreasingFlare without drawing a new band.
        if (level < EventThreshold)
        {
          EventLevel = level;
          EventHeader = "Subsiding X-ray Flare";
          EventDetail = string.Format("Now {0} Flare", incomingLevel);
          EventDate = date;
          EventType = EventTypes.NoEvent;
          ret = true;
        }
        else if (level > EventLevel && eventLevel != incomingLevel)
        {
          EventHeader = "Increasing X-ray Flare";
          EventDetail = String.Format("Now {0} Flare", incomingLevel);
          EventDate = date;
          EventLevel = level;
          EventType = EventTypes.IncreasingFlare;
          ret = true;
        }
      }

      return ret;
    }
  }

  /// <summary>
  /// Need to encapsulate JSON data
  /// </summary>
  public class SolarXrayInfo
  {
    /// <summary>
    /// Property names match the feed's JSON keys so Json.NET fills them by name; only time_tag,
    /// flux and energy are read here.
    /// </summary>
    public string time_tag { get; set; }
    public int satellite { get; set; }
    public double flux { get; set; }
    public double observed_flux { get; set; }
    public double electron_correction { get; set; }
    public bool electron_contamination { get; set; }
    public string energy { get; set; }
  }
}
