/*
 * Serves one accepted TCP connection. RunAsync drops banned addresses and adds TLS with the server
 * certificate on SSL access points. It then loops: read request lines, answer through AnswerAsync,
 * send the HttpResponse, for as long as keep-alive holds. _Request holds the request being served
 * and is cleared between requests and on exit.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Utils;

namespace EmbeddedHttpServer.Core
{
	/// <summary>
	/// Une connexion : lit ses requêtes, les fait répondre par les ressources, écrit les réponses
	/// </summary>
	internal class HttpClientSlot
	{
		internal readonly HttpServerSlot _AccessPoint;
		internal readonly LinkType _LinkType;
		internal readonly IPEndPoint _RemoteEndPoint;
		internal HttpRequest _Request;
		private readonly TcpClient _Client;

		public HttpClientSlot(HttpServerSlot accessPoint, TcpClient client)
		{
			_AccessPoint = accessPoint;
			_Client = client;
			_RemoteEndPoint = (IPEndPoint)client.Client.RemoteEndPoint;
			// Computed once per connection from the remote address.
			_LinkType = accessPoint._HttpServer.GetLinkType(_RemoteEndPoint.Address);
		}

		/// <summary>
		/// Le port HTTPS par lequel joindre ce serveur
		/// </summary>
		public int GuessBestSSLPort() => _AccessPoint._HttpServer.CurrentlyListenOn.Where(l => l.SSL).Select(l => l.Port).DefaultIfEmpty(443).First();

		public void Close() => _Client.Close();

		public async Task RunAsync()
		{
			var server = _AccessPoint._HttpServer;
			// Set when OnCompatibilityRequired takes the connection; the finally block then leaves
			// the client open for that receiver.
			bool handedOver = false;
			try
			{
				// A banned address gets no reply; the finally block closes the client.
				if (server.GetIsBanned(_RemoteEndPoint.Address) != null) return;
				NetworkStream network = _Client.GetStream();
				Stream stream = network;
				if (_AccessPoint._IsSSL)
				{
					var ssl = new SslStream(network);
					await ssl.AuthenticateAsServerAsync(server.SSLCertificate);
					stream = ssl;
				}
				var http = new HttpClientStream(stream, (lus, ecrits) => { if (server._UseStatistics) _AccessPoint._Stats.Count(0, lus, ecrits); });
				for (bool first = true; ; first = false)
				{
					var request = new HttpRequest(this, server.Traitment, server.Logs);
					string line;
					bool valid = true;
					// Reading stops when Parse returns false, the request is complete, or the
					// stream ends with null.
					while (valid && !request._Complete && (line = await http.ReadLineAsync()) != null)
					{
						try
						{
							// On the first request only, a parse exception counts as invalid so
							// the traffic can be handed over; later it propagates and ends the
							// connection.
							valid = request.Parse(line);
						}
						catch (Exception) when (first)
						{
							valid = false;
						}
					}
					if (!valid && first)
					{
						// The bytes the reader has already consumed go along with the raw network
						// stream.
						handedOver = server.OnCompatibilityRequired(network, _Client, http.AlreadyRead());
						return;
					}
					// The stream ended before a complete request, so the connection ends.
					if (!request._Complete) return;
					_Request = request;
					if (server._UseStatistics) _AccessPoint._Stats.Count(1, 0, 0);
					await request.Finalize(_Client, http);
					var response = new HttpResponse();
					await AnswerAsync(server, request, response);
					await response.SendAsync(http, request.KeepAlive, request.Method == "HEAD", server.ServerTag, server.Traitment.CancellationToken);
					if (!request.KeepAlive) return;
					// Any unread body is drained so the next line read starts at the next request.
					request.RequestBodyStream?.CopyTo(Stream.Null);
					_Request = null;
				}
			}
			catch (Exception ex)
			{
				// Any failure ends only this connection and is logged at info level.
				server.Logs.Info(ex, "connexion de {0} terminée", _RemoteEndPoint);
			}
			finally
			{
				_Request = null;
				if (!handedOver) _Client.Close();
			}
		}

		private async Task AnswerAsync(HttpServer server, HttpRequest request, HttpResponse response)
		{
			try
			{
				var authorization = request.AuthorizationString;
				// Two nulls mean anonymous. Decoded text "user:pa:ss" splits at the first ':' into
				// "user" and "pa:ss"; with no ':' the password is "".
				var credentials = new string[] { null, null };
				if (authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
					credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
				// Sans identifiants, le serveur dit si la requête anonyme passe
				if (!await server.RequestAuthorizationAsync(response, credentials[0], credentials.Length > 1 ? credentials[1] : ""))
				{
					// Only refused attempts that carried credentials are recorded against the
					// address.
					if (credentials[0] != null) server.Guard.AddRefusal(_RemoteEndPoint.Address);
					response.Headers["WWW-Authenticate"] = "Basic realm=\"" + server.InternalName + "\"";
					server.OnBuildGenericResponsePage(response, HttpStatusCode.Unauthorized);
					return;
				}
				// The path is percent-decoded before lookup; no resource gives 404.
				var resource = server.FetchResource(Uri.UnescapeDataString(request.URI.AbsolutePath));
				if (resource == null) server.OnBuildGenericResponsePage(response, HttpStatusCode.NotFound);
				else await resource.AnswerAsync(request, response);
			}
			catch (Exception ex)
			{
				// An exception from authorization or the resource becomes an exception page, so a
				// response is still sent.
				server.Logs.Error(ex, "erreur sur {0}", request);
				server.OnBuildExceptionPage(response, ex);
			}
		}
	}
}
