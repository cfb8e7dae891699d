/*
 * Finds IERPManagerService hosts on the local network by a five-second WS-Discovery probe over
 * UDP, then connects to each found endpoint over TCP with a five-second timeout. It asks each
 * endpoint for its PCData and raises OnReceive once per answering host, with IP set from the
 * discovered address.
 */
using Ralvidor.CommonData.ERP;
using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;

namespace Ralvidor.CommonData.Lan
{
	public class BroadcastReceiver
	{
		public event Action<PCData> OnReceive;
		/// <summary>
		/// точка запуска поиска
		/// </summary>
		public void Start()
		{
			DiscoveryClient httpDiscoveryClientProxy = new DiscoveryClient(new UdpDiscoveryEndpoint());
			FindResponse findResponse = httpDiscoveryClientProxy.Find(new FindCriteria(typeof(IERPManagerService))
			{
				Duration = TimeSpan.FromSeconds(5)
			});
			httpDiscoveryClientProxy.Close();
			foreach (EndpointDiscoveryMetadata endpointDiscoveryMetadata in findResponse.Endpoints)
			{
				PCData pcInfo = null;
				try
				{
					IERPManagerService iMyService = ServiceControl.ConnectService<IERPManagerService>(ServiceControl.BindingType.Tcp, TimeSpan.FromSeconds(5), endpointDiscoveryMetadata.Address.Uri.Host, endpointDiscoveryMetadata.Address.Uri.Port);
					pcInfo = iMyService.GetInfo();
					(iMyService as ICommunicationObject).Close();
				}
				catch (Exception)
				{
				}

				// A host whose connection or GetInfo call failed is skipped silently, because the
				// empty catch leaves pcInfo null.
				if (pcInfo != null)
				{
					pcInfo.IP = endpointDiscoveryMetadata.Address.Uri.Host.ToString();
					OnReceive(pcInfo);
				}
			}
		}
	}
}
