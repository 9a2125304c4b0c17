using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LEDBarLibrary.LEDRemote.UDP
{
    /// <summary>
    /// The discovery socket: receives the remote's broadcasts on all local addresses and sends
    /// the answers. Stop ends the receive thread.
    /// </summary>
    public class UDPClient
    {
        public const int Port = 8050;

        public delegate void RecievedDataHandler(byte[] data, EndPoint remoteEndpoint);
        public event RecievedDataHandler OnRecievedData;

        private UdpClient Client;

        public void Start()
        {
            Client = new UdpClient(new IPEndPoint(IPAddress.Any, Port));
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            Client.Close();
        }

        public void Send(byte[] data, EndPoint remoteEndpoint)
        {
            Client.Send(data, data.Length, (IPEndPoint)remoteEndpoint);
        }

        private void Receive()
        {
            try
            {
                while (true)
                {
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = Client.Receive(ref remote);
                    OnRecievedData?.Invoke(data, remote);
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
