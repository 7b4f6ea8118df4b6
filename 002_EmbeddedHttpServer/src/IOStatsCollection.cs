/*
 * Per-listen-address counters of requests and bytes, added to atomically, with a way to take a
 * detached snapshot keyed by the address's text.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace EmbeddedHttpServer
{
	/// <summary>
	/// Compteurs d'une adresse d'écoute
	/// </summary>
	public class IOStats
	{
		public long Requests;
		public long BytesIn;
		public long BytesOut;

		internal void Count(long requests, long bytesIn, long bytesOut)
		{
			// Each counter is added atomically on its own, so a reader may see one counter updated
			// before the others.
			Interlocked.Add(ref Requests, requests);
			Interlocked.Add(ref BytesIn, bytesIn);
			Interlocked.Add(ref BytesOut, bytesOut);
		}
	}

	/// <summary>
	/// Compteurs par adresse d'écoute (clé : ListenAddressDirective.ToString())
	/// </summary>
	public class IOStatsCollection : ConcurrentDictionary<string, IOStats>
	{
		/// <summary>
		/// Copie figée des compteurs
		/// </summary>
		public readonly bool IsCopy;

		public IOStatsCollection(bool isCopy)
		{
			IsCopy = isCopy;
		}

		public IOStats GetOrCreateForLAD(ListenAddressDirective lad) => GetOrAdd(lad.ToString(), k => new IOStats());

		public IOStatsCollection Copy()
		{
			// The copy holds new IOStats objects, so later counting on the live collection does
			// not change it.
			var copie = new IOStatsCollection(true);
			foreach (var stats in this) copie[stats.Key] = new IOStats { Requests = stats.Value.Requests, BytesIn = stats.Value.BytesIn, BytesOut = stats.Value.BytesOut };
			return copie;
		}
	}
}
