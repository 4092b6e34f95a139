/*
 * Runs a background loop over a list of solar data processes, each with its own feed and display
 * indicator. Work visits the processes in list order. It loads an archive on a process's first
 * visit, fetches whenever the process is due, and pushes a value only after an error-free fetch.
 * Afterwards it sleeps until the earliest next due time, clamped between one second and one day.
 * While the EnableSolar setting is off, it idles in 15-second steps.
 */
namespace ViewProp
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using DxAtlas;
    using System.Windows;
    using Telerik.Windows.Controls.Gauge;
    using System.Threading;
    using System.Collections.Concurrent;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class Solar : WorkerThread
    {
        public List<ASolarProcess> SolarProcessList = new List<ASolarProcess>();

        /// <summary>
        /// Each process pairs a feed URI with the main-window indicator it drives; the X-ray
        /// process gets none.
        /// </summary>
        public Solar(Model model, WorkItemQueue workItemQueue)
            : base(model, workItemQueue, "Solar")
        {
            SolarProcessList.Add(new SolarElectron(new Uri("https://services.swpc.noaa.gov/json/goes/primary/integral-electrons-6-hour.json"), model.Main.ElectronNeedle, model));
            SolarProcessList.Add(new SolarProton(new Uri("https://services.swpc.noaa.gov/json/goes/primary/integral-protons-6-hour.json"), model.Main.ProtonNeedle, model));
            SolarProcessList.Add(new SolarBz(new Uri("https://services.swpc.noaa.gov/json/rtsw/rtsw_mag_1m.json"), model.Main.BzNeedle, model));
            SolarProcessList.Add(new SolarWind(new Uri("https://services.swpc.noaa.gov/products/solar-wind/plasma-6-hour.json"), model.Main.SolarWindNeedle, model));
            SolarProcessList.Add(new SolarAurora(new Uri("https://services.swpc.noaa.gov/text/aurora-nowcast-hemi-power.txt"), model.Main.AuroraNNeedle, model));
            SolarProcessList.Add(new SolarFlux(new Uri("https://services.swpc.noaa.gov/json/f107_cm_flux.json"), model.Main.SolarFluxNeedle, model));
            SolarProcessList.Add(new SolarSunspots(new Uri("https://services.swpc.noaa.gov/json/solar-cycle/swpc_observed_ssn.json"), model.Main.SunspotMarker, model));
            SolarProcessList.Add(new SolarKp(new Uri("https://services.swpc.noaa.gov/text/daily-geomagnetic-indices.txt"), model.Main.KpMarker, model));
            SolarProcessList.Add(new SolarXray(new Uri("https://services.swpc.noaa.gov/json/goes/primary/xrays-1-day.json"), null, model));
        }

        protected override void Work()
        {
            // ExitFlag is checked only at the top of each pass, so a stop takes effect after the
            // current fetches and sleep finish.
            while (!ExitFlag)
            {
                if (ViewProp.Properties.Settings.Default.EnableSolar)
                {
                    var tNow = DateTime.UtcNow;
                    // This far-off value means the minimum below always comes from the processes
                    // themselves.
                    var tNext = tNow + TimeSpan.FromDays(10000);

                    foreach (var sp in SolarProcessList)
                    {
                        // A process that has never run is always due, and on that first visit
                        // ProcessArchive runs before the live fetch.
                        if (!sp.LastProcessed.HasValue || sp.NextProcessTime() <= tNow)
                        {
                            if (!sp.LastProcessed.HasValue)
                            {
                                sp.ProcessArchive(tNow);
                            }
                            sp.Process(tNow, sp.DataUri);
                            if (!sp.HadError)
                            {
                                sp.SetValue(tNow);
                            }
                        }

                        // This is read for every process. SolarAurora's version reads
                        // LastProcessed.Value, so it depends on Process having set LastProcessed.
                        var t = sp.NextProcessTime();
                        if (t < tNext)
                            tNext = t;
                    }

                    // The clock is read again because the fetches took time. An overdue time skips
                    // the sleep entirely. A due time 0.4 s away sleeps 1 s, and one two days away
                    // sleeps 24 h.
                    tNow = DateTime.UtcNow;
                    if (tNext > tNow)
                    {
                        var tDelta = tNext - tNow;
                        if (tDelta < TimeSpan.FromSeconds(1))
                        {
                            tDelta = TimeSpan.FromSeconds(1);
                        }
                        else if (tDelta > TimeSpan.FromHours(24))
                        {
                            tDelta = TimeSpan.FromHours(24);
                        }

                        Thread.Sleep((int)tDelta.TotalMilliseconds);
                    }
                }
                else
                {
                    Thread.Sleep(15000);
                }
            }
        }
    }
}
