/*
 * Describes one entry of a JSON status list fetched from a public web service and keeps the latest
 * list in a static dictionary keyed by the JSON object's keys. Update downloads and deserializes
 * the whole list, then replaces RbnInfo in one assignment.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Telerik.Windows.Controls;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;

namespace ViewProp
{
    public class RbnSkimmerInfo
    {
        public string id { get; set; }
        public string call { get; set; }
        public string grid { get; set; }
        public string sk_ver { get; set; }
        public string ag_ver { get; set; }
        public string fst { get; set; }
        public int lst { get; set; }
        public string sk_opt { get; set; }
        public string agg_f { get; set; }
        public List<string> band { get; set; }
        public List<string> skew { get; set; }
        public string fst_age { get; set; }
        public string lst_age { get; set; }

        public static volatile bool IsRbnInfoStored = false;
        /// <summary>
        /// volatile so other threads see the reference Update stores; the map is fully built before
        /// it is assigned. IsRbnInfoStored is not set by Update.
        /// </summary>
        public static volatile Dictionary<string, RbnSkimmerInfo> RbnInfo;

        public static string BaseUrl = "https://www.reversebeacon.net/cont_includes/status.php?t=skt";

        /// <summary>
        /// Returns true only when download and deserialization both succeed; on any exception it
        /// logs on the UI dispatcher, returns false and leaves the previous RbnInfo in place.
        /// </summary>
        public static bool Update()
        {
            bool val = false;

            try
            {
                using (WebClient client = new WebClient())
                {
                    string json = client.DownloadString(BaseUrl);
                    RbnInfo = JsonConvert.DeserializeObject<Dictionary<string, RbnSkimmerInfo>>(json);
                    val = true;
                }
            }
            catch (Exception e)
            {
                MainWindow.Model.Dispatcher.Invoke(new Action(() =>
                {
                    MainWindow.Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": skimmer json: " + e.Message + "\n" + e.StackTrace);
                }));
            }

            return val;
        }
    }
}
