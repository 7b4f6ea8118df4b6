// STAND-IN : une box internet UPnP (IGD) sur la boucle locale, à la place de l'appareil qu'on n'a pas ici.
// Elle répond à la recherche SSDP (M-SEARCH) par l'adresse de sa description, sert cette description (service
// WANIPConnection), exécute AddPortMapping et DeletePortMapping, garde les redirections et les écrit sur la console.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace BoxUPnP
{
	public class Box
	{
		const string Service = "urn:schemas-upnp-org:service:WANIPConnection:1";
		/// <summary>
		/// Redirections : port externe → "client:port interne description (durée s)"
		/// </summary>
		public readonly ConcurrentDictionary<int, string> Mappings = new ConcurrentDictionary<int, string>();
		/// <summary>
		/// Nombre de AddPortMapping reçus
		/// </summary>
		public int Additions;
		public readonly int SSDPPort;
		private readonly UdpClient _Ssdp;
		private readonly HttpListener _Http = new HttpListener();
		private readonly string _Racine;

		public Box(int ssdpPort)
		{
			_Ssdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, ssdpPort));
			SSDPPort = ((IPEndPoint)_Ssdp.Client.LocalEndPoint).Port;
			var libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			_Racine = "http://127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port + "/";
			libre.Stop();
			_Http.Prefixes.Add(_Racine);
		}

		public void Start()
		{
			_Http.Start();
			Task.Run(RepondreSsdp);
			Task.Run(RepondreHttp);
		}

		private async Task RepondreSsdp()
		{
			while (true)
			{
				var recu = await _Ssdp.ReceiveAsync();
				// Any datagram starting with M-SEARCH is answered with the WANIPConnection service
				// whatever search target it asks for, whereas a UPnP device answers only the
				// targets it offers or ssdp:all.
				if (!Encoding.ASCII.GetString(recu.Buffer).StartsWith("M-SEARCH")) continue;
				var reponse = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nST: " + Service + "\r\nUSN: uuid:box-stand-in::" + Service + "\r\nLOCATION: " + _Racine + "description.xml\r\n\r\n");
				await _Ssdp.SendAsync(reponse, reponse.Length, recu.RemoteEndPoint);
			}
		}

		private async Task RepondreHttp()
		{
			while (true)
			{
				var echange = await _Http.GetContextAsync();
				string reponse;
				if (echange.Request.HttpMethod == "GET")
				{
					reponse = "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device><deviceType>urn:schemas-upnp-org:device:InternetGatewayDevice:1</deviceType><serviceList><service><serviceType>"
						+ Service + "</serviceType><controlURL>/controle</controlURL></service></serviceList></device></root>";
				}
				else
				{
					var action = XDocument.Parse(new StreamReader(echange.Request.InputStream).ReadToEnd()).Descendants().First(e => e.Name.NamespaceName == Service);
					Func<string, string> argument = nom => action.Element(nom).Value;
					int port = int.Parse(argument("NewExternalPort"));
					// Every action other than AddPortMapping is handled as a deletion, whereas a
					// real gateway answers an unknown action with a SOAP fault.
					if (action.Name.LocalName == "AddPortMapping")
					{
						Mappings[port] = argument("NewInternalClient") + ":" + argument("NewInternalPort") + " " + argument("NewPortMappingDescription") + " (" + argument("NewLeaseDuration") + " s)";
						Additions++;
					}
					else Mappings.TryRemove(port, out _);
					Console.WriteLine("{0} {1} : {2}", action.Name.LocalName, port, string.Join(", ", Mappings.Select(m => m.Key + " → " + m.Value)));
					reponse = "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><u:" + action.Name.LocalName + "Response xmlns:u=\"" + Service + "\"/></s:Body></s:Envelope>";
				}
				var octets = Encoding.UTF8.GetBytes(reponse);
				echange.Response.ContentType = "text/xml";
				echange.Response.OutputStream.Write(octets, 0, octets.Length);
				echange.Response.Close();
			}
		}

		static void Main(string[] args)
		{
			var box = new Box(args.Length > 0 ? int.Parse(args[0]) : 1900);
			box.Start();
			Console.WriteLine("box UPnP (stand-in) : recherche SSDP sur 127.0.0.1:{0}, Entrée pour arrêter", box.SSDPPort);
			Console.ReadLine();
		}
	}
}
