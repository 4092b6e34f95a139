using System;
using System.IO;
using System.Xml;
using System.Windows;

namespace ViewProp
{
    /// <summary>
    /// Static helper around the qrz.com XML service: holds the session key, serves callsign answers
    /// from a per-letter file cache and refreshes them over the network when stale.
    /// </summary>
    public class Qrz
    {
        /// <summary>
        /// Null means no live session; LookupCall logs in again whenever it finds this null, and
        /// dead-session errors reset it.
        /// </summary>
        public static string SessionKey { get; set; }

        /// <summary>
        /// Read once when the type loads, so a changed MaxQrzCacheAgeDays setting only takes effect
        /// after restart. Example: 7 days gives 1440 * 7 = 10080 minutes.
        /// </summary>
        public static TimeSpan MaxQrzCacheAge = TimeSpan.FromMinutes(1440 * Properties.Settings.Default.MaxQrzCacheAgeDays);

        public static string XmlCachePath { get; set; }

        /// <summary>
        /// Separators that split compound calls such as W3ABC/MM or VY2ID/W3ABC into their
        /// components.
        /// </summary>
        public static char[] CallSeps = new char[] { '/', '\\', '.' };

        private static string Index = "ENCRYPTION_KEY_PLACEHOLDER";
        private static string Link = "qrz.com";

        public Qrz()
        {
        }

        /// <summary>
        /// Stored setting is the encrypted Base64 form; an empty setting reads back as an empty
        /// password rather than being decrypted.
        /// </summary>
        public static string Pass
        {
            get
            {
                return string.IsNullOrEmpty(Properties.Settings.Default.QrzPassword) ? "" :
                    Encryption.DecryptFromBase64ToString(Properties.Settings.Default.QrzPassword, Index, 128, Link);
            }
            set
            {
                // Changing the password drops the session so the next lookup logs in with the new
                // credentials.
                Properties.Settings.Default.QrzPassword = Encryption.EncryptToBase64(value, Index, 128, Link);
                SessionKey = null;
            }
        }

        /// <summary>
        /// Only computes the cache path; the folders themselves are made by CreateXmlCacheFolders.
        /// </summary>
        static Qrz()
        {
            // Construct path to the XML cache folder in the user's application data.
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            appData = Path.Combine(appData, Properties.Settings.Default.AppName);
            XmlCachePath = Path.Combine(appData, Properties.Settings.Default.XmlCacheFolder);
        }

