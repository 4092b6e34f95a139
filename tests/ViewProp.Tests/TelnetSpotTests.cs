/*
 * Checks TelnetHost's session over a loopback socket: the banner, the callsign prompt, the welcome
 * after login, then one text line per spot in a work item placed on the host's queue. Reads use a
 * receive timeout, so a missing line fails the test instead of hanging it.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using ViewProp;

public class TelnetSpotTests
{
    [Fact]
    public void HostGreetsClientThenSendsQueuedSpots()
    {
        // The default bands are built only if no earlier test has built them.
        if (Band.Bands == null)
        {
            Band.CreateDefaultBands();
        }
        // Port 0 lets the system pick a free port, read back from LocalEndpoint for the client.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            using (TcpClient client = new TcpClient())
            {
                client.ReceiveTimeout = 5000;
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                WorkItemQueue queue = new WorkItemQueue();
                // The client connects before AcceptSocket is called, so the accept returns at once
                // on the same thread.
                TelnetHost host = new TelnetHost(null, listener.AcceptSocket(), queue);
                host.Start();

                StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                Assert.Equal("ViewProp spot server", reader.ReadLine());
                // The prompt ends without a newline, so exactly nine characters are read instead
                // of calling ReadLine, which would wait for a line end.
                char[] prompt = new char[9];
                int got = 0;
                while (got < prompt.Length)
                {
                    got += reader.Read(prompt, got, prompt.Length - got);
                }
                Assert.Equal("callsign:", new string(prompt));

                byte[] login = Encoding.ASCII.GetBytes("N0TEST\r\n");
                client.GetStream().Write(login, 0, login.Length);
                // After the callsign is sent, the host replies with an empty line and then the
                // welcome.
                Assert.Equal("", reader.ReadLine());
                Assert.Equal("Welcome N0TEST", reader.ReadLine());

                Spot first = new Spot("K1TTT", "14025.0", "DL1ABC");
                Spot second = new Spot("W3LPL", "7012.5", "JA1XYZ");
                WorkItem workItem = new WorkItem(ActionType.Spot);
                workItem.Add(new RequestInfo(ActionType.Spot, null, first));
                workItem.Add(new RequestInfo(ActionType.Spot, null, second));
                // Both spots travel in one work item, and the host writes them in the order they
                // were added, each as its ToSpotString text.
                queue.Enqueue(workItem, 1000);

                Assert.Equal(first.ToSpotString(), reader.ReadLine());
                Assert.Equal(second.ToSpotString(), reader.ReadLine());
                host.Stop();
            }
        }
        finally
        {
            listener.Stop();
        }
    }
}
