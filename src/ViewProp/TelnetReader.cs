using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using ViewProp.Properties;

namespace ViewProp
{
    /// <summary>
    /// Runs on its own thread: it connects to a telnet host, answers a login prompt with the user's
    /// callsign, sends two SET commands, then queues every received line as a Spot request. Any
    /// closed connection, timeout or exception is logged and followed by a 30-second wait and a new
    /// attempt, until Stop sets ExitFlag. All logging goes through the UI dispatcher.
    /// </summary>
    public class TelnetReader : WorkerThread
    {
        public string HostName { get; set; }
        public int PortNumber { get; set; }

        public TelnetReader(Model model, string hostName, int portNumber, WorkItemQueue workItemQueue)
            : base(model, workItemQueue, "TelnetReader:" + hostName)
        {
            HostName = hostName;
            PortNumber = portNumber;
        }

        protected override void Work()
        {
            // Declared outside the try so the client can be closed after any exception.
            TcpClient client = null;

            while (!ExitFlag) {
                try {
                    Model.Dispatcher.Invoke(new Action(() => {
                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": Opening connection to " + HostName + ":" + PortNumber.ToString());
                    }));
                    client = new TcpClient(HostName, PortNumber);
                    NetworkStream stream = client.GetStream();
                    // A silent minute during login makes Read throw an IOException, which ends
                    // this attempt and leads to a reconnect.
                    client.ReceiveTimeout = 60000;  // 60 seconds
                    var buffer = new Byte[1024];
                    bool loggedIn = false;
                    bool connectionClosed = false;
                    Model.Dispatcher.Invoke(new Action(() => {
                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": Successfully connected to " + HostName + ":" + PortNumber.ToString());
                    }));

                    while (!ExitFlag) {
                        // A zero-byte read means the server closed the connection, and the else
                        // branch handles it.
                        var numBytesRead = stream.Read(buffer, 0, buffer.Length);
                        var data = Encoding.ASCII.GetString(buffer, 0, numBytesRead);
                        if (numBytesRead > 0 && client.Connected) {
                            if (Settings.Default.ShowSpots) {
                                Model.Dispatcher.Invoke(new Action(() => {
                                    Model.Main.AddSpotText(data);
                                }));
                            }
                            // Lower-casing makes the prompt checks case-insensitive.
                            data = data.ToLowerInvariant();
                            // A login prompt gets the callsign followed by CR LF, once only, and
                            // the first phase ends.
                            if ((data.Contains("callsign:") || data.Contains("login:") || data.Contains("call:")) && !loggedIn)
                            {
                                // New log-on
                                byte[] outbytes = Encoding.ASCII.GetBytes(Settings.Default.UserCallsign + "\r\n");
                                stream.Write(outbytes, 0, outbytes.Length);
                                stream.Flush();
                                loggedIn = true;
                                break;
                            }
                            else if (data.Contains("dx de ") || data.Contains("sett: ")) {
                                loggedIn = true;
                                break;
                            }
                        }
                        else {
                            Model.Dispatcher.Invoke(new Action(() => {
                                Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": " + this.HostName + " connection closed");
                            }));
                            connectionClosed = true;
                            break;
                        }
                    }

                    if (!connectionClosed && !ExitFlag && client.Connected) {
                        // Sent only if the first phase ended without a close or a stop.
                        byte[] outbytes = Encoding.ASCII.GetBytes("SET/USSTATE\n");
                        stream.Write(outbytes, 0, outbytes.Length);
                        outbytes = Encoding.ASCII.GetBytes("SET/DX EXTENSION STATE\n");
                        stream.Write(outbytes, 0, outbytes.Length);
                        stream.Flush();
                    }

                    if (!connectionClosed) {
                        // Disposing the reader also closes the network stream when this loop ends.
                        using (var reader = new StreamReader(stream)) {
                            while (client.Connected && !ExitFlag) {
                                // After login a quiet link may last up to ten minutes before the
                                // read times out.
                                client.ReceiveTimeout = 600000;  // 600 seconds
                                string telnetLine = reader.ReadLine();
                                if (telnetLine != null) {
                                    var reqInfo = new RequestInfo(ActionType.Spot, telnetLine);
                                    // A batch size of 1 makes each line its own work item at once.
                                    // If the queue stays full for a second, the line is logged as
                                    // an enqueue error and not queued.
                                    WorkItemQueue.QueueRequest(reqInfo, 1, 1000);
                                    if (MainWindow.IsPaused) {
                                        // For the default queue of 5000 items, pause is released
                                        // above 4000 queued items, so a paused display does not
                                        // let the queue fill.
                                        double lowWaterMark = WorkItemQueue.MaxQueueLength * 0.8;
                                        if (WorkItemQueue.QueueCount > lowWaterMark && MainWindow.IsPaused) {
                                            MainWindow.IsPaused = false;
                                            // Another reader or the Pause button may have
                                            // released it already; the opacity records the lock.
                                            Model.Dispatcher.Invoke(new Action(() => {
                                                // Monitor.Exit must run on the thread that took the
                                                // lock, which is why the release runs through the UI
                                                // dispatcher.
                                                if (Model.Main.PauseButton.Opacity == 0.5) {
                                                    System.Threading.Monitor.Exit(Consumer.PauseObj);
                                                    Model.Main.PauseButton.Opacity = 1.0;
                                                }
                                            }));
                                        }
                                    }
                                }
                                else {
                                    Model.Dispatcher.Invoke(new Action(() => {
                                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": " + this.HostName + " connection closed unexpectedly");
                                    }));
                                    break;
                                }
                            }
                        }
                    }
                }

                catch (SocketException e) {
                    Model.Dispatcher.Invoke(new Action(() => {
                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": " + this.HostName + " network error: " + e.Message);
                    }));
                }

                catch (IOException) {
                    Model.Dispatcher.Invoke(new Action(() => {
                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": " + this.HostName + " no data received. Closing connection.");
                    }));
                }

                catch (Exception e) {
                    Model.Dispatcher.Invoke(new Action(() => {
                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": " + this.HostName + " exception: " + e.Message + "\n" + e.StackTrace);
                    }));
                }

                // Each attempt's connection is closed before the next one is opened.
                if (client != null) {
                    client.Close();
                }

                if (!ExitFlag) {
                    Model.Dispatcher.Invoke(new Action(() => {
                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": " + this.HostName + " waiting 30 sec before reconnect....");
                    }));
                    // Stop takes effect only between steps: a blocking read or this sleep finishes
                    // first.
                    System.Threading.Thread.Sleep(30000);
                }
            }
            Model.Dispatcher.Invoke(new Action(() => {
                Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": " + this.HostName + " worker thread exiting.");
            }));
        }
    }
}
