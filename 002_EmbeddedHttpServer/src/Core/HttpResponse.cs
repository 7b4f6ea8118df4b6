using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EmbeddedHttpServer.Utils;

namespace EmbeddedHttpServer.Core
{
	/// <summary>
	/// Réponse à une requête : son code, ses en-têtes et son corps
	/// </summary>
	public class HttpResponse
	{
		private Stream _Body;
		internal bool _Gzip;

		public HttpStatusCode StatusCode { get; private set; } = HttpStatusCode.OK;
		public string ContentType { get; private set; } = "";
		public HttpHeadersCollection Headers { get; } = new HttpHeadersCollection();

		/// <summary>
		/// Rend le flux où écrire le corps de la réponse
		/// </summary>
		/// <param name="cacheSeconds">Durée de vie en cache (Cache-Control: max-age)</param>
		public Stream ConfigureResponseStream(string contentType, HttpStatusCode code, int cacheSeconds)
		{
			var body = new MemoryStream();
			ConfigureResponse(body, contentType, code);
			Headers["Cache-Control"] = "max-age=" + cacheSeconds;
			return body;
		}

		public void ConfigureResponseString(string text, string contentType, HttpStatusCode code)
		{
			ConfigureResponse(new MemoryStream(Encoding.UTF8.GetBytes(text)), contentType, code);
		}

		/// <summary>
		/// Corps à envoyer (null : aucun)
		/// </summary>
		public void ConfigureResponse(Stream body, string contentType, HttpStatusCode code)
		{
			// The previous body is disposed when the response is reconfigured.
			_Body?.Dispose();
			_Body = body;
			ContentType = contentType;
			StatusCode = code;
		}

		/// <summary>
		/// Écrit la ligne d'état, les en-têtes puis le corps (sauf pour HEAD) : avec Content-Length quand sa taille est connue, sinon par morceaux (et gzip)
		/// </summary>
		internal async Task SendAsync(Stream client, bool keepAlive, bool sansCorps, string serverTag, CancellationToken ct)
		{
			// A MemoryStream is resent from its whole content, because ToArray ignores Position.
			// So a body just written through ConfigureResponseStream needs no rewind.
			var body = _Body is MemoryStream memoire ? new MemoryStream(memoire.ToArray()) : _Body;
			Headers["Server"] = serverTag;
			Headers["Date"] = System.DateTime.UtcNow.ToString("r");
			Headers["Connection"] = keepAlive ? "keep-alive" : "close";
			// Chunked encoding is used when gzipping, since the compressed size is unknown in
			// advance, or when an unseekable body has no readable length.
			bool parMorceaux = body != null && (_Gzip || !body.CanSeek);
			if (body != null) Headers["Content-Type"] = ContentType;
			if (body != null && _Gzip) Headers["Content-Encoding"] = "gzip";
			if (parMorceaux) Headers["Transfer-Encoding"] = "chunked";
			else if (StatusCode != HttpStatusCode.NotModified) Headers["Content-Length"] = body == null ? "0" : (body.Length - body.Position).ToString();

			var entete = new StringBuilder();
			// The reason phrase comes from the enum name with a space before inner capitals, e.g.
			// NotFound gives "Not Found".
			entete.AppendFormat("HTTP/1.1 {0} {1}\r\n", (int)StatusCode, Regex.Replace(StatusCode.ToString(), "(?<=[a-z])(?=[A-Z])", " "));
			foreach (string nom in Headers.AllKeys) entete.AppendFormat("{0}: {1}\r\n", nom, Headers[nom]);
			var octets = Encoding.UTF8.GetBytes(entete.Append("\r\n").ToString());
			await client.WriteAsync(octets, 0, octets.Length, ct);
			// For HEAD the headers still describe the body, but the body is only disposed.
			if (sansCorps) body?.Dispose();
			if (body == null || sansCorps) return;
			using (body)
			{
				if (parMorceaux)
				{
					var morceaux = new ChunkedWriteStream(client);
					// leaveOpen keeps the chunked stream usable after the gzip stream is disposed,
					// which writes the gzip trailer into chunks. FinishAsync must come after that.
					using (var gzip = _Gzip ? new GZipStream(morceaux, CompressionLevel.Fastest, true) : null)
						await body.CopyToAsync(gzip ?? (Stream)morceaux, 81920, ct);
					await morceaux.FinishAsync(ct);
				}
				else
				{
					await body.CopyToAsync(client, 81920, ct);
				}
			}
			await client.FlushAsync(ct);
		}
	}
}
