/*
 * Uses UPnP to forward the server's listening ports from the internet box to this machine. An SSDP
 * search finds the box, whose description gives the WANIPConnection service type and control URL.
 * These are kept in fields and used by every SOAP call, so OpenPortsAsync must succeed before
 * CleanUpAsync can delete anything. Opened ports are remembered in a locked list and cleared on
 * cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using logger;

namespace EmbeddedHttpServer
{
	/// <summary>
	/// Ouvre les ports d'écoute du serveur sur la box internet (UPnP IGD : recherche SSDP, puis AddPortMapping) et les referme
	/// </summary>
	public class UPNPBoxManager
	{
		/// <summary>
		/// Où envoyer la recherche SSDP (par défaut l'adresse multicast standard)
		/// </summary>
		public static IPEndPoint SSDPEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

		public readonly bool IsTLR;
		public readonly string ServiceName;
		/// <summary>
		/// Ports mapped so far, without duplicates; read and changed only under its own lock.
		/// </summary>
		private readonly List<int> _OpenedPorts = new List<int>();
		private string _ControlURL, _ServiceType;

		public UPNPBoxManager(bool isTLR, string serviceName)
		{
			IsTLR = isTLR;
			ServiceName = serviceName;
		}

		/// <summary>
		/// Demande à la box de rediriger chaque port d'écoute vers l'adresse de ce poste pour leaseMinutes minutes
		/// </summary>
		public async Task OpenPortsAsync(ULog logs, ListenAddressDirective[] listens, CancellationToken ct, int leaseMinutes)
		{
			try
			{
				// Also fills _ServiceType and _ControlURL, which SoapAsync needs.
				var lanIP = await FindBoxAsync(ct);
				if (lanIP == null)
				{
					logs.Warning("box internet introuvable (UPnP), les ports ne sont pas ouverts");
					return;
				}
				// Several addresses on one port give a single mapping, with the external port
				// equal to the internal one.
				foreach (var port in listens.Select(l => l.Port).Distinct())
				{
					await SoapAsync("AddPortMapping", "<NewRemoteHost></NewRemoteHost><NewExternalPort>" + port + "</NewExternalPort><NewProtocol>TCP</NewProtocol><NewInternalPort>" + port
						+ "</NewInternalPort><NewInternalClient>" + lanIP + "</NewInternalClient><NewEnabled>1</NewEnabled><NewPortMappingDescription>" + SecurityElement.Escape(ServiceName)
						+ "</NewPortMappingDescription><NewLeaseDuration>" + leaseMinutes * 60 + "</NewLeaseDuration>");
					lock (_OpenedPorts) if (!_OpenedPorts.Contains(port)) _OpenedPorts.Add(port);
					logs.Info("port {0} de la box redirigé vers {1}:{0}", port, lanIP);
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and not thrown, so the server keeps running without the
				// mapping.
				logs.Error(ex, "ouverture des ports sur la box internet (UPnP)");
			}
		}

		/// <summary>
		/// Supprime les redirections ouvertes
		/// </summary>
		public async Task CleanUpAsync()
		{
			int[] ports;
			lock (_OpenedPorts)
			{
				// The list is copied and emptied under the lock, and the network calls run outside
				// it.
				ports = _OpenedPorts.ToArray();
				_OpenedPorts.Clear();
			}
			foreach (var port in ports)
				await SoapAsync("DeletePortMapping", "<NewRemoteHost></NewRemoteHost><NewExternalPort>" + port + "</NewExternalPort><NewProtocol>TCP</NewProtocol>");
		}

		/// <summary>
		/// Recherche SSDP de la box, lecture de sa description : l'URL de contrôle WANIPConnection ; rend l'adresse de ce poste vue de la box (null sans box)
		/// </summary>
		private async Task<IPAddress> FindBoxAsync(CancellationToken ct)
		{
			using (var udp = new UdpClient(SSDPEndPoint.AddressFamily))
			{
				var search = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: " + SSDPEndPoint + "\r\nMAN: \"ssdp:discover\"\r\nMX: 2\r\nST: urn:schemas-upnp-org:service:WANIPConnection:1\r\n\r\n");
				// MX 2 lets the box wait up to 2 seconds before answering, within the 3-second
				// wait below.
				await udp.SendAsync(search, search.Length, SSDPEndPoint);
				var receive = udp.ReceiveAsync();
				// With no answer in 3 seconds, or a cancelled token (the cancelled delay finishes
				// first), there is no box and the result is null.
				if (await Task.WhenAny(receive, Task.Delay(3000, ct)) != receive) return null;
				// The Location header, found case-insensitively on any line of the answer, gives
				// the description's URL.
				var location = new Uri(Regex.Match(Encoding.ASCII.GetString(receive.Result.Buffer), @"(?im)^location:\s*(\S+)").Groups[1].Value);
				using (var web = new WebClient())
				{
					var description = XDocument.Parse(await web.DownloadStringTaskAsync(location));
					var service = description.Descendants().Where(e => e.Name.LocalName == "service")
						.First(s => s.Elements().Any(e => e.Name.LocalName == "serviceType" && e.Value.Contains("WANIPConnection")));
					_ServiceType = service.Elements().First(e => e.Name.LocalName == "serviceType").Value;
					// The control URL may be relative, so it is resolved against the description's
					// URL.
					_ControlURL = new Uri(location, service.Elements().First(e => e.Name.LocalName == "controlURL").Value).ToString();
				}
				udp.Connect(location.Host, location.Port);
				// Connecting a UDP socket sends nothing but makes the OS choose the local address
				// routed toward the box, which is the address the box must forward to.
				return ((IPEndPoint)udp.Client.LocalEndPoint).Address;
			}
		}

		private async Task SoapAsync(string action, string arguments)
		{
			using (var web = new WebClient())
			{
				web.Headers["Content-Type"] = "text/xml; charset=\"utf-8\"";
				// The SOAPAction header is the quoted service type and action joined by #.
				web.Headers["SOAPAction"] = "\"" + _ServiceType + "#" + action + "\"";
				await web.UploadStringTaskAsync(_ControlURL, "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body><u:"
					+ action + " xmlns:u=\"" + _ServiceType + "\">" + arguments + "</u:" + action + "></s:Body></s:Envelope>");
			}
		}
	}
}
