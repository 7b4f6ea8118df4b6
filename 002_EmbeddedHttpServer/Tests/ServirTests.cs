/*
 * Integration tests that start a real server on a loopback port picked by the OS. They drive it
 * through HttpClient or raw TCP bytes and check disk, zip and embedded files, error pages,
 * keep-alive with chunked and form bodies, gzip, HEAD, 304 and shutdown. ServeurDeTest builds and
 * binds the server in its constructor. xUnit makes a new instance per test, so each test adds its
 * resources, then calls Start, and Dispose stops the server afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EmbeddedHttpServer;
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Core;
using ICSharpCode.SharpZipLib.Zip;
using TemplateObjet;
using Xunit;

/// <summary>
/// Un serveur sur la boucle locale (port libre), arrêté après chaque test
/// </summary>
public class ServeurDeTest : IDisposable
{
	public readonly HttpServer Serveur;
	/// <summary>
	/// Cookies are off so no Cookie header from an earlier response is sent back, and each request
	/// stays exactly as written.
	/// </summary>
	public readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false });

	public ServeurDeTest(HttpServer serveur = null)
	{
		Serveur = serveur ?? new HttpServer("test", new ProgressTraitment());
		// Port 0 lets the OS choose a free port; the real port is read back from CurrentlyListenOn
		// after Start.
		Serveur.Configuration.BindAddresses.Add(new ListenAddressDirective(IPAddress.Loopback, 0, false));
	}

	/// <summary>
	/// Only valid once the server is started, since it reads the first listening endpoint.
	/// </summary>
	public int Port => Serveur.CurrentlyListenOn[0].Port;
	public string Url(string chemin) => "http://127.0.0.1:" + Port + chemin;
	/// <summary>
	/// Gives requests still in progress one second before the server closes them.
	/// </summary>
	public virtual void Dispose() => Serveur.StopAsync(1).Wait();

	/// <summary>
	/// Envoie les requêtes telles quelles et rend tout ce que le serveur répond jusqu'à la fermeture
	/// </summary>
	public string Brut(string requetes)
	{
		using (var tcp = new TcpClient("127.0.0.1", Port))
		{
			var octets = Encoding.UTF8.GetBytes(requetes);
			tcp.GetStream().Write(octets, 0, octets.Length);
			// ReadToEnd returns only when the server closes the connection. So every response to
			// the requests sent one after another on this connection ends up in one string.
			return new StreamReader(tcp.GetStream()).ReadToEnd();
		}
	}
}

public class ServirTests : ServeurDeTest
{
	class Erreur : HttpResource
	{
		public Erreur() : base("/erreur") { }
		/// <summary>
		/// The angle brackets in the message let the test check that the 500 page escapes it as
		/// HTML.
		/// </summary>
		public override Task AnswerAsync(HttpRequest request, HttpResponse response) => throw new InvalidOperationException("panne <voulue>");
	}

	class Echo : HttpResource
	{
		public Echo() : base("/echo/*") { }
		public override async Task AnswerAsync(HttpRequest request, HttpResponse response)
		{
			// Answers with the body text (empty when there is none), a bar, then every query and
			// form value as key=value joined by &.
			var corps = request.RequestBodyStream == null ? "" : await new StreamReader(request.RequestBodyStream).ReadToEndAsync();
			response.ConfigureResponseString(corps + "|" + string.Join("&", request.QueryData.AllKeys.Select(k => k + "=" + request.QueryData[k])), "text/plain", HttpStatusCode.OK);
		}
	}

	/// <summary>
	/// Fetches a path, checks for status 200 and the exact Content-Type, then hands back the
	/// response so its body can be read.
	/// </summary>
	async Task<HttpResponseMessage> Attendu(string chemin, string contentType)
	{
		var reponse = await Client.GetAsync(Url(chemin));
		Assert.Equal(HttpStatusCode.OK, reponse.StatusCode);
		Assert.Equal(contentType, reponse.Content.Headers.ContentType.ToString());
		return reponse;
	}

	[Fact]
	public async Task Sert_Dossier_Zip_EtRessourcesIntegrees()
	{
		var dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		File.WriteAllText(Path.Combine(dossier, "page.html"), "<p>page</p>");
		File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dossier, "app")).FullName, "index.html"), "<p>app</p>");
		// Zips the folder with its subfolders into a sibling .zip file, so the same files can be
		// served from disk and from the archive.
		new FastZip().CreateZip(dossier + ".zip", dossier, true, "");
		Serveur.AddResourcesFromDisk("/disque", dossier);
		Serveur.AddResourcesFromDisk("/zip", dossier + ".zip");
		Serveur.Start();
		Assert.Equal("<p>page</p>", await (await Attendu("/disque/page.html", "text/html; charset=utf-8")).Content.ReadAsStringAsync());
		Assert.Equal("<p>app</p>", await (await Attendu("/zip/app/index.html", "text/html; charset=utf-8")).Content.ReadAsStringAsync());
		// A path ending in a slash is expected to serve that folder's index.html.
		Assert.Equal("<p>app</p>", await (await Attendu("/zip/app/", "text/html; charset=utf-8")).Content.ReadAsStringAsync());
		Assert.Contains("jQuery JavaScript Library v2.1.0", await (await Attendu("/core/resources/jquery-2.js", "application/javascript")).Content.ReadAsStringAsync());
		Assert.Contains("url(\"images/ui-icons_222222_256x240.png\")", await (await Attendu("/core/resources/ui-lightness/jquery-ui.css", "text/css")).Content.ReadAsStringAsync());
		var image = await (await Attendu("/core/resources/ui-lightness/images/ui-icons_222222_256x240.png", "image/png")).Content.ReadAsByteArrayAsync();
		// These are the first four bytes of any PNG file, showing the image comes back as intact
		// binary.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Take(4));
	}

	[Fact]
	public async Task Pages404Et500()
	{
		Serveur.AddResource(new Erreur());
		Serveur.Start();
		var reponse = await Client.GetAsync(Url("/absent"));
		Assert.Equal(HttpStatusCode.NotFound, reponse.StatusCode);
		// The 404 body is the status name as plain text.
		Assert.Equal("NotFound", await reponse.Content.ReadAsStringAsync());
		reponse = await Client.GetAsync(Url("/erreur"));
		Assert.Equal(HttpStatusCode.InternalServerError, reponse.StatusCode);
		Assert.Contains("<p class='fe-titre'>panne &lt;voulue&gt;</p>", await reponse.Content.ReadAsStringAsync());
	}

	[Fact]
	public void KeepAlive_CorpsParMorceaux_Formulaire()
	{
		Serveur.AddResource(new Echo());
		Serveur.Start();
		// In the first request, chunks of 5 and 2 bytes give "Bonjour", and the zero-size chunk
		// ends the body. The second request, on the same connection, has an absolute URI with
		// query a=1 and a 15-byte urlencoded body.
		var reponses = Brut("POST /echo/a HTTP/1.1\r\nHost: x\r\nConnection: keep-alive\r\nTransfer-Encoding: chunked\r\n\r\n5\r\nBonjo\r\n2\r\nur\r\n0\r\n\r\n"
			+ "POST http://x/echo/b?a=1 HTTP/1.1\r\nHost: x\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: 15\r\n\r\nnom=Jean+Dupont");
		// Two status lines split the text into three parts, so Length - 1 = 2.
		Assert.Equal(2, reponses.Split(new[] { "HTTP/1.1 200 OK" }, StringSplitOptions.None).Length - 1);
		// The first response ends with "Bonjour|" (no query) just before the second status line.
		// This shows the chunked body was read to its end and none of it leaked into the second
		// request.
		Assert.Contains("\r\n\r\nBonjour|HTTP/1.1 200 OK", reponses);
		// The echo's body part is expected empty because the form body was already read into the
		// form values, where + is decoded to a space.
		Assert.EndsWith("\r\n\r\n|a=1&nom=Jean Dupont", reponses);
	}

	[Fact]
	public async Task Gzip_Et_304()
	{
		var texte = new string('a', 1000);
		// The body is 1000 'a' with the Auto policy; text/plain counts as compressible, so gzip
		// applies when the client accepts it.
		Serveur.AddResource(new HttpResourceFromStream("/texte.txt", "text/plain; charset=utf-8", () => new MemoryStream(Encoding.UTF8.GetBytes(texte)), false, HttpZipTransferPolicy.Auto));
		Serveur.Start();
		var requete = new HttpRequestMessage(HttpMethod.Get, Url("/texte.txt"));
		requete.Headers.Add("Accept-Encoding", "deflate, gzip");
		var reponse = await Client.SendAsync(requete);
		Assert.Equal("gzip", string.Join(",", reponse.Content.Headers.ContentEncoding));
		Assert.Equal(texte, new StreamReader(new GZipStream(await reponse.Content.ReadAsStreamAsync(), CompressionMode.Decompress)).ReadToEnd());
		// HEAD : les en-têtes du GET sans corps ; la requête suivante a sa propre réponse
		var reponses = Brut("HEAD /texte.txt HTTP/1.1\r\nHost: x\r\nConnection: keep-alive\r\n\r\nGET /texte.txt HTTP/1.1\r\nHost: x\r\n\r\n").Split(new[] { "HTTP/1.1 200 OK" }, StringSplitOptions.None);
		// Splitting on the status line gives an empty part before the first one, then the HEAD
		// response, then the GET response.
		Assert.Equal(3, reponses.Length);
		// Raw requests send no Accept-Encoding, so there is no gzip. The seekable memory body then
		// gets a Content-Length of its 1000 bytes, HEAD included.
		Assert.Contains("Content-Length: 1000\r\n", reponses[1]);
		Assert.EndsWith("\r\n\r\n", reponses[1]);
		Assert.EndsWith("\r\n\r\n" + texte, reponses[2]);
		requete = new HttpRequestMessage(HttpMethod.Get, Url("/texte.txt"));
		// Last-Modified carries whole seconds, so sending it back as If-Modified-Since equals the
		// server's date and yields 304.
		requete.Headers.IfModifiedSince = reponse.Content.Headers.LastModified;
		Assert.Equal(HttpStatusCode.NotModified, (await Client.SendAsync(requete)).StatusCode);
	}

	[Fact]
	public async Task StopAsync_LePortNeRepondPlus()
	{
		Serveur.AddResourcesFromManifest("/m", "EmbeddedHttpServer.Resources", typeof(HttpServer).Assembly);
		Serveur.Start();
		var port = Port;
		Assert.Equal(HttpStatusCode.OK, (await Client.GetAsync(Url("/m/jquery-2.1.0.js"))).StatusCode);
		await Serveur.StopAsync(1);
		// Once StopAsync has finished, the listener is closed and the connection is refused.
		Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
	}
}
