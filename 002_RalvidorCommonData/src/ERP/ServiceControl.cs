/*
 * Hosts and connects WCF services over TCP, named pipes, or loopback TCP (Embedded). Server and
 * client build the same URI from the contract's type name, so the client's T must have the same
 * name as the server's contract I, and both must use the same port. TryFindServicePC probes LAN
 * workstations for a reachable service, StartService opens a host around a new T, and
 * ConnectService returns a client proxy. Both sides use matching transport security: Windows
 * credentials with encrypt-and-sign.
 */
namespace Ralvidor.CommonData.ERP
{
  using System;
  using System.ServiceModel;
  using System.ServiceModel.Description;
  using System.ServiceModel.Discovery;
  using Ralvidor.CommonData.Lan;
  using System.ServiceModel.Channels;
  using System.Linq;
  using System.Net;
  using System.Net.Security;

  public class ServiceControl
  {
    public enum BindingType
    {
      Tcp,
      Pipe,
      /// <summary>
      /// The stimulus program on the same PC: TCP on the loopback address, without discovery.
      /// </summary>
      Embedded
    }

    /// <summary>
    /// Clears the address cache, lists workstations, and for each one runs getService and check
    /// under TimeoutOperation with a two-second limit. The first PC that yields a non-null address
    /// wins. Exceptions from a single PC are swallowed and the next PC is tried. A failure in
    /// listing, or no match at all, returns false with ipAdress left null.
    /// </summary>
    public static bool TryFindServicePC<T>(Func<string,T> getService, Action<T> check, out string ipAdress)
    {
      ipAdress = null;
      try
      {
        IpAdressHelper.ClearCash();
        var pcs = LanComputersInfo.GetServerList(LanComputersInfo.SV_101_TYPES.SV_TYPE_WORKSTATION);
        foreach (var pc in pcs)
        {
          for (int i = 0; i < 1; i++)
          {
            try
            {
              var ip = TimeoutOperation.StartTimeoutOperation<string>(TimeSpan.FromSeconds(2),
                () =>
                {
                  var service = getService(pc.IpAddress);
                  check(service);
                  return pc.IpAddress;
                });
              if (ip != null)
              {
                ipAdress = ip;
                return true;
              }
            }
            catch (Exception)
            {
            }
          }
        }
      }
      catch (Exception)
      {
      }
      return false;
    }

    /// <summary>
    /// The instance is created before the try block, so the caller receives it even when the method
    /// returns null. WCF's ServiceHost(object, Uri) constructor requires the service class to run
    /// in single-instance mode. For Pipe, ip and port are ignored.
    /// </summary>
    public static ServiceHost StartService<T,I>(BindingType type, out T instance, string ip = null, int port = 8000) where T : new()
    {
      ServiceHost serviceHost = null;
      instance = new T();
      try
      {
        if (type == BindingType.Embedded)
          ip = IPAddress.Loopback.ToString();
        string uri = null;
        switch (type)
        {
          case BindingType.Tcp:
          case BindingType.Embedded:
            uri = string.Format("net.tcp://{0}:{1}/" + typeof (I).Name, ip, port);
            break;
          case BindingType.Pipe:
            uri = string.Format("net.pipe://localhost/" + typeof(I).Name);
            break;
        }
        serviceHost = new ServiceHost(instance, new Uri(uri));

        switch (type)
        {
          case BindingType.Tcp:
          case BindingType.Embedded:
            // Allows messages of up to 1024^3 bytes (1 GiB) and lifts all XML reader quotas. The
            // client binding in ConnectService sets the same limits.
            var tcp = new NetTcpBinding()
            {
              MaxReceivedMessageSize = 1024*1024*1024,
              ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
            };
            tcp.TransactionFlow = false;
            tcp.HostNameComparisonMode = HostNameComparisonMode.Exact;
            tcp.Security.Transport.ProtectionLevel = ProtectionLevel.EncryptAndSign;
            tcp.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            tcp.Security.Mode = SecurityMode.Transport;

            serviceHost.AddServiceEndpoint(typeof (I), tcp, string.Empty);
            // Embedded stops here, so only Tcp gets UDP discovery.
            if (type == BindingType.Embedded)
              break;
            serviceHost.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
            try
            {
              serviceHost.AddServiceEndpoint(new UdpDiscoveryEndpoint());
            }
            catch (InvalidOperationException)
            {
              // A runtime without the discovery service (Mono) hosts without it; clients then
              // connect by the address alone.
            }
            break;
          case BindingType.Pipe:
            var pipe = new NetNamedPipeBinding()
            {
              MaxReceivedMessageSize = 1024*1024*1024,
            };

            serviceHost.AddServiceEndpoint(typeof (I), pipe, string.Empty);
            break;
        }
        // Single() throws unless the description holds exactly one ServiceDebugBehavior; that
        // exception falls into the catch, which returns null. Otherwise exception details are sent
        // to clients inside faults.
        serviceHost.Description.Behaviors.OfType<ServiceDebugBehavior>().Single().IncludeExceptionDetailInFaults = true;
        serviceHost.Open();
        return serviceHost;
      }
      catch (Exception)
      {
        // Any failure while building or opening the host yields null, so callers must check for
        // null before use.
        return null;
      }
    }

    /// <summary>
    /// Builds the same URI as StartService and applies the one timeout to close, open, receive and
    /// send. CreateChannel only builds the proxy, so connection or security errors surface on the
    /// first call made through it.
    /// </summary>
    public static T ConnectService<T>(BindingType type, TimeSpan timeout, string ip = null, int port = 8000)
    {
      if (type == BindingType.Embedded)
        ip = IPAddress.Loopback.ToString();
      string uri = null;
      Binding binding = null;
      switch (type)
      {
        case BindingType.Tcp:
        case BindingType.Embedded:
          uri = string.Format("net.tcp://{0}:{1}/" + typeof(T).Name, ip, port);
          break;
        case BindingType.Pipe:
          uri = string.Format("net.pipe://localhost/" + typeof(T).Name);
          break;
      }
      switch (type)
      {
        case BindingType.Tcp:
        case BindingType.Embedded:
          binding = new NetTcpBinding()
          {
            CloseTimeout = timeout,
            OpenTimeout = timeout,
            ReceiveTimeout = timeout,
            SendTimeout = timeout,
            MaxReceivedMessageSize = 1024 * 1024 * 1024,
            ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
            TransactionFlow = false,
            Security =
            {
              Transport =
              {
                ProtectionLevel = ProtectionLevel.EncryptAndSign,
                ClientCredentialType = TcpClientCredentialType.Windows,
              },
              Mode = SecurityMode.Transport
            },
          };
          break;
        case BindingType.Pipe:
          binding = new NetNamedPipeBinding()
          {
            CloseTimeout = timeout,
            OpenTimeout = timeout,
            ReceiveTimeout = timeout,
            SendTimeout = timeout,
            MaxReceivedMessageSize = 1024 * 1024 * 1024,
          };
          break;
      }

      return ChannelFactory<T>.CreateChannel(binding,
          new EndpointAddress(uri));
    }
  }
}