        /// <summary>
        /// Create application data and XML cache folders, if needed
        /// </summary>
        /// <param name="model"></param>
        public static void CreateXmlCacheFolders(Model model)
        {
            try
            {
                // Create application data folder if it doesn't already exist:
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                appData = Path.Combine(appData, Properties.Settings.Default.AppName);
                if (!Directory.Exists(appData))
                {
                    Directory.CreateDirectory(appData);
                }

                // Create XML cache directory if it doesn't already exist:
                string qrzPath = Path.Combine(appData, Properties.Settings.Default.XmlCacheFolder);
                // Subfolders are only made together with a new cache folder, so a cache folder
                // that exists without them is left as is.
                if (!Directory.Exists(qrzPath))
                {
                    Directory.CreateDirectory(qrzPath);

                    // Also create subfolders 0, 1, 2, ..., Z:
                    string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                    // One subfolder per leading character, matching the path LookupCallFromCache
                    // builds from the first character of the root call.
                    for (int i = 0; i < chars.Length; i++)
                    {
                        string path = Path.Combine(qrzPath, chars.Substring(i, 1));
                        Directory.CreateDirectory(path);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown on the UI thread through the model's dispatcher, since this may
                // run on a worker thread.
                model.Dispatcher.Invoke((Action)delegate
                {
                    MessageBox.Show("Error creating XML cache folders: " + ex.Message + "\n" + ex.StackTrace,
                                    "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                });
            }
        }

        /// <summary>
        /// Login to qrz.com XML database using user name and password.
        /// </summary>
        /// <returns>true if success</returns>
        public static bool Login()
        {
            // The password goes in the query string, so it is part of the request URL.
            string query = string.Format("https://xmldata.qrz.com/xml/current/?username={0}" + 
                                         ";password={1};agent=skim0.97",
                                         Uri.EscapeDataString(Properties.Settings.Default.QrzUserName), Uri.EscapeDataString(Pass));
            XmlNamespaceManager nsmgr;
            XmlDocument xml = Load(query, out nsmgr);

            bool success = false;
            if (xml != null)
            {
                // Extract the session key field, if present.
                SessionKey = QuerySession(xml, nsmgr, "Key");
                // Success is defined only by a Key element in the Session block; a response
                // without one is treated as a failed login.
                success = SessionKey != null;
                if (success)
                {
                    MainWindow.Model.Dispatcher.Invoke((Action)delegate
                    {
                        MainWindow.Model.QrzSubExp = "Your qrz.com XML subscription expires on " +
                            QuerySession(xml, nsmgr, "SubExp");
                        MainWindow.Model.QrzCount = "You have issued " + QuerySession(xml, nsmgr, "Count") +
                            " XML queries.";
                    });
                }
                else
                {
                    // Display error message.
                    string error = QuerySession(xml, nsmgr, "Error");
                    if (!string.IsNullOrEmpty(error))
                    {
                        MainWindow.Model.Dispatcher.Invoke((Action)delegate
                        {
                            MessageBox.Show("Error message from qrz.com XML login: " + error, "qrz.com Login Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        });
                    }
                }

                // Status text is written to the spot window only when the ShowQrzCom setting is
                // on; message boxes above are shown regardless.
                if (Properties.Settings.Default.ShowQrzCom)
                {
                    MainWindow.Model.Dispatcher.Invoke((Action)delegate
                    {
                        if (success)
                        {
                            MainWindow.Model.Main.AddSpotText("qrz.com login successful");
                            MainWindow.Model.Main.AddSpotText(MainWindow.Model.QrzSubExp);
                        }
                        else
                        {
                            MainWindow.Model.Main.AddSpotText("qrz.com login error; using cache-only mode");
                        }
                    });
                }

                // Check for a Message field and display if present:
                string message = QuerySession(xml, nsmgr, "Message");
                if (!string.IsNullOrEmpty(message))
                {
                    MainWindow.Model.Dispatcher.Invoke((Action)delegate
                    {
                        MessageBox.Show("Message from qrz.com: " + message, "qrz.com Message", MessageBoxButton.OK, MessageBoxImage.Information);
                    });
                }
            }
            else
            {
                MainWindow.Model.Dispatcher.Invoke((Action)delegate
                {
                    // success is always false here, so this debug line is always written.
                    if (!success)
                        MainWindow.Model.Main.AddDebug("Unable to connect to qrz.com (network problem?). Using cache-only mode.");
                });
                // Network connection problem.
            }

            return success;
        }

        /// <summary>
        /// Load file or do HTTP GET into XmlDocument.
        /// </summary>
        /// <param name="query">a disk file or a URL with a query string to do an HTTP GET for XML</param>
        /// <param name="nsmgr">the namespace manager for XML lookups</param>
        /// <returns></returns>
        private static XmlDocument Load(string query, out XmlNamespaceManager nsmgr)
        {
            XmlDocument xml = new XmlDocument();
            // Use a namespace manager with qrz.com prefix:
            nsmgr = new XmlNamespaceManager(xml.NameTable);
            // Every XPath in Query and QuerySession uses the q prefix, so the namespace must be
            // registered before any lookup.
            nsmgr.AddNamespace("q", "http://xmldata.qrz.com");
            try
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs in the response are ignored rather than processed or rejected.
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                using (XmlReader reader = XmlReader.Create(query, readerSettings))
                {
                    xml.Load(reader);
                }
            }
            catch (Exception)
            {
                xml = null;
            }
            return xml;
        }

        /// <summary>
        /// Extract the call to use for location lookup.
        /// </summary>
        /// <returns>the root call without prefix or suffix components</returns>
        private static string MainCall(string callsign, out bool notForLocation)
        {
            notForLocation = false;
            string[] ss = callsign.Split(CallSeps, StringSplitOptions.RemoveEmptyEntries);
            // A call with no separators is returned unchanged and never flagged.
            if (ss.Length > 1)
            {
                // Isolate the longest component; could be a country code too.
                int iMin = -1;
                int min = int.MaxValue;
                int iMax = -1;
                int max = -1;
                for (int i = 0; i < ss.Length; i++)
                {
                    int length = ss[i].Length;
                    // Strict comparisons keep the first component on ties, for both shortest and
                    // longest.
                    if (length < min)
                    {
                        iMin = i;
                        min = length;
                    }
                    if (length > max)
                    {
                        iMax = i;
                        max = length;
                    }
                }

                // Check for maritime mobile or third party traffic.
                if (min <= 3 && iMin == 0)
                {
                    // First operator (W3ABC or VY2ID) is a MM (or third party) so use last callsign.
                    notForLocation = true;
                }
                else if (min == 2 && iMin == ss.Length - 1 && ss[iMin] == "MM")
                {
                    // Second callsign (LP2H/MM) is a MM, so use the first callsign.
                    notForLocation = true;
                }

                // Use the longest component, assuming it's the callsign.
                return ss[iMax];
            }
            else
            {
                return callsign;
            }
        }

        /// <summary>
        /// Query qrz.com XML Database for call.
        /// </summary>
        /// <param name="call">callsign</param>
        /// <param name="rootCall">callsign used for location lookup</param>
        /// <param name="nsmgr">XmlNamespaceManager for parsing XML fields later</param>
        /// <param name="path">path to XML file in cache</param>
        /// <param name="fromCache">true if from cache, false if from the Internet</param>
        /// <param name="notForLocation">true if the call is a maritime mobile or third-party traffic</param>
        /// <returns>the XmlDocument with the data if found, null if not found</returns>
        public static XmlDocument LookupCallFromCache(string call, out string rootCall, out XmlNamespaceManager nsmgr, 
                                      out string path, out bool fromCache, out bool notForLocation)
        {
            XmlDocument xml = null;
            nsmgr = null;
            path = null;
            fromCache = false;

            // Call to use for qrz.com lookup.
            rootCall = MainCall(call, out notForLocation);

            // Maritime mobile and third party traffic callsigns aren't associated with a location.
            if (!notForLocation)
            {
                // Query callsign in local cache, stored in application data,
                // in a subfolder named after the first character of the call.
                string firstChar = rootCall.Substring(0, 1);
                path = Path.Combine(Path.Combine(XmlCachePath, firstChar), rootCall + ".xml");

                string xmlFile = null;
                fromCache = false;
                if (File.Exists(path))
                {
                    TimeSpan age = DateTime.UtcNow - File.GetLastWriteTimeUtc(path);
                    // With qrz.com disabled a stale file is still served, since there is no way to
                    // refresh it.
                    if (age < MaxQrzCacheAge || (!Properties.Settings.Default.EnableQrz)) // Serve if cache is fresh or not connecting to qrz.com.
                    {
                        xmlFile = path;
                        fromCache = true;
                    }
                    else // Delete cache and do lookup over internet
                    {
                        // A stale file is deleted before the network lookup, so a failed lookup
                        // leaves no cached answer at all.
                        File.Delete(path);
                    }
                }

                if (xmlFile != null)
                {
                    xml = Load(xmlFile, out nsmgr);

                    // Check if cached qrz response gives session errors. Get a new session and regenerate cache if so.
                    if (xml != null)
                    {
                        // A cached error reply or a reply with no session key is thrown away so
                        // the call is fetched again.
                        string error = QuerySession(xml, nsmgr, "Error");
                        // qrz.com XML Database migraines.
                        if ((!string.IsNullOrEmpty(error) && error.ToUpper().Contains("SESSION")) ||
                            string.IsNullOrEmpty(QuerySession(xml, nsmgr, "Key")))
                        {
                            // Fake a cache miss, causing Internet lookup.
                            File.Delete(path);
                            xml = null;
                            fromCache = false;
                        }
                    }
                }
            }
            return xml;
        }

        /// <summary>
        /// Cache first, then the network; the fresh answer is written back to the cache only when
        /// it carries a valid session key and no session error.
        /// </summary>
        public static XmlDocument LookupCall(string call, out string rootCall, out XmlNamespaceManager nsmgr, 
                                      out bool fromCache, out bool notForLocation)
        {
            string path;
            XmlDocument xml = LookupCallFromCache(call, out rootCall, out nsmgr, out path, out fromCache, out notForLocation);
            // path is non-null here because notForLocation is false, so the later cache write has
            // a target.
            if (!notForLocation && xml == null && Properties.Settings.Default.EnableQrz)
            {
                // Cache miss or old or session error. Lookup and update cache.
                bool loginSuccess = false;
                if (SessionKey == null)
                {
                    // loginSuccess is not read afterwards; the SessionKey check below decides
                    // whether to query.
                    loginSuccess = Login();
                }
                if (SessionKey != null)
                {
                    // Issue XML query for callsign
                    rootCall = MainCall(call, out notForLocation);
                    string query = string.Format("http://xmldata.qrz.com/xml/current/?s={0};callsign={1};agent=viewprop0.98",
                                                 SessionKey, rootCall);
                    xml = Load(query, out nsmgr);
                    
                    // Check for errors:
                    if (xml != null)
                    {
                        // A reply without a Key means the session died; fromCache is set so the
                        // bad reply is not cached.
                        string key = QuerySession(xml, nsmgr, "Key");
                        if (string.IsNullOrEmpty(key))
                        {
                            // Query error, key is missing...
                            SessionKey = null; // Forget about this dead session number.
                            fromCache = true; // Pretend cache hit so the response isn't cached.
                            // Copied to a local so the dispatcher delegate captures a plain value,
                            // not the out parameter.
                            string targetCall = rootCall;
                            MainWindow.Model.Dispatcher.Invoke((Action)delegate
                            {
                                MainWindow.Model.Main.AddDebug("qrz.com request error. No key for: " + targetCall);
                            });
                        }
                        else
                        {
                            string error = QuerySession(xml, nsmgr, "Error");
                            if (!string.IsNullOrEmpty(error))
                            {
                                // qrz.com XML Database is migraine prone...
                                if (error.ToUpper().Contains("SESSION"))
                                {
                                    SessionKey = null; // Forget about this dead session number.
                                    fromCache = true; // Pretend cache hit so the response isn't cached.
                                    MainWindow.Model.Dispatcher.Invoke((Action)delegate
                                    {
                                        MainWindow.Model.Main.AddDebug("qrz.com session error: " + error);
                                    });
                                }
                            }
                        }

                        if (!fromCache)
                        {
                            // Save fresh copy in cache. Pretty print in the cache.
                            XmlWriterSettings settings = new XmlWriterSettings();
                            settings.Indent = true;
                            // Overwrites any cached file; the writer is not wrapped in using, so
                            // an exception before Close leaves it open.
                            XmlWriter writer = XmlWriter.Create(path, settings);
                            xml.WriteTo(writer);
                            writer.Close();
                        }
                    }
                }
            }

            return xml;
        }

        /// <summary>
        /// Query qrz.com XML Database for the value of the specified field.
        /// </summary>
        /// <param name="xml">the result of a LookupCall query</param>
        /// <param name="nsmgr">the XmlNamespaceManager for parsing namespaced fields</param>
        /// <param name="field">the field to retrieve</param>
        /// <returns>the value of the field queried, null if not present</returns>
        public static string Query(XmlDocument xml, XmlNamespaceManager nsmgr, string field)
        {
            // Example: "//q:QRZDatabase/q:Callsign/q:call".
            XmlElement root = xml.DocumentElement;
            XmlNode node = root.SelectSingleNode(String.Format("//q:QRZDatabase/q:Callsign/q:{0}", field), nsmgr);
            return node == null ? null : node.InnerText;
        }

        public static short? QueryInt(XmlDocument xml, XmlNamespaceManager nsmgr, string field)
        {
            short? value = null;
            string str = Query(xml, nsmgr, field); 
            if (str != null)
            {
                // Throws on non-numeric text or values outside -32768..32767; a missing field
                // gives null.
                value = Convert.ToInt16(str);
            }
            return value;
        }

        /// <summary>
        /// Query qrz.com XML Database for the value of the specified session field.
        /// </summary>
        /// <param name="xml">the result of a LookupCall query</param>
        /// <param name="nsmgr">the XmlNamespaceManager for parsing namespaced fields</param>
        /// <param name="field">the field to retrieve</param>
        /// <returns>the value of the field queried, null if not present</returns>
        public static string QuerySession(XmlDocument xml, XmlNamespaceManager nsmgr, string field)
        {
            // Example: "//q:QRZDatabase/q:Session/q:SubExp".
            XmlElement root = xml.DocumentElement;
            // Guards against an empty document so callers can test any loaded response.
            if (root != null)
            {
                XmlNode node = root.SelectSingleNode(String.Format("//q:QRZDatabase/q:Session/q:{0}", field), nsmgr);
                if (node != null)
                {
                    return node.InnerText;
                }
            }

            return null;
        }
    }
}
