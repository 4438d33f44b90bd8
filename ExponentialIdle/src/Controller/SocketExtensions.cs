using System.Net.Sockets;

namespace ExponentialIdle.Controller
{
	public static class SocketExtensions
	{
		/// <summary>
		/// Turns on TCP keep-alive: the first probe after time milliseconds without traffic, then
		/// one every interval milliseconds. The socket options count whole seconds.
		/// </summary>
		public static void SetKeepAliveEx(this Socket socket, int time, int interval)
		{
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
			socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, time / 1000);
			socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, interval / 1000);
		}
	}
}
