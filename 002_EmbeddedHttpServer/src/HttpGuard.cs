using System;
using System.Collections.Concurrent;
using System.Net;

namespace EmbeddedHttpServer
{
	/// <summary>
	/// Garde du serveur : une adresse qui dépasse maxRefusals refus d'autorisation est bannie banMinutes minutes
	/// </summary>
	public class HttpGuard
	{
		private readonly HttpServer _Server;
		private readonly int _MaxRefusals;
		private readonly int _BanMinutes;
		private readonly ConcurrentDictionary<string, int> _Refusals = new ConcurrentDictionary<string, int>();

		public HttpGuard(HttpServer server, int maxRefusals, int banMinutes)
		{
			_Server = server;
			_MaxRefusals = maxRefusals;
			_BanMinutes = banMinutes;
		}

		/// <summary>
		/// Compte un refus ; au-delà du maximum, l'adresse est bannie et son compte repart de zéro
		/// </summary>
		public void AddRefusal(IPAddress address)
		{
			// The count per address string is raised atomically, and the method returns while it
			// stays at or below the maximum. With a maximum of 3, the 4th refusal bans.
			if (_Refusals.AddOrUpdate(address.ToString(), 1, (k, n) => n + 1) <= _MaxRefusals) return;
			// The count is removed before the ban, so the address starts again from zero. n is the
			// count that is logged.
			_Refusals.TryRemove(address.ToString(), out int n);
			_Server.Logs.Warning("{0} bannie {1} minutes après {2} refus", address, _BanMinutes, n);
			_Server.BanIP(address, TimeSpan.FromMinutes(_BanMinutes));
		}
	}
}
