using System;
using System.Net.Sockets;
using System.Threading;

namespace LEDBarLibrary.LEDRemote.TCP
{
    /// <summary>
    /// One connection with the remote. Each read is handed on as one packet; the session ends
    /// when the remote closes it or Close is called.
    /// </summary>
    public class TCPSession
    {
        const int BufferSize = 4096;

        public delegate void DataReceivedHandler(byte[] data, int datasize);
        public delegate void DisconnectedHandler(TCPSession session);
        public event DataReceivedHandler OnDataReceived;
        public event DisconnectedHandler OnDisconnected;

        public TcpClient tcpClient { get; private set; }

        public TCPSession(TcpClient client)
        {
            tcpClient = client;
        }

        public void start()
        {
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public void Write(byte[] data, int offset, int size, string command)
        {
            try
            {
                tcpClient.GetStream().Write(data, offset, size);
            }
            catch (Exception)
            {
                Console.WriteLine("TCPSession: sending " + command + " failed");
            }
        }

        public void Close()
        {
            tcpClient.Close();
        }

        private void Receive()
        {
            byte[] buffer = new byte[BufferSize];
            try
            {
                NetworkStream stream = tcpClient.GetStream();
                int size;
                while ((size = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] data = new byte[size];
                    Array.Copy(buffer, data, size);
                    OnDataReceived?.Invoke(data, size);
                }
            }
            catch (Exception)
            {
                // A closed or reset connection ends the session like a clean close.
            }
            tcpClient.Close();
            OnDisconnected?.Invoke(this);
        }
    }
}
