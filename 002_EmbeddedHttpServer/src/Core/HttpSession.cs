using System;
using System.Collections.Concurrent;
using System.Net;
using logger;

namespace EmbeddedHttpServer.Core
{
	/// <summary>
	/// Session d'un client, retrouvée par son identifiant (paramètre sessionId ou cookie SESSION_ID)
	/// </summary>
	public class HttpSession
	{
		/// <summary>
		/// Format N gives 32 hex digits without hyphens.
		/// </summary>
		public readonly string Id = Guid.NewGuid().ToString("N");
		public DateTime LastUsed { get; private set; } = DateTime.UtcNow;
		public IPAddress LastAddress { get; private set; }
		/// <summary>
		/// Journal de la dernière requête de la session
		/// </summary>
		public ULog Logs { get; private set; }

		public void UpdateLastUsed(IPAddress address)
		{
			// This is called per use. The time is in UTC, and only the latest address is kept.
			LastUsed = DateTime.UtcNow;
			LastAddress = address;
		}

		public void SetLogInformation(ULog logs)
		{
			Logs = logs;
		}
	}

	/// <summary>
	/// Les sessions ouvertes
	/// </summary>
	public class HttpSessionsManager
	{
		private readonly ConcurrentDictionary<string, HttpSession> _Sessions = new ConcurrentDictionary<string, HttpSession>();

		public HttpSession CreateSession()
		{
			var session = new HttpSession();
			// The session is keyed by its Id, which is new for each session.
			_Sessions[session.Id] = session;
			return session;
		}

		/// <summary>
		/// La session de cet identifiant, null si elle n'existe pas
		/// </summary>
		public HttpSession FetchById(string id) => _Sessions.TryGetValue(id, out HttpSession session) ? session : null;
	}
}
