/*
 * Annotates a spot CSV against a folder of contest logs on a worker thread. Work reads the spot
 * file line by line. When QsoLog.Lookup has nothing for a spotted call, it loads that station's
 * log from the folder. It then finds the logged QSO that best fits the spot's time and kHz, and
 * writes the spot line plus a status code and match details to an annotated CSV in the same
 * folder. The constructor disables the start button, and Work re-enables it at the end through the
 * dispatcher. The static IsCancel flag lets another thread stop the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Globalization;
using Microsoft.Win32;

namespace ViewProp
{
  public class LogReader : WorkerThread
  {
    private const int BATCHSIZE = 10;

    public static volatile bool IsAnimateNow = false;
    /// <summary>
    /// Static and volatile so the UI thread can set it while Work reads it on the worker thread; it
    /// is checked before every spot line and every log line.
    /// </summary>
    public static volatile bool IsCancel = false;

    private string FolderName { get; set; }
    private Button StartButton { get; set; }
    private Button CancelButton { get; set; }
    private ProgressBar Progress { get; set; }
    private TextBlock StatusText { get; set; }

    public LogReader(Model model, WorkItemQueue workItemQueue, string folderName, Button startButton, ProgressBar progress, Button cancelButton, TextBlock statusText) : base(model, workItemQueue, "LogReader")
    {
      this.StartButton = startButton;
      this.Progress = progress;
      // Disabled here and re-enabled only in the dispatcher call at the end of Work, so the start
      // button stays off for the whole run.
      StartButton.IsEnabled = false;

      this.FolderName = folderName;
      this.CancelButton = cancelButton;
      this.StatusText = statusText;
    }

    /// <summary>
    /// CharSep splits the spot CSV into fields, CharSepSpace splits log lines on spaces and tabs
    /// (used with RemoveEmptyEntries so runs of blanks count once), and CallCharSep splits a call
    /// at its '/' suffix.
    /// </summary>
    static char[] CharSep = { ',' };
    static char[] CharSepSpace = { ' ', '\t' };
    static char[] CallCharSep = { '/' };

    protected override void Work()
    {
      SpotsLayer layer = SpotsLayer.Lookup(14000);

      DateTime now = DateTime.UtcNow;

      DateTime lastUpdate = now;

      DateTime lastLine = now;
      TimeSpan tsUpdateInterval = TimeSpan.FromSeconds(2);
      // A QSO logged more than 120 s before a spot is passed over; QSOs are looked at up to 600 s
      // after the spot.
      TimeSpan tsMaxQsoDuration = TimeSpan.FromSeconds(120);
      TimeSpan tsMaxClock = TimeSpan.FromSeconds(600);

      Map.ClockFixedMode(true);


      int lineCount = 0;

      // Cleared at start so a cancel left over from an earlier run doesn't stop this one at once.
      IsCancel = false;
      if (Load.IsAnimate)
      {
        IsAnimateNow = true;
      }


      // Open the logs folder and load the callsigns knowns

      string[] filenames = System.IO.Directory.GetFiles(FolderName);
      // Holds file names without extension exactly as on disk, while the lookup below uses a
      // lowercased call, so only lowercase log file names can match; e.g. k1abc.log gives k1abc.
      HashSet<string> knownLogFiles = new HashSet<string>();

      foreach (string filename in filenames)
      {
        knownLogFiles.Add(Path.GetFileNameWithoutExtension(filename));
      }


      // Despite its name, this stream is the input spot file; inputFile below is the annotated
      // output. Both are in the chosen folder, beside the logs.
      using (FileStream outputFile = new FileStream(Path.Combine(FolderName, "cqww-cw-rbn-2012.csv"), FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        // Kept as a double for the percentage below; Position is read from the underlying stream,
        // which the StreamReader reads ahead in buffers, so progress moves in buffer-sized steps.
        double fileLength = outputFile.Length;

        using (FileStream inputFile = new FileStream(Path.Combine(FolderName, "cqww-cw-rbn-2012-annot.csv"), FileMode.Create, FileAccess.Write, FileShare.Read))
        {
          bool first = true;

          using (StreamReader logInput = new StreamReader(outputFile))
          {
            using (StreamWriter logOutput = new StreamWriter(inputFile))
            {

              string line;
              while ((line = logInput.ReadLine()) != null && !IsCancel)
              {
                SpotMini spot = null;

                lineCount++;

                // The first line is treated as a header and is neither parsed nor copied to the
                // output.
                if (first)
                {
                  first = false;
                }
                else
                {
                  now = DateTime.UtcNow;

                  string[] splits = line.Split(CharSep);

                  // Lines without exactly 11 comma fields are dropped and not written either, so
                  // the annotated file can have fewer rows than the input.
                  if (splits.Length != 11)
                  {
                    continue;
                  }

                  spot = new SpotMini();
                  spot.DE = splits[0];
                  spot.DX = splits[5];

                  // Field 3 is the frequency, read with the invariant culture so a '.' decimal
                  // point parses on any locale; field 9 is the SNR.
                  spot.Freq = (float) Convert.ToDouble(splits[3], CultureInfo.InvariantCulture);
                  spot.SNR = Convert.ToInt16(splits[9], CultureInfo.InvariantCulture);

                  DateTime date;

                  bool isOk = DateTime.TryParseExact(splits[10], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);

                  if (isOk)
                  {
                    // Truncates to the whole minute, e.g. 12:34:56 becomes 12:34:00, so spot times
                    // line up with log QSO times, which carry only hours and minutes.
                    spot.UTC = date - TimeSpan.FromSeconds(date.Second);
                  }
                  else
                  {
                    continue;
                  }

                  // A null result means no QsoLog is known for this call yet, so the log file is
                  // looked for on disk.
                  QsoLog qsoLog = QsoLog.Lookup(spot.DX);

                  if (qsoLog == null)
                  {
                    string name = spot.DX;

                    string[] halfs = name.Split(CallCharSep, StringSplitOptions.RemoveEmptyEntries);

                    // A numeric suffix is stripped, so K1ABC/3 looks for k1abc; a non-numeric one
                    // stays and its '/' becomes '-', so K1ABC/P looks for k1abc-p.
                    if (halfs.Length == 2)
                    {
                      if (halfs[1].Length > 0)
                      {
                        int temp;
                        isOk = Int32.TryParse(halfs[1], out temp);

                        if (isOk)
                        {
                          name = halfs[0];
                        }
                      }
                    }

                    string testCallsign = name.ToLowerInvariant().Replace('/', '-');

                    bool contains = knownLogFiles.Contains(testCallsign);

                    if (contains)
                    {
                      string path = Path.Combine(FolderName, testCallsign + ".log");

                      // Only reached when the name is in the folder listing; Callsign keeps the
                      // full spotted call, suffix and all.
                      using (FileStream logFile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                      {
                        using (StreamReader logReader = new StreamReader(logFile))
                        {
                          qsoLog = new QsoLog();
                          qsoLog.Callsign = spot.DX;

                          string logLine;
                          while ((logLine = logReader.ReadLine()) != null && !IsCancel)
                          {
                            logLine = logLine.Trim();

                            if (logLine.Length > 0)
                            {
                              SpotMini logSpot = null;

                              // QSO lines are split on whitespace: field 1 is the frequency, 3 the
                              // date, 4 the time as HHmm, 5 the logging station and 8 the station
                              // worked.
                              if (logLine.StartsWith("QSO:", StringComparison.InvariantCulture))
                              {
                                try
                                {
                                  string[] splitsQso = logLine.Split(CharSepSpace, StringSplitOptions.RemoveEmptyEntries);
                                  string freq = splitsQso[1];

                                  logSpot = new SpotMini();
                                  logSpot.DE = splitsQso[5];
                                  logSpot.DX = splitsQso[8];

                                  logSpot.Freq = (float)Convert.ToDouble(freq, CultureInfo.InvariantCulture);
                                  logSpot.UTC = DateTime.ParseExact(splitsQso[3] + " " + splitsQso[4], "yyyy-MM-dd HHmm", CultureInfo.InvariantCulture);

                                  // update our estimate of where we are

                                  lastLine = logSpot.UTC;

                                  qsoLog.Add(logSpot);
                                }
                                catch (Exception)
                                {
                                  // A QSO line that fails to split or parse ends reading of this
                                  // log; QSOs added before it are kept.
                                  break;
                                }
                              }
                              else if (logLine.StartsWith("CATEGORY-POWER:"))
                              {
                                string[] splitsQso = logLine.Split(CharSepSpace, StringSplitOptions.RemoveEmptyEntries);
                                if (splitsQso.Length > 1)
                                {
                                  qsoLog.Power = splitsQso[1];
                                }
                              }
                              else if (logLine.StartsWith("CATEGORY-OPERATOR:"))
                              {
                                string[] splitsQso = logLine.Split(CharSepSpace, StringSplitOptions.RemoveEmptyEntries);
                                if (splitsQso.Length > 1)
                                {
                                  qsoLog.Operator = splitsQso[1];
                                  // Any operator category beginning with MULTI sets IsMulti.
                                  if (qsoLog.Operator.StartsWith("MULTI"))
                                  {
                                    qsoLog.IsMulti = true;
                                  }
                                }
                              }
                            }
                          }
                        }
                      }
                    }
                    else
                    {
                      // An empty QsoLog with no entries, so this spot is written with NLF below.
                      qsoLog = new QsoLog();
                      qsoLog.Callsign = spot.DX;
                    }
                  }

                  // Every branch appends six fields, keeping all written rows the same width: a
                  // status code, then for ACT only the worked call, kHz, QSO time, power and
                  // operator.
                  if (qsoLog.Head == null) // we have no accounting of this call sign
                  {
                    logOutput.WriteLine(line + ",NLF,,,,,");
                  }
                  else if (qsoLog.Current == null) // we are at the end of the list of entries!
                  {
                    logOutput.WriteLine(line + ",PEL,,,,,");
                  }
                  else
                  {
                    // move CurrentLogEntry up to where it is first possible for us to get a match - find the respective entry

                    while (qsoLog.Current != null)
                    {
                      // Current is stored on the QsoLog and only moves forward, so this relies on
                      // spots arriving in time order: a QSO skipped for one spot is never
                      // considered for a later one. It stops at the first QSO no more than 120 s
                      // before the spot, or after it.
                      TimeSpan ts = spot.UTC - qsoLog.Current.UTC;

                      if (ts <= tsMaxQsoDuration)
                      {
                        break;
                      }
                      else
                      {
                        qsoLog.Current = qsoLog.Current.Next;
                      }
                    }

                    // Frequencies are compared as whole kHz by truncation, so a 14025.9 spot
                    // matches a 14025.1 QSO but not one at 14026.0.
                    int khz = (int)spot.Freq;
                    SpotMini bestSpot = null;

                    for (SpotMini spotMini = qsoLog.Current; spotMini != null; spotMini = spotMini.Next)
                    {
                      // A positive ts means the QSO comes after the spot; the scan ends at the
                      // first QSO 600 s or more after it.
                      TimeSpan ts = spotMini.UTC - spot.UTC;

                      if (ts < tsMaxClock)
                      {
                        int spotKHz = (int)spotMini.Freq;

                        if (spotKHz == khz)
                        {
                          // The first same-kHz QSO at or after the spot wins outright. Otherwise
                          // bestSpot holds an earlier one, replaced only by a node further before
                          // the spot. E.g. spot at 12:10 with QSOs on that kHz at 12:09 and 12:12:
                          // 12:09 is held, then 12:12 replaces it and ends the scan.
                          if (ts.TotalSeconds >= 0)
                          {
                            bestSpot = spotMini;
                            break;
                          }
                          else
                          {
                            if (bestSpot == null)
                            {
                              bestSpot = spotMini;
                            }
                            else
                            {
                              TimeSpan tsBest = bestSpot.UTC - spot.UTC;

                              if (tsBest > ts)
                              {
                                bestSpot = spotMini;
                              }
                            }
                          }
                        }
                      }
                      else
                      {
                        break;
                      }
                    }

                    if (bestSpot != null)
                    {
                      // {2:0} writes the QSO frequency with no decimals, and the QSO time is
                      // written with a literal Z.
                      logOutput.WriteLine(String.Format("{0},ACT,{1},{2:0},{3},{4},{5}", line, bestSpot.DX, bestSpot.Freq, bestSpot.UTC.ToString("HH:mm:ssZ"), qsoLog.Power, qsoLog.Operator));
                    }
                    else
                    {
                      logOutput.WriteLine(line + ",NART,,,,,");
                    }
                  }

                  TimeSpan tsElapsed = now - lastUpdate;

                  if (tsElapsed >= tsUpdateInterval)
                  {
                    // Percent of bytes consumed so far, 0 to 100, the range the progress bar is
                    // given.
                    double fractionDone = outputFile.Position * 100.0 / fileLength;

                    if (spot != null)
                    {
                      // Invoke runs the update on the UI thread and blocks this worker until it is
                      // done; with the interval check above, this happens at most once every two
                      // seconds.
                      Model.Dispatcher.Invoke(new Action(() =>
                      {
                        StatusText.Text = String.Format("Processed {0} lines: {1}", lineCount, spot.UTC.ToString("HH:mm:ssZ"));
                        Progress.Value = fractionDone;
                      }));
                    }

                    lastUpdate = now;
                  }
                }
              }
            }
          }
        }
      }

      // Runs after all files are closed, whether the loop ended at end of file or on cancel;
      // clearing IsCancel here leaves the flag off for the next run.
      Model.Dispatcher.Invoke(new Action(() =>
      {
        StartButton.IsEnabled = true;
        CancelButton.Visibility = System.Windows.Visibility.Hidden;
        MainWindow.Model.Main.StartButton.IsEnabled = true;

        if (IsCancel)
        {
          StatusText.Text = "Cancelled";
          IsCancel = false;
        }
        else
        {
          Progress.Value = 100;
          StatusText.Text = "Completed";
        }
      }));
    }
  }
}
