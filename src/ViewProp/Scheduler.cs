using System;
using System.Collections.Generic;
using System.Windows;

namespace ViewProp
{
    /// <summary>
    /// The scheduler thread queues work for the consumer thread.
    /// </summary>
    public class Scheduler : WorkerThread
    {
        private WorkItemQueue ConsumerWorkItemQueue { get; set; }
        /// <summary>
        /// Keys must be unique, so colliding due times are pushed forward one tick at a time.
        /// </summary>
        private SortedList<DateTime, WorkItem> ScheduleList = new SortedList<DateTime,WorkItem>();

        public Scheduler(Model model, WorkItemQueue schedulerWorkItemQueue, WorkItemQueue consumerWorkItemQueue) :
            base(model, schedulerWorkItemQueue, "Scheduler")
        {
            ConsumerWorkItemQueue = consumerWorkItemQueue;
        }

        #region Methods

        protected override void Work()
        {
            // Initial wait for the first dequeue; later waits are worked out from the next due
            // time.
            int millisecondsTimeout = 250;

            while (!ExitFlag)
            {
                try
                {
                    // Add one schedule item at a time:
                    WorkItem workItem; 
                    do
                    {
                        // Get an item to schedule.
                        workItem = WorkItemQueue.Dequeue(millisecondsTimeout); // Wait no longer than needed.
                        // Items without an ActionTime are dropped and never scheduled.
                        if (workItem != null && workItem.ActionTime != null)
                        {
                            // Ensure the item fits in the date/time key uniquely so it can be sorted.
                            WorkItem existing;
                            while (ScheduleList.TryGetValue(workItem.ActionTime.Value, out existing))
                            {
                                // Example: two items both due at T become T and T+1 tick, keeping
                                // their insertion order.
                                workItem.ActionTime = new DateTime(((DateTime)workItem.ActionTime).Ticks + 1);
                            }
                            ScheduleList.Add(workItem.ActionTime.Value, workItem);
                        }
                    } while (!ExitFlag && workItem != null && WorkItemQueue.QueueCount > 0);

                    // At this point now, the earliest time is first in the list.

                    // Action any items in the list that are due. Repeat if an item needs repeating
                    // or if multiple items are due:
                	while (!ExitFlag && ScheduleList.Count > 0 &&                                  // If something to do
                            (ScheduleList.Values[0].ActionTime <= DateTime.UtcNow))    // and time to do it
                    {
                        // Get item that's due.
                        workItem = ScheduleList.Values[0];
                        // Removed before it runs so a repeating item can be re-added with its next
                        // time without clashing with itself.
                        ScheduleList.RemoveAt(0);

                        // Determine what needs doing - queue an item for the consumer thread.
                        switch (workItem.Action)
                        {
                            case ActionType.RemoveOldSpots:
                                // Need to remove expired spots - ask consumer thread to prune out old spots...
                                WorkItem w = new WorkItem(ActionType.RemoveAndUpdate);
                                // 1000 is passed as the enqueue limit so the prune request is not
                                // turned away when the consumer queue is long.
                                ConsumerWorkItemQueue.Enqueue(w, 1000); // (Paranoid) ask the consumer thread to do
                                                                        // the work no matter how long the queue is.
                                break;

                            case ActionType.RbnInfoUpdate:
                                // Synchronously update RBN skimmer info.
                                RbnSkimmerInfo.Update();
                                break;

                            case ActionType.UpdateBacklog:
                                // Show Queue depth status description if > 1 over a few seconds.
                                Model.Dispatcher.Invoke((Action)delegate
                                {
                                    if (Model.Main != null && Model.Main.ConsumerThread != null &&
                                        Model.Main.ConsumerThread.WorkItemQueue != null)
                                    {
                                        int count = Model.Main.ConsumerThread.WorkItemQueue.QueueCount;
                                        if (count > 1)
                                        {
                                            Model.Main.QueueDepthText.Text = count.ToString();
                                            Model.Main.QueueDepthPanel.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            Model.Main.QueueDepthPanel.Visibility = Visibility.Hidden;
                                        }
                                    }
                                });
                                break;
                                    
                            case ActionType.UpdateTimeBar:
                                // Advance the Up Time display.
                                Model.Dispatcher.Invoke((Action)delegate
                                {
                                    BandChart.UpdateTimeBar();
                                });
                                break;

                            case ActionType.ClearChartColumn:
                                // Move to next column 10 seconds before end of minute to avoid clearing the
                                // leftmost column with new data.
                                DateTime time = DateTime.UtcNow;
                                // In the last 10 seconds of a minute the next minute's column is
                                // cleared, so the current one isn't wiped while it still gets
                                // data.
                                if (time.Second >= 50)
                                {
                                    time += TimeSpan.FromSeconds(10);
                                }
                                Model.Dispatcher.Invoke((Action)delegate
                                {
                                    // Clear the next column in every graph:
                                    for (int iBand = 0; iBand < Model.ChartArray.Length; iBand++)
                                        for (int type = 0; type < Model.ChartArray[iBand].Length; type++)
                                        {
                                            TimeCountSeries chart = Model.ChartArray[iBand][type];
                                            chart.Clear(time);
                                        }
                                });
                                break;
                        }

                        // If the work needs repeating, then update the work item time to create
                        // a repeating clock, and re-add it to the schedule list.
                        if (workItem.RepeatInterval != null)
                        {
                            // Next time is based on the scheduled time, not the current time, so a
                            // repeating clock does not drift when it runs late.
                            workItem.ActionTime = workItem.ActionTime + workItem.RepeatInterval;
                            WorkItem workItemOut;
                            while (ScheduleList.TryGetValue(workItem.ActionTime.Value, out workItemOut))
                            {
                                workItem.ActionTime = new DateTime(((DateTime)workItem.ActionTime).Ticks + 1);
                            }
                            ScheduleList.Add(workItem.ActionTime.Value, workItem);
                        }

                    } // Repeat if an item needs repeating or multiple items are due.

                    // Determine how long to hold off for before getting the next work item or what
                    // items are due for action.
                    millisecondsTimeout = -1; // Infinite.
                    if (!ExitFlag)
                    {
                        TimeSpan timeLeft;
                        // Assumes the peeked item has an ActionTime; one without it throws here
                        // and is caught below.
                        workItem = WorkItemQueue.Peek();
                        if (workItem != null)
                        {
                            // 2 ms margin so the wake-up comes just after the due time, not just
                            // before it.
                            timeLeft = ((DateTime)workItem.ActionTime - DateTime.UtcNow) + TimeSpan.FromMilliseconds(2);
                            millisecondsTimeout = (int)timeLeft.TotalMilliseconds;
                        }

                        // Soonest action in the schedule list is due first in the sorted list.
                        if (ScheduleList.Count > 0)
                        {
                            workItem = ScheduleList.Values[0];
                            timeLeft = ((DateTime)workItem.ActionTime - DateTime.UtcNow) + TimeSpan.FromMilliseconds(2);
                            // The sooner of the queued item and the scheduled item wins; a
                            // negative timeout here means already overdue.
                            if (millisecondsTimeout < 0 || timeLeft.TotalMilliseconds < millisecondsTimeout)
                            {
                                millisecondsTimeout = (int)timeLeft.TotalMilliseconds;
                            }
                        }

                        // Default poll interval when nothing is due.
                        if (millisecondsTimeout < 0)
                        {
                            // Any negative value, including an overdue item, becomes a 250 ms
                            // poll.
                            millisecondsTimeout = 250;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Model.Dispatcher.Invoke((Action)delegate
                    {
                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": scheduler: " + ex.Message + "\n" + ex.StackTrace);
                    });
                }
            } // While not exiting.
        }

        #endregion
    }
}
