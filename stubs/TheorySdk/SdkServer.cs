// Stand-in for the theory SDK, the desktop tool that hands a custom theory under development to the
// game (Controller/SdkConnection.cs, View/CustomTheorySdkPopup.cs). The game is the TCP client, so
// this listens on 127.0.0.1. Each message is one UTF-8 line of JSON {"Item1":id,"Item2":command,
// "Item3":data}: this sends SetDevelopmentTheoryScript and ExecuteScript, the game answers with Log
// and Result.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace TheorySdk
{
    public class SdkServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly object _sendMutex = new object();
        private StreamWriter _writer;
        private long _messageId;

        /// <summary>
        /// Called with the command and the data of each message the game sends.
        /// </summary>
        public Action<string, string> Received;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Port 0 takes a free port.
        /// </summary>
        public SdkServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
        }

        /// <summary>
        /// Waits for the game to connect, sends it the script as the development theory and reads
        /// what it sends back until it disconnects.
        /// </summary>
        public async Task ServeAsync(string script)
        {
            using (var client = await _listener.AcceptTcpClientAsync())
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                lock (_sendMutex)
                {
                    _writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n" };
                }

                Send("SetDevelopmentTheoryScript", script);

                try
                {
                    string line;
                    // An empty line or the end of the stream means the game is gone.
                    while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync()))
                    {
                        var message = JsonSerializer.Deserialize<Tuple<long, string, string>>(line);
                        Received?.Invoke(message.Item2, message.Item3);
                    }
                }
                catch (IOException)
                { }

                lock (_sendMutex)
                {
                    _writer = null;
                }
            }
        }

        /// <summary>
        /// Returns the id of the message sent, or -1 when no game is connected.
        /// </summary>
        public long Send(string command, string data)
        {
            lock (_sendMutex)
            {
                if (_writer == null)
                {
                    return -1;
                }

                var id = _messageId++;
                _writer.WriteLine(JsonSerializer.Serialize(Tuple.Create(id, command, data)));
                _writer.Flush();
                return id;
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
