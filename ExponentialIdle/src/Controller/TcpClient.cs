using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace ExponentialIdle.Controller
{
	/// <summary>
	/// Each message is one text line. A connection gets its own sender and receiver threads.
	/// </summary>
	public class TcpClient : IDisposable
	{
		public bool IsConnected
		{
			get
			{
				lock (_clientMutex)
				{
					return _client?.Connected ?? false;
				}
			}
		}

		public delegate void MessageReceivedDelegate(string message);
		public TcpClientStateDelegate Connected;
		public TcpClientStateDelegate Disconnected;
		public MessageReceivedDelegate MessageReceived;
		public delegate void TcpClientStateDelegate();
		private BlockingCollection<string> _messageQueue = new BlockingCollection<string>();
		private Thread _clientThread;
		// Variables need to be protected with the mutex while accessing them from the main thread
		private object _clientMutex = new object();
		private System.Net.Sockets.TcpClient _client;
		// Variables need to be protected with the mutex while accessing them from the main thread
		private object _messageQueueMutex = new object();

		public TcpClient()
		{ }

		public async Task ConnectAsync(string ipAddressString, int port)
		{
			// An unparsable address returns without connecting and without an exception.
			if (IPAddress.TryParse(ipAddressString, out IPAddress ipAddress))
			{
				lock (_clientMutex)
				{
					_client = new System.Net.Sockets.TcpClient();
				}

				await _client.ConnectAsync(ipAddress, port);
				SocketExtensions.SetKeepAliveEx(_client.Client, 5000, 5000);
				Connected?.Invoke();
				_clientThread = new Thread(ClientThread);
				_clientThread.Start();
			}
		}

		public void SendMessage(string message)
		{
			lock (_messageQueueMutex)
			{
				// Messages sent while no queue exists, before connecting or after a disconnect,
				// are dropped.
				_messageQueue?.Add(message);
			}
		}

		public void Dispose()
		{
			lock (_clientMutex)
			{
				_client?.Close();
			}
			// Closing the socket makes the pending read fail, which lets the client thread finish
			// before Join returns.
			_clientThread?.Join();
		}

		public void ClientThread()
		{
			try
			{
				while (true)
				{
					lock (_messageQueueMutex)
					{
						_messageQueue = new BlockingCollection<string>();
					}

					NetworkStream stream = _client.GetStream();

					var messageSender = new Thread(() =>
					{
						StreamWriter writer = new StreamWriter(stream);
						// The end of this loop after a BlockingCollection is marked as CompleteAdding
						foreach (string message in _messageQueue.GetConsumingEnumerable())
						{
							try
							{
								writer.WriteLine(message);
								writer.Flush();
							}
							catch (Exception)
							{
								// Ignore errors, there will always be an exception in the receive thread
							}
						}
					});

					var messageReceiver = new Thread(() =>
					{
						StreamReader reader = new StreamReader(stream);
						try
						{
							while (true)
							{
								// Will return null when the client closes the connection
								string message = reader.ReadLine();
								// An empty line also ends the connection, so messages must never
								// be empty.
								if (string.IsNullOrEmpty(message))
								{
									break;
								}
								MessageReceived?.Invoke(message);
							}
						}
						catch (Exception)
						{
							// Here we also ignore the errors because when a connection is closed, an
							// exception is thrown while receiving but not while sending (with one packet).
						}
					});

					messageSender.Start();
					messageReceiver.Start();
					// The receiver ending means the connection is gone. Only then is the queue
					// completed, so the sender flushes what is left and exits before the socket
					// closes.
					messageReceiver.Join();
					// Will stop the foreach loop at the end of the sender thread
					_messageQueue.CompleteAdding();
					messageSender.Join();

					_client.Close();
					lock (_clientMutex)
					{
						_client = null;
					}

					lock (_messageQueueMutex)
					{
						_messageQueue = null;
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}

			// Raised whenever the client thread ends, whether the connection closed or an
			// exception was caught.
			Disconnected?.Invoke();
			// Reset for the next connection
			lock (_clientMutex)
			{
				_client = null;
			}

			lock (_messageQueueMutex)
			{
				_messageQueue = null;
			}
		}
	}
}
