using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace EmbeddedHttpServer
{
	/// <summary>
	/// Configuration du serveur
	/// </summary>
	public class HttpConfig
	{
		/// <summary>
		/// Adresses d'écoute
		/// </summary>
		public List<ListenAddressDirective> BindAddresses = new List<ListenAddressDirective>();
		/// <summary>
		/// Dossier des certificats (DOMAINE.pfx, et le/ pour Let's Encrypt)
		/// </summary>
		public string SSLCertsStorePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certs");
	}

	/// <summary>
	/// Une adresse d'écoute : IP, port, SSL
	/// </summary>
	public class ListenAddressDirective
	{
		public readonly IPAddress Address;
		public readonly int Port;
		public readonly bool SSL;

		public ListenAddressDirective(IPAddress address, int port, bool ssl)
		{
			Address = address;
			Port = port;
			SSL = ssl;
		}

		public override string ToString() => (SSL ? "https://" : "http://") + new IPEndPoint(Address, Port);
	}

	/// <summary>
	/// Une connexion en cours
	/// </summary>
	public class HttpUsage
	{
		public readonly IPEndPoint RemoteEndPoint;
		/// <summary>
		/// La requête en traitement, null entre deux requêtes
		/// </summary>
		public readonly string Request;

		/// <summary>
		/// This is internal, so it is built only by the server from its live connections.
		/// </summary>
		internal HttpUsage(IPEndPoint remoteEndPoint, string request)
		{
			RemoteEndPoint = remoteEndPoint;
			Request = request;
		}
	}
}
