/*
 * Drives the LED remote protocol over loopback, where every packet is newline-separated text whose
 * first field is a message number. Remote sends a discovery packet over UDP to UDPClient.Port and
 * listens for the answer on its own port. Over TCP it talks to TCPServer.Port with one packet and
 * one read per exchange. The tests check packet parsing alone, then run a whole session against a
 * started Util. That session covers discovery, a known device, mode changes, the LED list, and the
 * pin code dialog accepting one new device and refusing another.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LEDBarLibrary;
using LEDBarLibrary.LEDRemote;
using LEDBarLibrary.LEDRemote.Message;
using LEDBarLibrary.LEDRemote.TCP;
using LEDBarLibrary.LEDRemote.UDP;
using Xunit;

namespace LEDBar.Tests
{
    /// <summary>
    /// A remote on this machine's loopback address.
    /// </summary>
    static class Remote
    {
        /// <summary>
        /// The discovery answer is expected on this local port, so Discover binds it before
        /// sending.
        /// </summary>
        const int AnswerPort = 8060;

        /// <summary>
        /// Sends a discovery broadcast's packet to the server; the answer, or null.
        /// </summary>
        public static string[] Discover(int tries = 3)
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, AnswerPort)))
            {
                // A missing answer raises SocketException after 1 s, caught below, so three tries
                // give up after about 3 s and return null.
                udp.Client.ReceiveTimeout = 1000;
                for (int i = 0; i < tries; i++)
                {
                    byte[] packet = Encoding.UTF8.GetBytes((int)Package.Message.BroadcastDiscover + "\n");
                    udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, UDPClient.Port));
                    try
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        // The empty last field in the expected answer comes from this split of a
                        // reply ending in a newline.
                        return Encoding.UTF8.GetString(udp.Receive(ref from)).Split('\n');
                    }
                    catch (SocketException)
                    {
                    }
                }
                return null;
            }
        }

        public static TcpClient Connect()
        {
            TcpClient client = null;
            // Retries until the server listens or Wait's 8 s run out, so the test does not race
            // the server's start.
            Assert.True(Wait.Until(() =>
            {
                try { client = new TcpClient("127.0.0.1", TCPServer.Port); return true; }
                catch (SocketException) { return false; }
            }));
            // A reply that never comes raises IOException after this time instead of blocking; the
            // refusal check lowers it to 1 s.
            client.ReceiveTimeout = 5000;
            return client;
        }

        /// <summary>
        /// Sends one packet (message, device id, mode, colour, select-all) and reads one reply.
        /// </summary>
        public static string[] Exchange(TcpClient client, Package.Message message, string device, string mode = "", string colour = "", string selectAll = "")
        {
            Send(client, message, device, mode, colour, selectAll);
            return Read(client);
        }

        public static void Send(TcpClient client, Package.Message message, string device, string mode = "", string colour = "", string selectAll = "")
        {
            // Example: ConnectReady from phone-1 with no other fields becomes the message number,
            // phone-1 and three empty fields, each ended by a newline.
            byte[] packet = Encoding.UTF8.GetBytes(string.Join("\n", (int)message, device, mode, colour, selectAll) + "\n");
            client.GetStream().Write(packet, 0, packet.Length);
        }

        public static string[] Read(TcpClient client)
        {
            var buffer = new byte[4096];
            // Takes whatever one read returns, up to 4096 bytes, as one whole reply.
            int size = client.GetStream().Read(buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer, 0, size).Split('\n');
        }
    }

    public class RemoteTests
    {
        [Fact]
        public void ShortOrUnnumberedPacketsGiveEmptyFieldsOrNoMessage()
        {
            // A two-field packet still yields its message, ConnectReady here, and the missing mode
            // field reads as empty.
            Assert.Equal((int)Package.Message.ConnectReady, Package.AnalysisMessage_TCP(Encoding.UTF8.GetBytes("2\nphone-2")));
            Assert.Equal("", Package.RemoteLEDMode);
            // A first field that is not a number gives 0.
            Assert.Equal(0, Package.AnalysisMessage_UDP(Encoding.UTF8.GetBytes("hello\n")));
        }

        [Fact]
        public void RemoteIsFoundPairedAndDrivesTheBar()
        {
            // phone-1 is saved as paired with pin 0042 and the mode starts at 1, so later changes
            // can be told apart.
            Package.PairedList.Clear();
            Package.PairedList["phone-1"] = "0042";
            Package.SavePairedList();
            LEDBarSetting.SetMode(1);
            var util = new Util();
            util.Start(true);
            try
            {
                string[] answer = Remote.Discover();
                // The answer carries the command code, the user name and MCU.
                Assert.Equal(new[] { ((int)Package.Command.ServerAnswerFindDeviceCommand).ToString(), Environment.UserName, "MCU", "" }, answer);

                using (TcpClient client = Remote.Connect())
                {
                    string[] reply = Remote.Exchange(client, Package.Message.ConnectReady, "phone-1");
                    Assert.Equal(((int)Package.Command.ServerPairedCommand).ToString(), reply[0]);
                    // A paired device gets its stored pin back in field 4.
                    Assert.Equal("0042", reply[4]);

                    reply = Remote.Exchange(client, Package.Message.SetBrightness, "phone-1", "3");
                    Assert.Equal(((int)Package.Command.ServerBrightnessCommand).ToString(), reply[0]);
                    // The mode is applied after the reply is sent, so it is polled rather than
                    // read at once.
                    Assert.True(Wait.Until(() => LEDBarSetting.GetMode() == 3));

                    reply = Remote.Exchange(client, Package.Message.SetBrightness, "phone-1", "breath");
                    Assert.Equal(((int)Package.Command.ServerBrightnessCommand).ToString(), reply[0]);
                    // A mode that is not a number is still answered, and field 7 reports the mode
                    // still at 3.
                    Assert.Equal("3", reply[7]);

                    string colours = "#FF000001,#FF000002,#FF000003,#FF000004,#FF000005,#FF000006";
                    // Six colours and select-all False turn the bar off: the mode goes back to 1,
                    // the list is saved keyed 1 to 6 and select-all is cleared.
                    Remote.Exchange(client, Package.Message.SinkLEDBarOff, "phone-1", "", colours, "False");
                    Assert.True(Wait.Until(() => LEDBarSetting.GetMode() == 1));
                    LEDBarSetting.LoadLEDNumList();
                    Assert.Equal("#FF000006", LEDBarSetting.LEDNumList["6"]);
                    Assert.False(LEDBarSetting.GetLedSelectAll());
                }

                // The ended session is released: the PC is found again and the device reconnects.
                Assert.Equal(answer, Remote.Discover());
                using (TcpClient client = Remote.Connect())
                    Assert.Equal(((int)Package.Command.ServerPairedCommand).ToString(), Remote.Exchange(client, Package.Message.ConnectReady, "phone-1")[0]);

                using (TcpClient client = Remote.Connect())
                {
                    string[] reply = Remote.Exchange(client, Package.Message.ConnectReady, "phone-2");
                    Assert.Equal(((int)Package.Command.ServerPinCodeCommand).ToString(), reply[0]);
                    // An unknown device gets a new pin code in field 4, and a window titled
                    // Pincode opens.
                    string pin = reply[4];
                    Assert.True(Wait.Until(() => MsgSender.CheckWindowExist("Pincode")));
                    // Enter answers the pin code box with its first button, Yes.
                    MsgSender.PostMsgToWindow("Pincode", 0x0100, 0x0D, 0);
                    // The answer to the dialog arrives unasked: field 5 is True and the pin is
                    // stored for phone-2.
                    reply = Remote.Read(client);
                    Assert.Equal(((int)Package.Command.ServerCheckPairedCommand).ToString(), reply[0]);
                    Assert.Equal("True", reply[5]);
                    Package.LoadPairedList();
                    Assert.Equal(pin, Package.PairedList["phone-2"]);
                }

                using (TcpClient client = Remote.Connect())
                {
                    Remote.Exchange(client, Package.Message.ConnectReady, "phone-3");
                    // The key N answers the pin code box with No; the closed box of phone-2 keeps its
                    // title here, so the key is sent until the new box has answered.
                    Assert.True(Wait.Until(() => MsgSender.PostMsgToWindow("Pincode", 0x0102, 'n', 0) && client.Available > 0));
                    string[] reply = Remote.Read(client);
                    Assert.Equal(((int)Package.Command.ServerCheckPairedCommand).ToString(), reply[0]);
                    Assert.Equal("False", reply[5]);
                    // After a refusal, further commands from phone-3 go unanswered: the read times
                    // out after 1 s and the mode stays at 1.
                    client.ReceiveTimeout = 1000;
                    Assert.Throws<System.IO.IOException>(() => Remote.Exchange(client, Package.Message.SetBrightness, "phone-3", "3"));
                    Assert.Equal(1, LEDBarSetting.GetMode());
                }
            }
            finally
            {
                // Stopped in finally so the server ends even when an assertion fails.
                util.Stop();
            }
        }
    }
}
