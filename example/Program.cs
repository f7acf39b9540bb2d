using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using JsonParse;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCPClient;

namespace Example
{
    public class Program
    {
        /// <summary>
        /// Sends each argument over loopback TCP to its own client, which keeps each received piece
        /// in a BufferData, pushes its text into JsonParse and prints the objects that JsonPop returns.
        /// </summary>
        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect(listener.LocalEndpoint);
            var server = listener.AcceptSocket();
            var parser = new JsonParse<JObject>();
            var buffer = new byte[65536];

            foreach (var arg in args)
            {
                server.Send(Encoding.UTF8.GetBytes(arg));
                var piece = new BufferData(client, buffer[..client.Receive(buffer)]);
                piece.RemoteEndPoint = piece.WorkSocket.RemoteEndPoint;
                parser.JsonPush(Encoding.UTF8.GetString(piece.Data));
                foreach (var obj in parser.JsonPop())
                {
                    Console.WriteLine(piece.RemoteEndPoint + " " + piece.TimeFlag.ToString("O") + " " + obj.ToString(Formatting.None));
                }
            }
        }
    }
}
