using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LEDBarLibrary.LEDRemote.TCP
{
    /// <summary>
    /// Listens for the remote on all local addresses. Each accepted connection is handed on as a
    /// TCPSession; closing the server ends the accept thread.
    /// </summary>
    public class TCPServer
    {
        public const int Port = 8055;

        public delegate void ConnectedHandler(TCPSession session);
        public delegate void DisconnectedHandler(TCPSession session);
        public event ConnectedHandler OnConnected;
        /// <summary>
        /// Raised when a session this server accepted drops.
        /// </summary>
        public event DisconnectedHandler OnDisconnected;

        private TcpListener Listener;

        public void Start()
        {
            Listener = new TcpListener(IPAddress.Any, Port);
            Listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Close()
        {
            Listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TCPSession session = new TCPSession(Listener.AcceptTcpClient());
                    session.OnDisconnected += s => OnDisconnected?.Invoke(s);
                    OnConnected?.Invoke(session);
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
                // Thrown by AcceptTcpClient once the listener is stopped.
            }
        }
    }
}
