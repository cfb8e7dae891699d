/*
 * Listens for UDP datagrams on a port and raises OnReceive, with no payload, for each one sent
 * from an address other than this machine's own. Each callback starts the next asynchronous
 * receive, so listening goes on.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Ralvidor.CommonData.Lan
{
	/// <summary>
	/// receive udp package
	/// </summary>
	public class Receiver
	{
		private readonly UdpClient udp;
		public event Action OnReceive;
		private int port = 15000;
		public Receiver(int port = 15000)
		{
			this.port = port;
			udp = new UdpClient(port);
		}

		public void StartListening()
		{
			udp.BeginReceive(Receive, new object());
		}



		private void Receive(IAsyncResult ar)
		{
			System.Net.IPEndPoint ip = new System.Net.IPEndPoint(System.Net.IPAddress.Any, port);
			byte[] bytes = udp.EndReceive(ar, ref ip);
			if (OnReceive != null)
			{
				if (!IpAdressHelper.IsOwnIp(ip.Address.ToString()))
				{
					OnReceive();
				}
			}
			string message = Encoding.UTF8.GetString(bytes);
			StartListening();
		}
	}
}
