using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace EmbeddedHttpServer.Core
{
	/// <summary>
	/// Un point d'écoute du serveur et ses connexions
	/// </summary>
	internal class HttpServerSlot
	{
		internal readonly HttpServer _HttpServer;
		internal readonly bool _IsSSL;
		internal readonly IOStats _Stats;
		private readonly TcpListener _Listener;
		/// <summary>
		/// This is used as a concurrent set, and the bool value is ignored.
		/// </summary>
		private readonly ConcurrentDictionary<HttpClientSlot, bool> _Clients = new ConcurrentDictionary<HttpClientSlot, bool>();

		public HttpServerSlot(HttpServer httpServer, TcpListener listener, bool isSSL, IOStats stats)
		{
			_HttpServer = httpServer;
			_Listener = listener;
			_IsSSL = isSSL;
			_Stats = stats;
		}

		public bool IsSSL => _IsSSL;
		public IPEndPoint LocalEndPoint => (IPEndPoint)_Listener.LocalEndpoint;

		public void Start() => _Listener.Start();

		/// <summary>
		/// Accepte les connexions jusqu'à l'arrêt
		/// </summary>
		public async Task RunAsync()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					// Stopping the listener makes the pending accept throw, which ends this loop.
					client = await _Listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return; // écoute arrêtée
				}
				var slot = new HttpClientSlot(this, client);
				_Clients[slot] = true;
				// This is not awaited, so accepting goes on. The connection leaves the set when
				// its task ends, whether it succeeded or failed.
				_ = slot.RunAsync().ContinueWith(t => _Clients.TryRemove(slot, out _));
			}
		}

		/// <summary>
		/// Arrête l'écoute, ferme les connexions inactives et laisse timeout secondes aux requêtes en cours
		/// </summary>
		public async Task Stop(int timeout)
		{
			_Listener.Stop();
			// Every 50 ms, connections with no request in progress are closed, until none remain
			// or timeout seconds pass. The rest are then closed anyway.
			for (var fin = DateTime.UtcNow.AddSeconds(timeout); !_Clients.IsEmpty && DateTime.UtcNow < fin; await Task.Delay(50))
			{
				foreach (var client in _Clients.Keys)
					if (client._Request == null) client.Close();
			}
			CloseClients(null, true);
		}

		/// <summary>
		/// Ferme les connexions de l'adresse, ou toutes
		/// </summary>
		public void CloseClients(IPAddress address, bool all)
		{
			foreach (var client in _Clients.Keys)
				if (all || client._RemoteEndPoint.Address.Equals(address)) client.Close();
		}

		public void CollectUsages(List<HttpUsage> usages)
		{
			foreach (var client in _Clients.Keys)
				usages.Add(new HttpUsage(client._RemoteEndPoint, client._Request?.ToString()));
		}
	}
}
