/*
 * Reads a spot file line by line on a worker thread, sends each parsed line either straight onto
 * the map or into the work queue, and reports progress to dialog controls. The constructor stores
 * the controls and disables the start button. Work then picks a parser by FileType: plain callsign
 * lists become map spots at once, while archive and contest-log lines become ImportSpot requests
 * on WorkItemQueue. Inside Work, control updates go through Model.Dispatcher.Invoke. After the
 * loop it queues a closing marker, waits for the queue to empty, restores the default queue limit
 * and re-enables the controls.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace ViewProp
    {
    public class FileReader : WorkerThread
        {
        /// <summary>
        /// Field separator for the comma-separated archive format.
        /// </summary>
        private static char[] CharSep = { ',' };

        /// <summary>
        /// Work sets this when Load.IsAnimate is on at the start of a read, and never clears it.
        /// </summary>
        public volatile static bool IsAnimateNow;
        /// <summary>
        /// Tested before each line is read, so a set flag ends the loop after the current line.
        /// Work clears it on entry, and the completion handler clears it again after showing
        /// Cancelled.
        /// </summary>
        public volatile static bool IsCancel;

        FileStream FileStream { get; set; }
        Button StartButton { get; set; }
        Button CancelButton { get; set; }
        ProgressBar Progress { get; set; }
        FileType FileType { get; set; }
        TextBlock StatusText { get; set; }
        Button DismissButton { get; set; }
        const int BATCHSIZE = 10;

        /// <summary>
        /// Cabrillo fields are split on any run of spaces or tabs, and the empty entries are
        /// dropped.
        /// </summary>
        static char[] CharSepSpace = { ' ', '\t' };

        /// <summary>
        /// Work re-enables the start button, together with the main window's start button, when it
        /// finishes.
        /// </summary>
        public FileReader(Model model, WorkItemQueue workItemQueue, FileStream fileStream, FileType fileType, Button startButton, ProgressBar progress, Button cancelButton, TextBlock statusText, Button dismissButton)
            : base(model, workItemQueue, "FileReader")
            {
            StartButton = startButton;
            Progress = progress;
            StartButton.IsEnabled = false;
            FileStream = fileStream;
            FileType = fileType;
            CancelButton = cancelButton;
            StatusText = statusText;
            DismissButton = dismissButton;
            }

        protected override void Work()
            {
            // Spots from a callsign-only file all go into the layer looked up for 14000.0, which
            // matches the fixed "14000" frequency string given to each such spot.
            SpotsLayer spotsLayer = SpotsLayer.Lookup(14000.0);
            // mapTime marks the last progress push. timeProcessed is the time passed to
            // SpotsLayer.Update: for callsign lists it stays at the start time, and for the other
            // formats it follows each parsed spot's UTC.
            DateTime now = DateTime.UtcNow;
            DateTime mapTime = now;
            DateTime timeProcessed = now;
            TimeSpan mapInterval = TimeSpan.FromSeconds(2.0);
            // total, lineCount and count all grow with every non-empty line. Only count is zeroed
            // at each progress push, and it is tested again after the loop.
            int total = 0;
            // Stays true until the first non-empty line has been handled, which lets the archive
            // parser skip its header row.
            bool first = true;
            int count = 0;
            int lineCount = 0;
            IsCancel =  false;
            Map.ClockFixedMode(true);

            if (Load.IsAnimate)
                IsAnimateNow = true;

            try
                {
                using (FileStream)
                    {
                    // Captured once as a double so that the progress percentage below is computed
                    // in floating point.
                    double length = FileStream.Length;

                    using (StreamReader reader = new StreamReader(FileStream))
                        {
                        // reset just to make sure
                        WorkItemQueue.ResetMaxQueueLength(1);

                        // The loop stops at end of file, or at the first line read after IsCancel
                        // is set.
                        for (String line = reader.ReadLine(); line != null && !IsCancel; line = reader.ReadLine())
                            {
                            now = DateTime.UtcNow;

                            try
                                {
                                // Lines that are empty after trimming are not counted and do not
                                // trigger a progress push.
                                line = line.Trim();

                                if (line.Length > 0)
                                    {
                                    total++;
                                    lineCount++;
                                    count++;

                                    Spot spot = null;

                                    switch (FileType)
                                        {
                                        case FileType.JustCalls:
                                            {
                                            // The whole line is used as the callsign and is also
                                            // passed as the third argument; the frequency is fixed
                                            // at "14000".
                                            spot = new Spot(line, "14000", line);
                                            spot.IsMap = true;

                                            // A null DX prefix means the call was not resolved.
                                            // The error goes to the spot text, and continue skips
                                            // both the progress check and the clearing of first
                                            // for this line, although the counters have already
                                            // been raised.
                                            if (spot.DX.Prefix == null)
                                                {
                                                Model.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                    Model.Main.AddSpotText("Error parsing call: " + spot.DX.Callsign);
                                                    }));
                                                continue;
                                                }
                                            else
                                                {
                                                spot.DX.FillIn(Model, false);

                                                Spot newSpot;
                                                bool isNew = spotsLayer.AddSpot(spot, out newSpot);

                                                // SpotCollection is read under SpotLock by
                                                // Model.MapMouseMoved, so additions take the write
                                                // lock. Invoke also runs the change on the UI
                                                // thread.
                                                Model.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                    Model.SpotLock.EnterWriteLock();
                                                    try
                                                        {
                                                        Model.SpotCollection.Add(spot);
                                                        }
                                                    finally
                                                        {
                                                        Model.SpotLock.ExitWriteLock();
                                                        }
                                                    }));
                                                }

                                            break;
                                            }

                                        case FileType.RbnArchive:
                                            {
                                            // The first non-empty line of an archive is its
                                            // header. break leaves the switch but still reaches
                                            // the progress check and the clearing of first.
                                            if (first)
                                                break; // skip header

                                            try
                                                {
                                                String[] items = line.Split(CharSep);

                                                // Rows with fewer than 11 fields are skipped; this
                                                // guarantees that indexes 0 through 10 below exist.
                                                if (items.Length < 11)
                                                    break;

                                                // Field 0, field 3 and field 5 are passed to the
                                                // Spot constructor in that order.
                                                spot = new Spot(items[0], items[3], items[5]);

                                                // Type selection, traced: an empty field 8 gives
                                                // "HR". With more than 12 fields, field 12 is used,
                                                // unless field 8 is "NCDXF B" (giving "NCDXF") or
                                                // "BEACON" (kept as it is). With 11 or 12 fields,
                                                // "CQ" becomes "CW" and any other mode is used
                                                // unchanged.
                                                if (String.IsNullOrEmpty(items[8]))
                                                    spot.Type = "HR";
                                                else
                                                    {
                                                    String modeString = items[8];
                                                    if (items.Length > 12)
                                                        {
                                                        String typeString = items[12];

                                                        if (modeString == "NCDXF B")
                                                            typeString = "NCDXF";

                                                        if (modeString == "BEACON")
                                                            typeString = modeString;

                                                        spot.Type = typeString;
                                                        }
                                                    else
                                                        spot.Type = modeString == "CQ" ? "CW" : modeString;
                                                    }

                                                // A blank or non-numeric dB field throws, and the
                                                // catch below turns that into a silent skip of the
                                                // row.
                                                spot.dB = Convert.ToInt16(items[9], CultureInfo.InvariantCulture);

                                                DateTime utc;
                                                // Rows whose time field does not match this exact
                                                // pattern are skipped before anything is queued.
                                                bool gotTime = DateTime.TryParseExact(items[10], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out utc);

                                                if (gotTime)
                                                    spot.UTC = utc;
                                                else
                                                    break;

                                                // Field 11 exists only when there are 12 or more
                                                // fields; rows with exactly 11 fields get a WPM of
                                                // 1.
                                                if (items.Length > 11)
                                                    spot.WPM = Convert.ToInt16(items[11], CultureInfo.InvariantCulture);
                                                else
                                                    spot.WPM = 1;

                                                timeProcessed = spot.UTC;

                                                RequestInfo importRequest = new RequestInfo(ActionType.ImportSpot, line, spot);
                                                // The parsed spot is not added to the map here. It
                                                // is handed to WorkItemQueue as an ImportSpot
                                                // request, together with the raw line.
                                                WorkItemQueue.QueueRequest(importRequest, BATCHSIZE, -1);
                                                }
                                            catch (Exception)
                                                {
                                                // Any parse failure in the row drops it quietly,
                                                // unlike the outer catch, which shows a message box.
                                                break;
                                                }
                                            break;
                                            }

                                        case FileType.Cabrillo:
                                            {
                                            // Only QSO: records are parsed. Header and other tag
                                            // lines pass through untouched but still count as
                                            // processed lines.
                                            if (line.StartsWith("QSO:", StringComparison.InvariantCulture))
                                                {
                                                try
                                                    {
                                                    // Token 0 is "QSO:", followed by frequency, mode,
                                                    // date and time; the call is in token 5.
                                                    String[] items = line.Split(CharSepSpace, StringSplitOptions.RemoveEmptyEntries);

                                                    String freq = items[1];
                                                    String call = items[5];
                                                    // A line of exactly 13 tokens takes its time string
                                                    // from token 9; a line of any other length uses
                                                    // token 8.
                                                    String time = items.Length == 13 ? items[9] : items[8];

                                                    spot = new Spot(call, freq, time);

                                                    // When the frequency token ends in "G", spot.Freq is
                                                    // multiplied by 1E6 after the Spot is built.
                                                    bool dohz = freq.EndsWith("G");
                                                    if (dohz)
                                                        freq = freq.Replace("G", string.Empty);

                                                    if (dohz)
                                                        spot.Freq *= 1E6f;

                                                    // Cabrillo mode codes map PH to SSB, CW to CW and RY
                                                    // to RTTY; every other code becomes OTHER.
                                                    String modeString = items[2];
                                                    if (modeString == "PH")
                                                        spot.Type = "SSB";
                                                    else if (modeString == "CW")
                                                        spot.Type = "CW";
                                                    else if (modeString == "RY")
                                                        spot.Type = "RTTY";
                                                    else
                                                        spot.Type = "OTHER";

                                                    // The date and time tokens are joined, so a time
                                                    // token of "0002" parses as 00:02 on that date. A
                                                    // malformed value throws, and the catch skips the
                                                    // row.
                                                    spot.UTC = DateTime.ParseExact(items[3] + " " + items[4], "yyyy-MM-dd HHmm", CultureInfo.InvariantCulture);
                                                    timeProcessed = spot.UTC;

                                                    // No dB or WPM is set for these spots; the
                                                    // IgnoreSnrWpm flag is set instead.
                                                    spot.IgnoreSnrWpm = true;

                                                    RequestInfo importRequest = new RequestInfo(ActionType.ImportSpot, line, spot);
                                                    WorkItemQueue.QueueRequest(importRequest, BATCHSIZE, -1);
                                                    }
                                                catch (Exception)
                                                    {
                                                    break;
                                                    }
                                                }
                                            break;
                                            }
                                        }

                                    TimeSpan interval = now - mapTime;
                                    // Progress and status are pushed to the UI about every 2
                                    // seconds or 50 lines, so marshalling to the dispatcher does
                                    // not dominate the read loop.
                                    if (interval >= mapInterval || count >= 50)
                                        {
                                        // The stream position reflects what the StreamReader has
                                        // already buffered, so the percentage can run ahead of the
                                        // lines actually parsed. For example, 512,000 of 2,048,000
                                        // bytes gives 25.0.
                                        double position = FileStream.Position;
                                        double fractionDone = (position * 100.0) / length;

                                        Model.Dispatcher.Invoke(new Action(() =>
                                            {
                                            // spot belongs to the current line and is null when
                                            // that line produced no Spot; in that case only the
                                            // line count is shown.
                                            if (FileType == FileType.JustCalls || spot == null)
                                                StatusText.Text = string.Format("Processed {0} lines", lineCount);
                                            else
                                                StatusText.Text = string.Format("Processed {0} lines: {1}", lineCount, spot.UTC.ToString("HH:mm:ssZ"));

                                            Progress.Value = fractionDone;
                                          }));

                                        // Callsign-only spots are added to the layer directly, so
                                        // the map is refreshed at each progress push. Queued
                                        // formats are refreshed only after the loop.
                                        if (FileType == FileType.JustCalls)
                                            {
                                            SpotsLayer.Update(Model, timeProcessed);
                                            }

                                        mapTime = now;
                                        count = 0;
                                        }

                                    first = false;
                                    }
                                }
                            catch (Exception e)
                                {
                                // Exceptions outside the inner catches, such as those from the
                                // callsign path or the progress push, show a message box and write
                                // the line and the stack trace to the debug output. Reading then
                                // continues with the next line.
                                Model.Dispatcher.Invoke(new Action(() =>
                                    {
                                    MessageBox.Show("Error processing file: " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                    Model.Main.AddDebug((DateTime.UtcNow.ToString() + ": last line = " + line));
                                    Model.Main.AddDebug((DateTime.UtcNow.ToString() + ": filereader thread: " + e.Message + "\n" + e.StackTrace));
                                }));
                                }
                            }
                        }
                    }

                // The marker is queued after every data request for the file, with 1 as the limit
                // argument.
                if (FileType == FileType.RbnArchive || FileType == FileType.Cabrillo)
                    {
                    // closing marker
                    RequestInfo marker = new RequestInfo(ActionType.None, null);
                    WorkItemQueue.QueueRequest(marker, 1, -1);
                    }
                }
            finally
                {
                // Polls once a second until QueueCount reaches zero, so the final status waits for
                // queued requests. Because this is in finally, it also runs after a cancel or an
                // exception.
                while (WorkItemQueue.QueueCount > 0)
                    Thread.Sleep(1000);

                // Undoes the ResetMaxQueueLength(1) made before reading.
                WorkItemQueue.ResetMaxQueueLength(WorkItemQueue.DEFAULTMAXQUEUE);
                }

            // A final SpotsLayer.Update covers lines read since the last progress push. For a file
            // of under 50 lines read within 2 seconds, this is the only update.
            if (count > 0)
                SpotsLayer.Update(Model, timeProcessed);

            // On the UI thread, the start buttons are re-enabled, the cancel button is hidden, and
            // the status shows either Cancelled or Completed with a full progress bar.
            Model.Dispatcher.Invoke(new Action(() =>
                {
                StartButton.IsEnabled = true;
                CancelButton.Visibility = Visibility.Hidden;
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

                // Once the read has ended, the dismiss button is relabelled Close and its tooltip
                // is cleared.
                DismissButton.ToolTip = string.Empty;
                DismissButton.Content = "Close";
                }));
            }
        }
    }
