using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;

using Ralvidor.CommonData.XmlSerialization;

namespace Ralvidor.CommonData.Lan
{
	/// <summary>
	/// send udp package
	/// </summary>
	public class BroadcastSender<T> where T : class
	{
		byte[] data;
		private int port = 15000;
		/// <summary>
		/// The payload is serialised once to UTF-8 XML here, and null data sends an empty datagram.
		/// </summary>
		public BroadcastSender(T _data = null, int port = 15000)
		{
			this.port = port;
			if (_data != null)
			{
				string xml = XmlSerializerService.SerializeObject(_data);
				data = Encoding.UTF8.GetBytes(xml);
			}
			else
			{
				data = new byte[] { };
			}
		}

		public void Send()
		{
			UdpClient udp = new UdpClient();
			// Uses the limited broadcast address, so the datagram stays on the local subnet.
			// The appSettings key BroadcastAddress can name another address, such as 127.0.0.1.
			IPEndPoint ip = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["BroadcastAddress"] ?? IPAddress.Broadcast.ToString()), port);
			udp.Send(data, data.Length, ip);
			udp.Close();
		}
	}
}
