/*
 * Serves one telnet client on its own worker thread, pushing spots from this host's work queue as
 * text lines. Work greets the client, reads one callsign line, then loops taking work items and
 * writing each request's spot until the socket drops or ExitFlag is set. Any exception ends the
 * session quietly, and the using blocks dispose the socket. Equality and hashing go by a
 * per-instance GUID.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.IO;

namespace ViewProp
{
  public class TelnetHost : WorkerThread
  {
    public Socket Connection { get; set; }
    private Guid ID { get; set; }

    public TelnetHost(Model model, Socket connection, WorkItemQueue workItemQueue) : base(model, workItemQueue, "TelnetHost")
    {
      this.Connection = connection;
      this.ID = Guid.NewGuid();
    }

    protected override void Work()
    {
      try
      {
        using (Connection) // insulate us from a problem below
        {
          using (NetworkStream stream = new NetworkStream(Connection))
          {
            using (StreamWriter writer = new StreamWriter(stream))
            {
              writer.WriteLine("ViewProp spot server");
              writer.Write("callsign:");
              writer.Flush();

              using (StreamReader reader = new StreamReader(stream))
              {
                // Null if the client closes before sending a line, which makes the greeting just
                // 'Welcome ' with no call.
                string callsign = reader.ReadLine();
                writer.WriteLine("");
                writer.WriteLine("Welcome " + callsign);
                writer.Flush();

                // Connected reflects the last socket operation, so a client that has left is
                // noticed when a write or flush fails and throws.
                while (Connection.Connected && !ExitFlag)
                {
                  WorkItem workItem = WorkItemQueue.Dequeue(-1);

                  foreach (RequestInfo requestInfo in workItem.RequestInfoList)
                  {
                    Spot spot = requestInfo.Spot;
                    writer.WriteLine(spot.ToSpotString());
                  }

                  writer.Flush();
                }
              }
            }
          }
        }
      }
      catch (Exception)
      {

      }
    }

    public override int GetHashCode()
    {
      return this.ID.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      TelnetHost second = obj as TelnetHost;

      if (second != null)
      {
        return second.ID == this.ID;
      }
      else
      {
        return false;
      }
    }

    public override string  ToString()
    {
      return ID.ToString();
    }
  }
}
