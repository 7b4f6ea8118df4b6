using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;
using TemplateObjet;
using Xunit;

public class ServiceTests : ServeurDeTest
{
	/// <summary>
	/// N'autorise que jean:secret, et les requêtes anonymes tant que Anonymes
	/// </summary>
	class ServeurAutorise : HttpServer
	{
		public bool Anonymes = true;
		public ServeurAutorise() : base("test", new ProgressTraitment()) { }
		protected override Task<bool> OnRequestAuthorizationAsync(HttpResponse response, string user, string password) => Task.FromResult(user == null ? Anonymes : user == "jean" && password == "secret");
	}

	/// <summary>
	/// Répond la session, le type de lien et l'état de la requête ; /lent attend le signal
	/// </summary>
	class Etat : HttpResource
	{
		public readonly ManualResetEventSlim Signal = new ManualResetEventSlim(true);
		public Etat() : base("/etat/*") { }
		public override Task AnswerAsync(HttpRequest request, HttpResponse response)
		{
			if (request.QueryData["nouvelle"] != null) request.ReinitSession(request.HttpServer.SessionsManager.CreateSession());
			Signal.Wait();
			response.ConfigureResponseString(request.Session?.Id + "|" + request.LinkType, "text/plain", HttpStatusCode.OK);
			return Task.CompletedTask;
		}
	}

	readonly Etat Ressource = new Etat();

	public ServiceTests() : base(new ServeurAutorise())
	{
		Serveur.AddResource(Ressource);
		Serveur.Start();
	}

	async Task<string> Lire(string chemin, string cookie = null)
	{
		var requete = new HttpRequestMessage(HttpMethod.Get, Url(chemin));
		if (cookie != null) requete.Headers.Add("Cookie", cookie);
		return await (await Client.SendAsync(requete)).Content.ReadAsStringAsync();
	}

	HttpStatusCode Autorisation(string identifiants)
	{
		var requete = new HttpRequestMessage(HttpMethod.Get, Url("/etat/"));
		requete.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(identifiants)));
		return Client.SendAsync(requete).Result.StatusCode;
	}

	[Fact]
	public async Task Sessions_ParParametreOuCookie()
	{
		Serveur.SetSessionManager(new HttpSessionsManager());
		var session = Serveur.SessionsManager.CreateSession();
		Assert.Equal(session.Id + "|Local", await Lire("/etat/?sessionId=" + session.Id));
		Assert.Equal(session.Id + "|Local", await Lire("/etat/", "theme=x; SESSION_ID=" + session.Id));
		Assert.Equal("|Local", await Lire("/etat/?sessionId=inconnue"));
		var nouvelle = (await Lire("/etat/?nouvelle=1&sessionId=" + session.Id)).Split('|')[0];
		Assert.NotEqual(session.Id, nouvelle);
		Assert.NotNull(Serveur.SessionsManager.FetchById(nouvelle));
	}

	[Fact]
	public void Autorisation_401_PuisBanniAuDelaDe20Refus()
	{
		Assert.Equal(HttpStatusCode.OK, Autorisation("jean:secret"));
		((ServeurAutorise)Serveur).Anonymes = false;
		var anonyme = Client.GetAsync(Url("/etat/")).Result;
		Assert.Equal(HttpStatusCode.Unauthorized, anonyme.StatusCode);
		Assert.Equal("Basic", anonyme.Headers.WwwAuthenticate.Single().Scheme);
		for (int i = 0; i < 20; i++) Assert.Equal(HttpStatusCode.Unauthorized, Autorisation("jean:faux"));
		Assert.Null(Serveur.GetIsBanned(IPAddress.Loopback));
		Assert.ThrowsAny<Exception>(() => Autorisation("jean:faux"));
		Assert.InRange(Serveur.GetIsBanned(IPAddress.Loopback).Value, DateTime.UtcNow.AddMinutes(4.9), DateTime.UtcNow.AddMinutes(5));
	}

	[Fact]
	public void Bannissement_FermeLesConnexions_JusquAuDebannissement()
	{
		using (var tcp = new TcpClient("127.0.0.1", Port) { ReceiveTimeout = 5000 })
		{
			var lecteur = new StreamReader(tcp.GetStream());
			var requete = Encoding.ASCII.GetBytes("GET /etat/ HTTP/1.1\r\nConnection: keep-alive\r\n\r\n");
			tcp.GetStream().Write(requete, 0, requete.Length);
			Assert.Equal("HTTP/1.1 200 OK", lecteur.ReadLine());
			Serveur.BanIP(IPAddress.Loopback, TimeSpan.FromMinutes(1));
			while (lecteur.ReadLine() != null) { } // fermée par le serveur, sinon IOException au bout de 5 s
		}
		Assert.Equal("", Brut("GET /etat/ HTTP/1.1\r\n\r\n"));
		Serveur.UnbanIP(IPAddress.Loopback);
		Assert.StartsWith("HTTP/1.1 200 OK", Brut("GET /etat/ HTTP/1.1\r\n\r\n"));
	}

	[Fact]
	public async Task Statistiques_Et_Usages()
	{
		await Lire("/etat/");
		var stats = Serveur.GetStatistics()[Serveur.Configuration.BindAddresses[0].ToString()];
		Assert.Equal(1, stats.Requests);
		Assert.True(stats.BytesIn > 20 && stats.BytesOut > stats.BytesIn);
		Ressource.Signal.Reset();
		var lente = Lire("/etat/lent");
		Assert.True(SpinWait.SpinUntil(() => Serveur.GetUsages().Any(u => u.Request != null), 5000));
		var usage = Serveur.GetUsages().Single(u => u.Request != null);
		Assert.Equal(IPAddress.Loopback, usage.RemoteEndPoint.Address);
		Assert.StartsWith("GET http://127.0.0.1:" + Port + "/etat/lent", usage.Request);
		Ressource.Signal.Set();
		await lente;
		Assert.Equal(1, stats.Requests);
		Assert.Equal(2, Serveur.GetStatistics().Values.Single().Requests);
	}

	[Fact]
	public void Compatibilite_ConnexionNonHttp()
	{
		Assert.Equal("", Brut("HELO x\r\n"));
		Serveur.CompatibilityRequired += args =>
		{
			var reponse = Encoding.ASCII.GetBytes("reçu " + Encoding.ASCII.GetString(args.BufferRead));
			args.NetStream.Write(reponse, 0, reponse.Length);
			args.TcpLnk.Close();
		};
		Assert.Equal("re?u HELO x\r\n", Brut("HELO x\r\n"));
	}

	[Fact]
	public void TypesDeLien()
	{
		Assert.Equal(EmbeddedHttpServer.Constants.LinkType.Local, Serveur.GetLinkType(IPAddress.Loopback));
		Assert.True(new IPSubnet(IPAddress.Parse("192.168.1.10"), IPAddress.Parse("255.255.255.0")).IsOnSubnet(IPAddress.Parse("192.168.1.200")));
		Assert.False(new IPSubnet(IPAddress.Parse("192.168.1.10"), IPAddress.Parse("255.255.255.0")).IsOnSubnet(IPAddress.Parse("192.168.2.1")));
		Assert.Contains(Serveur.GetReachableIPAddresses(), a => a.Address.Equals(IPAddress.Loopback));
	}
}
