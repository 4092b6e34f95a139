/*
 * Polls a web query service on its own worker thread and turns each returned reception report into
 * a spot queued for the rest of the program. Work loops until ExitFlag is set. When the setting
 * allows it, each pass builds a URL, loads the XML reply and keeps the reply's last sequence
 * number for the next request. It then checks and converts each report, fills a Spot and a
 * cluster-style text line, and queues it on WorkItemQueue. Exceptions are logged on the UI
 * dispatcher, and each pass ends with a sleep of at least 45 seconds.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Xml;
using System.Globalization;
using Telerik.Windows.Controls;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace ViewProp
{
    public class PskReporter : WorkerThread
    {
        /// <summary>
        /// Base query string; Work appends a lastseqno parameter to it on every poll after the
        /// first.
        /// </summary>
        public string BaseUrl = "http://retrieve.pskreporter.info/query?rronly=1&nolocator=1";

        public PskReporter(Model model, WorkItemQueue workItemQueue) : base(model, workItemQueue, "PskReporter")
        {
        }

        /// <summary>
        /// Runs on the worker thread; each caught exception is logged and the loop goes on, so a
        /// failed poll does not end the thread.
        /// </summary>
        protected override void Work()
        {
            // Unix epoch, used to turn flowStartSeconds into a DateTime; for example 90 gives
            // 00:01:30 on that day.
            DateTime Epoch = new DateTime(1970, 1, 1);
            string lastSequenceNumber = String.Empty;
            bool first = true;

            while (!ExitFlag)
            {
                DateTime startTime = DateTime.UtcNow;

                try
                {
                    if (Properties.Settings.Default.PskReporterEnabled)
                    {
                        int spots = 0;

                        string url;
                        // The first request carries no sequence number. first is cleared before
                        // the request is sent, so after a failed first poll the next one still
                        // adds lastseqno with whatever lastSequenceNumber holds.
                        if (first)
                        {
                            url = BaseUrl;
                            first = false;
                        }
                        else
                        {
                            url = BaseUrl + "&lastseqno=" + lastSequenceNumber;
                        }

                        WebRequest request = WebRequest.Create(url);
                        WebResponse response = request.GetResponse();

                        using (Stream stream = response.GetResponseStream())
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            // With no resolver the loader fetches no external DTDs or entities
                            // named in the reply.
                            xmlDoc.XmlResolver = null;
                            xmlDoc.Load(stream);

                            XmlNode root = xmlDoc.DocumentElement;

                            // The sequence number is stored before any report is processed, so it
                            // advances even if a later report throws and the rest of this reply is
                            // skipped.
                            XmlNode lastSequenceNumberNode = root.SelectSingleNode("//receptionReports/lastSequenceNumber");

                            if (lastSequenceNumberNode != null)
                            {
                                XmlAttribute lastSequenceNumberAttribute = lastSequenceNumberNode.Attributes["value"];

                                if (lastSequenceNumberAttribute != null)
                                {
                                    lastSequenceNumber = lastSequenceNumberAttribute.Value;
                                }
                            }

                            XmlNodeList xmlNodeList = root.SelectNodes("//receptionReports/receptionReport");
                            if (xmlNodeList != null)
                            {
                                foreach (XmlNode xmlNode in xmlNodeList)
                                {
                                    spots++;
                                    // Attr yields null for a missing attribute, which the check
                                    // below treats like an empty value.
                                    string receiver_callsign = Attr(xmlNode, "receiverCallsign");
                                    string sender_callsign = Attr(xmlNode, "senderCallsign");
                                    string frequency = Attr(xmlNode, "frequency");
                                    string receiverLocator = Attr(xmlNode, "receiverLocator");
                                    string senderLocator = Attr(xmlNode, "senderLocator");
                                    string mode = Attr(xmlNode, "mode");
                                    string sNR = Attr(xmlNode, "sNR");
                                    string flowStartSeconds = Attr(xmlNode, "flowStartSeconds");

                                    // Reports lacking a callsign, frequency, time or mode, or
                                    // where a station reports itself, are skipped; locators and
                                    // SNR are optional.
                                    if (string.IsNullOrEmpty(receiver_callsign) || string.IsNullOrEmpty(sender_callsign) ||
                                        receiver_callsign == sender_callsign || string.IsNullOrEmpty(frequency) ||
                                        string.IsNullOrEmpty(flowStartSeconds) || string.IsNullOrEmpty(mode))
                                    {
                                        continue;
                                    }

                                    // The frequency is parsed with invariant culture and divided
                                    // by 1000, so 14074000 becomes 14074 and reaches Spot as the
                                    // text "14074"; non-numeric text throws FormatException, which
                                    // ends processing of this reply.
                                    float freqFloat = (float)Convert.ToDouble(frequency, CultureInfo.InvariantCulture);
                                    freqFloat /= 1000.0f;
                                    Spot spot = new Spot(receiver_callsign, freqFloat.ToString(CultureInfo.InvariantCulture), sender_callsign);

                                    //ignore LF spots because the data are not trusted
                                    if (spot.Freq < 100.0f)
                                    {
                                        continue;
                                    }

                                    // Locators of four or more characters are cut to six when at
                                    // least six are present, otherwise to four: FN31pr12 gives
                                    // FN31PR and FN31p gives FN31.
                                    if (!String.IsNullOrEmpty(receiverLocator) && (receiverLocator.Length >= 4))
                                    {
                                        string grid = receiverLocator.Substring(0, (receiverLocator.Length >= 6) ? 6 : 4);
                                        // The report's grid is written only when the Spot has no
                                        // grid and its Geoloc is empty, none, state or dxcc; any
                                        // other Geoloc keeps the location Spot already holds.
                                        if (string.IsNullOrEmpty(spot.DE.Grid) && (string.IsNullOrEmpty(spot.DE.Geoloc) || spot.DE.Geoloc == "none" || spot.DE.Geoloc == "state" || spot.DE.Geoloc == "dxcc"))
                                        {
                                            spot.DE.Grid = grid.ToUpper(CultureInfo.InvariantCulture);
                                        }
                                    }

                                    if (!String.IsNullOrEmpty(senderLocator) && (senderLocator.Length >= 4))
                                    {
                                        string grid = senderLocator.Substring(0, (senderLocator.Length >= 6) ? 6 : 4);
                                        if (string.IsNullOrEmpty(spot.DX.Grid) && (string.IsNullOrEmpty(spot.DX.Geoloc) || spot.DX.Geoloc == "none" || spot.DX.Geoloc == "state" || spot.DX.Geoloc == "dxcc"))
                                        {
                                            spot.DX.Grid = grid.ToUpper(CultureInfo.InvariantCulture);
                                        }
                                    }

                                    spot.Type = mode.ToUpper(CultureInfo.InvariantCulture);

                                    if (!String.IsNullOrEmpty(sNR))
                                    {
                                        short tmp;
                                        if (Int16.TryParse(sNR, out tmp))
                                        {
                                            // SNR is kept only when it parses as a 16-bit integer
                                            // with magnitude below 1000; otherwise spot.dB keeps
                                            // whatever Spot set.
                                            if (Math.Abs(tmp) < 1000)
                                            {
                                                spot.dB = tmp;
                                            }
                                        }
                                    }

                                    // flowStartSeconds is whole seconds since 1970;
                                    // Convert.ToInt64 uses the current culture and throws
                                    // FormatException on non-numeric text.
                                    long epoch = Convert.ToInt64(flowStartSeconds);
                                    TimeSpan ts = TimeSpan.FromSeconds(epoch);
                                    spot.UTC = Epoch + ts;

                                    RequestInfo request_info = new RequestInfo(ActionType.DirectSpot, null, spot);
                                    // Builds a fixed-width cluster-style line: DE callsign plus
                                    // colon padded to 10, frequency right-aligned in 8, DX call in
                                    // 14, mode in 5, dB in 2, time as HH:mm:ss followed by Z, and
                                    // the DE grid in 6.
                                    request_info.Line = String.Format("DX de {0,-10} {1,8} {2,-14} {3,-5} {4,2} dB {5,4}Z {6,-6} PSK-R",
                                        spot.DE.Callsign + ":", spot.Freq, spot.DX.Callsign, spot.Type,
                                        spot.dB, spot.UTC.ToString("HH:mm:ss"), spot.DE.Grid);

                                    WorkItemQueue.QueueRequest(request_info, 1, 1000);
                                }
                            }
                        }
                    }
                }
                catch (System.Net.Sockets.SocketException exception)
                {
                    // Invoke runs the log call on the UI dispatcher and blocks this thread until
                    // it finishes.
                    Model.Dispatcher.Invoke(new Action(() =>
                    {
                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": PSK Reporter network error: " + exception.Message + "\n");
                    }));
                }
                catch (System.FormatException exception)
                {
                    Model.Dispatcher.Invoke(new Action(() =>
                    {
                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": PSK Reporter number format error: " + exception.Message + "\n");
                    }));
                }
                catch (Exception exception)
                {
                    Model.Dispatcher.Invoke(new Action(() =>
                    {
                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": PSK Reporter exception: " + exception.Message + "\n" + exception.StackTrace);
                    }));
                }

                // Subtracts the fetch time from the configured interval so polls start at a
                // steady rate, but never sleeps less than 45 s between polls, failed ones too.
                TimeSpan fetchTime = DateTime.UtcNow - startTime;
                TimeSpan interval = TimeSpan.FromSeconds(Properties.Settings.Default.PskReporterInterval) - fetchTime;
                // Example: a 300 s interval and a 2 s fetch sleep 298000 ms, while a 30 s interval
                // still sleeps 45000 ms. The sleep also happens when polling is disabled.
                int sleepTime = (int)interval.TotalMilliseconds;
                if (sleepTime < 45000)
                {
                    sleepTime = 45000;
                }
                Thread.Sleep(sleepTime);
            }
        }

        /// <summary>
        /// Returns the named attribute's value, or null when the report has no such attribute.
        /// </summary>
        String Attr(XmlNode report, string attrName)
        {
            XmlAttribute attr = report.Attributes[attrName];
            return (attr == null) ? null : attr.Value;
        }
    }
}
