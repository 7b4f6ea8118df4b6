using System;
using System.Net;
using TemplateObjet;

namespace EmbeddedHttpServer.Exemple
{
	/// <summary>	/// Exemple : sert un dossier (à /) et un zip (à /zip) sur 127.0.0.1:PORT jusqu'à Entrée	/// </summary>
	static class Program
	{
		static void Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("Exemple PORT DOSSIER [FICHIER.zip]");
				return;
			}
			var server = new HttpServer("exemple", new ProgressTraitment());
			server.Configuration.BindAddresses.Add(new ListenAddressDirective(IPAddress.Loopback, int.Parse(args[0]), false));
			server.AddResourcesFromDisk("/", args[1]);
			if (args.Length > 2) server.AddResourcesFromDisk("/zip", args[2]);
			server.Start();
			Console.WriteLine("Entrée pour arrêter");
			Console.ReadLine();
			server.StopAsync().Wait();
		}
	}
}
