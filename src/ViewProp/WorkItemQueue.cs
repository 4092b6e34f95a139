using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ViewProp
{
    /// <summary>
    /// Represents a thread-safe queue of work requests.
    /// </summary>
    public class WorkItemQueue
    {
        // Max size of the queue. Can be reset with ResetMaxQueueLength.
        public static int DEFAULTMAXQUEUE = 5000;
        /// <summary>
        /// A shared static: ResetMaxQueueLength on any queue changes it for all of them.
        /// </summary>
        public static int MaxQueueLength = DEFAULTMAXQUEUE;
        // Semaphore to control multi-threaded access to the work item queue.
        private Semaphore maxQueueSemaphore = new Semaphore(MaxQueueLength, MaxQueueLength);
        /// <summary>
        /// Each queue entry consists of an action type and a list of requests to operate on.
        /// How these items are used depends on the action type.
        /// </summary>
        private readonly Queue<WorkItem> queue = new Queue<WorkItem>();
        // For synchronized access to queue
        private readonly object workItemLockObject = new object();
        // The currently filling work item
        private WorkItem _currentWorkItem = null;
        // Returns the number of work items in the queue
        public int QueueCount
        {
            get
            {
                // Read without taking the queue lock, so the value is only approximate.
                return queue.Count;
            }
        }
        // Reset the maximum length of the queue. Can be effectively called only when the queue is empty.
        public void ResetMaxQueueLength(int maxQueueLength) {
            // The old semaphore's pending waiters are abandoned. Releases by Dequeue for items
            // enqueued under the old semaphore count against the new one.
            maxQueueSemaphore = new Semaphore(maxQueueLength, maxQueueLength);
            MaxQueueLength = maxQueueLength;
        }

        // Add an record addition/change request. Certain requests can be combined.
        // This is done to reduce the number of redundant or unnecessary requests.
        public void QueueRequest(RequestInfo info, int batchSize, int timeout = 1000) {
            if (info != null) {
                lock (this.workItemLockObject) {
                    // If the new info is a different action, put the existing item in the queue first.
                    if (_currentWorkItem != null && info.Action != _currentWorkItem.Action) {
                        Enqueue(_currentWorkItem, timeout);
                        _currentWorkItem = null;
                    }
                    // If there is no work item, start new one
                    if (_currentWorkItem == null) {
                        _currentWorkItem = new WorkItem(info.Action);
                    }
                    // Add this info to the current work item. Multiple info items are batched together
                    // for efficiency (and to collapse multiple attempted changes of the same item.)
                    _currentWorkItem.Add(info);
                    // Queue if this makes a full batch
                    if (_currentWorkItem.Count >= batchSize) {
                        Enqueue(_currentWorkItem, timeout);
                        _currentWorkItem = null;
                    }
                }
            }
        }

        // Remove an item from the queue. Wait until one is avaiable to process.
        // Returns null if the wait times out.
        public WorkItem Dequeue(int timeout = -1) {
            lock (queue) {
                while (true) {
                    if (queue.Count > 0) {
                        var item = queue.Dequeue();
                        // Each dequeue frees one slot taken by Enqueue's WaitOne. This is the
                        // back-pressure that caps the queue at MaxQueueLength.
                        maxQueueSemaphore.Release();
                        return item;
                    }
                    // Returns null on timeout. The default of -1 waits forever.
                    if (!Monitor.Wait(queue, timeout)) {
                        return null;
                    }
                }
            }
        }

        public WorkItem Peek() {
            lock (queue) {
                if (queue.Count > 0) {
                    return queue.Peek();
                }
                return null;
            }
        }

        public void Enqueue(WorkItem workItem, int timeout = 1000) {
            // Blocks up to timeout for a free slot. If none frees up, the item is logged and
            // dropped rather than queued.
            if (maxQueueSemaphore.WaitOne(timeout)) {
                lock (queue) {
                    queue.Enqueue(workItem);
                    // Wakes one thread waiting in Dequeue.
                    System.Threading.Monitor.Pulse(queue);
                }
            }
            else {
                string errorMsg = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    Properties.Resources.WorkItemEnqueueTimeout, QueueCount, workItem.Action);
                Log.Event(errorMsg, System.Diagnostics.EventLogEntryType.Error, LogCode.EnqueueError);
            }
        }
    }
}
