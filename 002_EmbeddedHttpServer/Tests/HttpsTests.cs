using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EmbeddedHttpServer;
using TemplateObjet;
using Xunit;

public class HttpsTests : IDisposable
{
	/// <summary>
	/// Garde la valeur TXT du défi DNS et le fichier du certificat généré
	/// </summary>
	class ServeurLE : HttpServer
	{
		public string TXT, Fichier;
		public ServeurLE() : base("https", new ProgressTraitment()) { }
		protected override Task OnDns01ValidationAsync(string dnsChallenge, CancellationToken ct) => Task.FromResult(TXT = dnsChallenge);
		protected override Task OnCertificateGeneratedAsync(string certificateFile, bool isRenew, CancellationToken ct) => Task.FromResult(Fichier = certificateFile);
	}

	readonly ServeurLE Serveur = new ServeurLE();
	readonly string Magasin = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

	public HttpsTests()
	{
		Serveur.Configuration.SSLCertsStorePath = Magasin;
		Serveur.Configuration.BindAddresses.Add(new ListenAddressDirective(IPAddress.Loopback, 0, true));
		Serveur.AddResource(new EmbeddedHttpServer.Core.HttpResourceFromStream("/ssl", "text/plain", () => new MemoryStream(new byte[] { 79, 75 }), false, 0));
	}

	public void Dispose() => Serveur.StopAsync(1).Wait();

	/// <summary>
	/// Demande /ssl en HTTPS : rend la ligne d'état et le certificat présenté
	/// </summary>
	X509Certificate2 Https(string domaine, out string etat)
	{
		using (var tcp = new TcpClient("127.0.0.1", Serveur.CurrentlyListenOn[0].Port))
		using (var ssl = new SslStream(tcp.GetStream(), false, (s, c, ch, e) => true))
		{
			ssl.AuthenticateAsClient(domaine);
			var requete = Encoding.ASCII.GetBytes("GET /ssl HTTP/1.1\r\nHost: " + domaine + "\r\n\r\n");
			ssl.Write(requete, 0, requete.Length);
			etat = new StreamReader(ssl).ReadToEnd();
			return new X509Certificate2(ssl.RemoteCertificate);
		}
	}

	[Fact]
	public async Task CertificatDuMagasin()
	{
		Directory.CreateDirectory(Magasin);
		File.Copy("../../../donnees/magasin.example.pfx", Path.Combine(Magasin, "magasin.example.pfx"));
		Assert.True(await Serveur.LoadCertificateAsync("magasin.example", false, false, CancellationToken.None));
		Serveur.Start();
		Assert.Equal("CN=magasin.example", Https("magasin.example", out string reponse).Subject);
		Assert.StartsWith("HTTP/1.1 200 OK", reponse);
		Assert.EndsWith("\r\n\r\nOK", reponse);

		var journal = new StringWriter();
		Console.SetError(journal);
		Assert.False(await Serveur.LoadCertificateAsync("absent.example", false, false, CancellationToken.None));
		Assert.Contains("absent.example.pfx' est introuvable", journal.ToString());
	}

	[Fact]
	public async Task CertificatLetsEncrypt_StandIn()
	{
		Assert.True(await Serveur.LoadCertificateAsync("le.example", true, false, CancellationToken.None));
		Assert.Matches("^[A-Za-z0-9_-]{43}$", Serveur.TXT);
		Assert.Equal(Path.Combine(Magasin, "le", "le.example.pfx"), Serveur.Fichier);
		Assert.StartsWith("-----BEGIN EC PRIVATE KEY-----", File.ReadAllText(Path.Combine(Magasin, "le", "account")));
		Assert.Equal(new[] { "i-le.example", "le.example" }, Serveur.GetCertificatNames(Serveur.SSLCertificate));
		Serveur.Start();
		Assert.Equal(Serveur.SSLCertificate.Thumbprint, Https("le.example", out string reponse).Thumbprint);
		Assert.EndsWith("OK", reponse);

		Serveur.TXT = null;
		Assert.True(await Serveur.LoadCertificateAsync("le.example", true, true, CancellationToken.None));
		Assert.Null(Serveur.TXT);
	}
}
