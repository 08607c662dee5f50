// Stand-in for the VNIB box, a device: answers NMEA configuration packets over UDP on 127.0.0.1,
// holding the last Set packet it accepted. It is not the box's own code.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Torrimex.Navsuite.Vnib
{
    /// <summary>
    /// Listens for configuration packets and answers each with one datagram to its sender
    /// </summary>
    public class VnibStandIn : IDisposable
    {
        private const string _ResultFalse = "<NavBridge><Result>false</Result></NavBridge>";
        private const string _ResultTrue = "<NavBridge><Result>true</Result></NavBridge>";

        private readonly UdpClient _Client;
        private volatile string _Configuration;
        private volatile bool _Stopped;

        /// <summary>
        /// Starts listening on 127.0.0.1 at the given port
        /// </summary>
        /// <param name="port">UDP port to listen on</param>
        public VnibStandIn(int port)
        {
            _Client = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Thread listener = new Thread(Listen);
            listener.IsBackground = true;
            listener.Start();
        }

        /// <summary>
        /// The last Set packet accepted, as it was received; null when none was
        /// </summary>
        public string Configuration
        {
            get
            {
                return _Configuration;
            }
        }

        /// <summary>
        /// Stops listening
        /// </summary>
        public void Dispose()
        {
            _Stopped = true;
            _Client.Close();
        }

        private void Listen()
        {
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] packet;
                try
                {
                    packet = _Client.Receive(ref sender);
                }
                catch (Exception exception) when (exception is SocketException || exception is ObjectDisposedException)
                {
                    return;
                }
                if (_Stopped)
                {
                    // Dispose closed the socket, which can end the receive with no packet
                    return;
                }

                string request = Encoding.ASCII.GetString(packet);
                string answer = Answer(request);
                Console.WriteLine("Received from " + sender + ":\n" + request + "\nAnswered:\n" + answer + "\n");
                byte[] reply = Encoding.ASCII.GetBytes(answer);
                _Client.Send(reply, reply.Length, sender);
            }
        }

        private string Answer(string request)
        {
            if (request.Contains("Request:Get"))
            {
                return _Configuration ?? _ResultFalse;
            }
            if (request.Contains("Request:Set"))
            {
                try
                {
                    new XmlDocument().LoadXml(request);
                }
                catch (XmlException)
                {
                    return _ResultFalse;
                }
                _Configuration = request;
                return _ResultTrue;
            }
            return _ResultFalse;
        }
    }
}
