using System;
using System.Linq;
using System.Net;
using System.Threading;
using TemplateObjet;

namespace EmbeddedHttpServer.Exemple
{
	/// <summary>
	/// Exemple : sert un dossier (à /) et un zip (à /zip) sur 127.0.0.1:PORT jusqu'à Entrée.
	/// Options : ssl=PORT domaine=DOMAINE [le] (HTTPS, certificat du magasin ou de Let's Encrypt), upnp=IP:PORT (recherche SSDP de la box)
	/// </summary>
	static class Program
	{
		static void Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("Exemple PORT DOSSIER [FICHIER.zip] [ssl=PORT domaine=DOMAINE [le]] [upnp=IP:PORT]");
				return;
			}
			var server = new HttpServer("exemple", new ProgressTraitment());
			server.Configuration.BindAddresses.Add(new ListenAddressDirective(IPAddress.Loopback, int.Parse(args[0]), false));
			server.AddResourcesFromDisk("/", args[1]);
			var options = args.Skip(2).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(o => o[0], o => o.Length > 1 ? o[1] : "");
			foreach (var zip in options.Keys.Where(k => k.EndsWith(".zip"))) server.AddResourcesFromDisk("/zip", zip);
			if (options.ContainsKey("ssl"))
			{
				server.Configuration.BindAddresses.Add(new ListenAddressDirective(IPAddress.Loopback, int.Parse(options["ssl"]), true));
				server.LoadCertificateAsync(options["domaine"], options.ContainsKey("le"), false, CancellationToken.None).Wait();
			}
			if (options.ContainsKey("upnp"))
			{
				var box = options["upnp"].Split(':');
				UPNPBoxManager.SSDPEndPoint = new IPEndPoint(IPAddress.Parse(box[0]), int.Parse(box[1]));
				server.SetUPNPAutoConfig(false, "Polaris exemple");
			}
			server.Start();
			Console.WriteLine("Entrée pour arrêter");
			Console.ReadLine();
			server.StopAsync().Wait();
		}
	}
}
