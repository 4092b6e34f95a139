/*
 * Serves spots to telnet clients. Work listens on a TCP port on all local addresses and reads work
 * items from its queue, while AcceptCallback runs on each accept completion and starts a
 * TelnetHost with its own queue for the client. Spot items are forwarded to every connected host
 * and kept in a buffer for five minutes, and each new client first receives that buffer. ListLock
 * guards HostList and SpotList, which both threads touch.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace ViewProp
{
    public class TelnetSpot : WorkerThread
    {
        private string HostName { get; set; }
        private int PortNumber { get; set; }
        private List<TelnetHost> HostList { get; set; }
        private LinkedList<Spot> SpotList { get; set; }
        /// <summary>
        /// Taken by Work and AcceptCallback, which run on different threads.
        /// </summary>
        private object ListLock = new object();

        public TelnetSpot(Model model, string hostName, int portNumber, WorkItemQueue workItemQueue) : base(model, workItemQueue, "TelnetSpot:" + hostName)
        {
            HostName = hostName;
            PortNumber = portNumber;
            HostList = new List<TelnetHost>();
            SpotList = new LinkedList<Spot>();
        }

        /// <summary>
        /// If binding, listening or handling throws, the error is logged, the thread waits 30 s and
        /// the loop builds a new listener; disposing the old one ends its pending accept.
        /// </summary>
        protected override void Work()
        {
            TimeSpan spotAge = TimeSpan.FromMinutes(5);

            while (!ExitFlag)
            {
                try
                {
                    IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, PortNumber);

                    using (Socket listener = new Socket(localEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                    {
                        listener.Bind(localEndPoint);
                        listener.Listen(5);
                        // Accepting goes on through AcceptCallback, which re-arms itself, while
                        // this thread only handles the queue.
                        listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);

                        while (!ExitFlag)
                        {
                            WorkItem workItem = WorkItemQueue.Dequeue(-1);

                            switch (workItem.Action)
                            {
                                case ActionType.Spot:
                                    lock (ListLock)
                                    {
                                        // first push out spots to the current telnet sessions
                                        List<TelnetHost> hostListCopy = new List<TelnetHost>(HostList);
                                        // The loop runs over a copy because removing from HostList
                                        // inside a foreach over it would throw
                                        // InvalidOperationException; hosts whose socket is no
                                        // longer connected are dropped here.
                                        foreach (TelnetHost host in hostListCopy)
                                        {
                                            if (host.Connection.Connected)
                                            {
                                                host.WorkItemQueue.Enqueue(workItem, 100);
                                            }
                                            else
                                            {
                                                HostList.Remove(host);
                                            }
                                        }

                                        // create new spots for the new connections that will come later
                                        foreach (RequestInfo requestInfo in workItem.RequestInfoList)
                                        {
                                            Spot spot = requestInfo.Spot;
                                            SpotList.AddLast(spot);
                                        }

                                        // Spots are appended in arrival order and pruning starts
                                        // at the front, stopping at the first spot no more than
                                        // five minutes old, so an older spot behind a newer one
                                        // stays until every spot ahead of it has expired.
                                        DateTime time = DateTime.UtcNow;
                                        LinkedListNode<Spot> spotNode = SpotList.First;
                                        while (spotNode != null)
                                        {
                                            Spot spot = spotNode.Value;
                                            LinkedListNode<Spot> nextSpotNode = spotNode.Next;

                                            TimeSpan age = time - spot.UTC;
                                            if (age > spotAge)
                                            {
                                                SpotList.Remove(spotNode);
                                            }
                                            else
                                                break;

                                            spotNode = nextSpotNode;
                                        }
                                    }
                                    break;
                                // DeleteSpot and any other action are taken from the queue and
                                // ignored.
                                case ActionType.DeleteSpot:
                                    break;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Model.Dispatcher.Invoke(new Action(() =>
                    {
                        Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": Telnet spot exception: " + exception.Message + "\n" + exception.StackTrace);
                    }));
                    Thread.Sleep(30000);
                }
            }
        }

        /// <summary>
        /// Runs on a thread pool thread. A new host is started and then, under ListLock, receives
        /// the whole buffer as one Spot work item before it joins HostList, so it gets the buffer
        /// ahead of any spot Work forwards later. An empty buffer still sends an empty work item.
        /// </summary>
        private void AcceptCallback(IAsyncResult ar)
        {
            Socket listener = (Socket)ar.AsyncState;

            try
            {
                if (ar.IsCompleted)
                {
                    // After Work disposes the listener, EndAccept throws and the error is logged
                    // below.
                    Socket handler = listener.EndAccept(ar);

                    if (handler.Connected)
                    {
                        WorkItemQueue wiq = new WorkItemQueue();
                        TelnetHost host = new TelnetHost(Model, handler, wiq);
                        host.Start();

                        lock (ListLock)
                        {
                            // dump the current list of spot to the new connection
                            WorkItem workItem = new WorkItem(ActionType.Spot);
                            foreach(Spot spot in SpotList)
                            {
                                RequestInfo requestInfo = new RequestInfo(ActionType.Spot, (string)null);
                                requestInfo.Spot = spot;
                                workItem.Add(requestInfo);
                            }
                            wiq.Enqueue(workItem, 1000);

                            HostList.Add(host);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Model.Dispatcher.Invoke(new Action(() =>
                {
                    Model.Main.AddDebug(DateTime.UtcNow.ToString() + ": Telnet accept exception: " + exception.Message + "\n" + exception.StackTrace);
                }));
            }
            finally
            {
                // Always re-arms the accept, even after an error, so the listener keeps taking
                // clients; once the listener is disposed this call throws, and accepting ends.
                try
                {
                    listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

    }
}
