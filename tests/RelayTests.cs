/*
 * Exercises ChatServer over loopback while playing the device side. Before each test, the
 * constructor points myPort at a free port and starts a listener. Register sends the
 * length-prefixed virtual IP, Connect reaches the virtual servers that open on it, and Receive
 * reads one message. Each test uses its own 127.0.0.x address, so its slot and binds don't meet
 * another test's. The tests expect channel 0 for IO, 1 for Cmd and 2 for Com1.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace VxServer.Tests
{
    /// <summary>
    /// The test plays the remote device: it registers a virtual IP on the device port and
    /// answers in the [channel][data] form.
    /// </summary>
    public class RelayTests
    {
        public RelayTests()
        {
            // Port 0 lets the system choose a free port, which is read and then released for the
            // server to bind.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Global.myPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            ChatServer.Start();
        }

        [Fact]
        public void ClientOnCom1ReachesDeviceAndDeviceReplyReachesClient()
        {
            using (Socket device = Register("127.0.0.2"))
            using (Socket client = Connect("127.0.0.2", Global.iVirtualServerCom1Port))
            {
                client.Send(Encoding.ASCII.GetBytes("hello"));
                // Com1 is channel 2, so the device sees byte 2 and then the client's bytes.
                Assert.Equal("\u0002hello", Receive(device));
                device.Send(Encoding.ASCII.GetBytes("\u0002reply"));
                Assert.Equal("reply", Receive(client));
            }
        }

        [Fact]
        public void VirtualIPLongerThan32CharactersIsRefused()
        {
            using (Socket device = Register(new string('1', 33)))
            {
                // A refused registration closes the device connection, which Receive reports as
                // "".
                Assert.Equal("", Receive(device));
            }
        }

        [Fact]
        public void TwoDevicesOnTwoVirtualIPsAreKeptApart()
        {
            using (Socket deviceA = Register("127.0.0.3"))
            using (Socket deviceB = Register("127.0.0.4"))
            using (Socket clientA = Connect("127.0.0.3", Global.iVirtualServerCmdPort))
            using (Socket clientB = Connect("127.0.0.4", Global.iVirtualServerCmdPort))
            {
                clientA.Send(Encoding.ASCII.GetBytes("a"));
                clientB.Send(Encoding.ASCII.GetBytes("b"));
                // Each device gets only its own client's data, though both clients use the Cmd
                // port.
                Assert.Equal("\u0001a", Receive(deviceA));
                Assert.Equal("\u0001b", Receive(deviceB));
                deviceA.Send(Encoding.ASCII.GetBytes("\u0001x"));
                deviceB.Send(Encoding.ASCII.GetBytes("\u0001y"));
                Assert.Equal("x", Receive(clientA));
                Assert.Equal("y", Receive(clientB));
            }
        }

        [Fact]
        public void VirtualIPRegistersAgainAfterItsDeviceDisconnects()
        {
            Socket first = Register("127.0.0.5");
            using (Socket client = Connect("127.0.0.5", Global.iVirtualServerIOPort))
            {
                // Closing the device makes the server free its slot, closing the listeners and
                // this client.
                first.Close();
                // The client is closed with the device's virtual servers.
                Assert.Equal("", Receive(client));
            }
            using (Socket device = Register("127.0.0.5"))
            using (Socket client = Connect("127.0.0.5", Global.iVirtualServerIOPort))
            {
                client.Send(Encoding.ASCII.GetBytes("again"));
                Assert.Equal("\u0000again", Receive(device));
            }
        }

        private static Socket Register(string virtualIP)
        {
            Socket device = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            device.ReceiveTimeout = 5000;
            device.Connect(IPAddress.Loopback, Global.myPort);
            device.Send(Encoding.ASCII.GetBytes((char)virtualIP.Length + virtualIP));
            return device;
        }

        /// <summary>
        /// The virtual servers open once the registration is read, so this retries for 5 s.
        /// </summary>
        private static Socket Connect(string virtualIP, int port)
        {
            // After 50 failures the filter is false and the exception reaches the test, which
            // gives about 5 s of 100 ms waits.
            for (int i = 0; ; i++)
            {
                Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                client.ReceiveTimeout = 5000;
                try
                {
                    client.Connect(IPAddress.Parse(virtualIP), port);
                    return client;
                }
                catch (SocketException) when (i < 50)
                {
                    client.Close();
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// One message as text; "" when the other side closed the connection.
        /// </summary>
        private static string Receive(Socket s)
        {
            byte[] data = new byte[2000];
            // A zero-byte receive, meaning the other side closed, gives ""; no data within 5 s
            // throws instead.
            return Encoding.ASCII.GetString(data, 0, s.Receive(data));
        }
    }
}
