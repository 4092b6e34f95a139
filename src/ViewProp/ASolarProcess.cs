using System;
using System.IO;
using System.Net;
using Telerik.Windows.Controls.Gauge;

namespace ViewProp
{
    /// <summary>
    /// Base of the space weather feeds. Solar calls Process when NextProcessTime is due and then
    /// SetValue if the fetch worked.
    /// </summary>
    public abstract class ASolarProcess
    {
        public static char[] CharSepSpace = new char[] { ' ' };

        /// <summary>
        /// Shared so feeds made in the same tick do not get the same seed.
        /// </summary>
        private static readonly Random DitherRandom = new Random();

        public Uri DataUri { get; set; }

        public GraphicIndicator Indicator { get; set; }

        public Model Model { get; set; }

        public DateTime? LastProcessed { get; set; }

        public DateTime? CurrentValueDate { get; set; }

        public double CurrentValue { get; set; }

        public bool HadError { get; set; }

        /// <summary>
        /// Random whole seconds from 0 to 59 added to the fetch times, so not every copy of the
        /// program polls the server at the same moment.
        /// </summary>
        public double Dither { get; set; }

        protected ASolarProcess(Uri dataUri, GraphicIndicator indicator, Model model)
        {
            DataUri = dataUri;
            Indicator = indicator;
            Model = model;
            lock (DitherRandom)
            {
                Dither = DitherRandom.Next(60);
            }
        }

        public virtual void PreProcess()
        {
        }

        public virtual void ProcessArchive(DateTime now)
        {
        }

        public abstract void ProcessLine(string line, int lineCnt, DateTime now);

        public abstract DateTime NextProcessTime();

        public abstract void SetValue(DateTime now);

        /// <summary>
        /// Reads the address line by line into ProcessLine. A failed fetch or parse sets HadError
        /// and is reported in the Debug tab; LastProcessed is set either way.
        /// </summary>
        public void Process(DateTime now, Uri uri)
        {
            HadError = false;
            PreProcess();

            try
            {
                using (WebClient client = new WebClient())
                using (Stream stream = client.OpenRead(uri))
                using (StreamReader reader = new StreamReader(stream))
                {
                    string line;
                    int lineCnt = 0;

                    while ((line = reader.ReadLine()) != null)
                    {
                        ProcessLine(line, lineCnt++, now);
                    }
                }
            }
            catch (Exception ex)
            {
                HadError = true;
                ReportError(uri, ex);
            }

            LastProcessed = now;
        }

        private void ReportError(Uri uri, Exception ex)
        {
            Model.Dispatcher.Invoke(new Action(() =>
            {
                Model.Main.AddDebug(DateTime.UtcNow + ": Error reading " + uri + ": " + ex.Message);
            }));
        }
    }
}
