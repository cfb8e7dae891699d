/*
 * Tests the LAN helpers: a broadcast sender, a receiver that ignores datagrams from this host's
 * own addresses, the IP lookup helpers, and starting an ERP program. The sender runs inside a
 * separate application domain that reads this test assembly's config file, with the listener's
 * port passed in through domain data. The listener then decodes the received datagram as XML. The
 * receiver test counts callbacks from senders bound to different loopback addresses.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ralvidor.CommonData.ERP;
using Ralvidor.CommonData.Lan;
using Ralvidor.CommonData.XmlSerialization;
using Xunit;

namespace CommonData.Tests
{
	public class LanTests
	{
		// A port no other socket uses now, so runs side by side do not collide.
		static int FreePort()
		{
			// Port 0 lets the OS pick a free port. The probe is disposed on return, which releases
			// the port for the Receiver to bind.
			using (var probe = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
				return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
		}

		// Runs in a domain that reads this assembly's App.config, whose BroadcastAddress points the
		// sender at this machine; it refuses to send anywhere else.
		static void SendPcData()
		{
			if (ConfigurationManager.AppSettings["BroadcastAddress"] != "127.0.0.1")
				throw new InvalidOperationException("BroadcastAddress is not 127.0.0.1");
			// The port comes from the domain data the test sets before DoCallBack. The unboxing
			// cast needs the int stored there.
			new BroadcastSender<PCData>(new PCData { MachineName = "stim-pc" }, (int)AppDomain.CurrentDomain.GetData("port")).Send();
		}

		[Fact]
		public void BroadcastSender_SendsXmlDatagramToConfiguredAddress()
		{
			using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				string bin = Path.GetDirectoryName(typeof(LanTests).Assembly.Location);
				// Setting ConfigurationFile makes ConfigurationManager in the new domain read this
				// assembly's config rather than the test runner's.
				var setup = new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = typeof(LanTests).Assembly.Location + ".config" };
				AppDomain domain = AppDomain.CreateDomain("lan", null, setup);
				domain.SetData("port", ((IPEndPoint)listener.Client.LocalEndPoint).Port);
				// Unloading in finally releases the domain even when the address guard throws.
				try { domain.DoCallBack(SendPcData); }
				finally { AppDomain.Unload(domain); }

				// With the timeout, Receive throws after five seconds instead of blocking forever
				// when nothing arrives.
				listener.Client.ReceiveTimeout = 5000;
				var from = new IPEndPoint(IPAddress.Any, 0);
				byte[] data = listener.Receive(ref from);
				Assert.True(XmlSerializerService.TryDeserialize(Encoding.UTF8.GetString(data), out PCData pc));
				Assert.Equal("stim-pc", pc.MachineName);
			}
		}

		static void SendFrom(string source, int port)
		{
			// Binding the sending socket to an explicit address fixes the source address the
			// receiver sees and compares.
			using (var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(source), 0)))
				udp.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, port));
		}

		[Fact]
		public void Receiver_RaisesForForeignSendersOnlyAndKeepsListening()
		{
			int port = FreePort();
			var receiver = new Receiver(port);
			int count = 0;
			receiver.OnReceive += () => Interlocked.Increment(ref count);
			receiver.StartListening();

			// 127.0.0.2 is not among this host's addresses, 127.0.0.1 is whenever the host name
			// resolves to it.
			bool loopbackOwn = IpAdressHelper.IsOwnIp("127.0.0.1");
			Assert.False(IpAdressHelper.IsOwnIp("127.0.0.2"));
			SendFrom("127.0.0.1", port);
			SendFrom("127.0.0.2", port);
			SendFrom("127.0.0.2", port);
			int expected = loopbackOwn ? 2 : 3;
			// Counted rather than signalled: two datagrams may be handled before this thread looks.
			Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref count) >= expected, 5000));
			// The pause lets any wrongly raised extra event arrive before the exact count is
			// checked.
			Thread.Sleep(200);
			Assert.Equal(expected, count);
		}

		[Fact]
		public void IpAdressHelper_ResolvesLoopbackAndCachesTheAnswer()
		{
			Assert.Contains("127.0.0.1", IpAdressHelper.GetIpList("localhost"));
			Assert.Equal("127.0.0.1", IpAdressHelper.GetReverseDNS("localhost", 3000));
			// The zero-timeout call must give the same answer, taken from the result kept by the
			// previous call.
			Assert.Equal("127.0.0.1", IpAdressHelper.GetReverseDNS("localhost", 0));
			// The zero-padded spelling is expected not to match, so the comparison is on the text
			// as written.
			Assert.False(IpAdressHelper.IsOwnIp("127.000.000.001"));
			Assert.All(IpAdressHelper.GetPhysicalIPAdresses(), ip => Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(ip).AddressFamily));
		}

		[Fact]
		public void ErpManagerService_TryStart_TakesTheStartedProgramUnderAnyName()
		{
			string program = Path.GetTempFileName();
			File.WriteAllText(program, "#!/bin/sh\nsleep 5\n");
			// The script sleeps 5 s and needs chmod, so this test assumes a Unix-like host.
			System.Diagnostics.Process.Start("chmod", "+x " + program).WaitForExit();
			var service = new ERPManagerService { ERPPath = program };
			var start = System.Threading.Tasks.Task.Run(() => service.TryStart());
			// The 3 s limit is shorter than the script's 5 s sleep, so TryStart must return true
			// while the process is still running, not after it exits.
			Assert.True(start.Wait(3000));
			Assert.True(start.Result);
		}
	}
}
