/*
 * Runs an embedded HTTP server: it keeps a table of served resources, opens one listening slot per
 * configured bind address, and keeps the TLS certificate used by those slots. Resources come from
 * the constructor, manifest resources, zip archives or disk folders, and are looked up by exact
 * path first and then by wildcard patterns. Certificates are read from a store folder or obtained
 * from Let's Encrypt through the Certes client with DNS-01 challenges, which subclasses answer
 * through the protected hooks. The class also keeps an IP ban list, sorts remote addresses into
 * local, host, LAN or WAN, and can ask a UPnP manager to open the listening ports. Start fills
 * _AccessPoints and StopAsync clears it, and several members read that array.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Xml.Serialization;
using Certes;
using Certes.Acme;
using Challenge = Certes.Acme.Resource.Challenge;
using ChallengeStatus = Certes.Acme.Resource.ChallengeStatus;
using LoadResources;
using static LoadResources.LoadPack;
using EmbeddedHttpServer.Utils;
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Exceptions;
using ICSharpCode.SharpZipLib.Zip;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Reflection;

namespace EmbeddedHttpServer
{
	public class HttpServer
	{
		public delegate void CompatibilityEventHandler(CompatibilityEventArgs args);
		/// <summary>
		/// Hands the raw network stream, the client and the bytes already read from it to a
		/// CompatibilityRequired handler, so that handler can take over the connection.
		/// </summary>
		public class CompatibilityEventArgs
		{
			public readonly NetworkStream NetStream;
			public readonly TcpClient TcpLnk;
			public readonly byte[] BufferRead;
			internal CompatibilityEventArgs(NetworkStream netStream, TcpClient tcpClient, byte[] buffer)
			{
				NetStream = netStream;
				BufferRead = buffer;
				TcpLnk = tcpClient;
			}
		}
		/// <summary>
		/// Pour échanger avec le service de certificat
		/// </summary>
		public class DCCAcmeResponse
		{
			/// <summary>
			/// Fixed values used as the Let's Encrypt account contact and as the CSR subject fields
			/// in LetsEncryptGenerateAsync.
			/// </summary>
			public string adminMail    = "admin@sample-vendor.example";
			public string organization = "Sample Vendor";
			public string countryName  = "FR";
            public string locality     = "Paris";
            public string state        = "Ile-de-France";
        }

        #region propriétés
        /// <summary>
        /// Permet de trouver les valeurs de toute la configuration du serveur
        /// </summary>
        public HttpConfig Configuration
		{
            get { return _Configuration; }
            set
            {
                // The configuration can never be null, because Start and the certificate methods
                // read it without checking.
                if (value == null) throw new ArgumentNullException();
                _Configuration = value;
            }
        }
        internal HttpConfig _Configuration = new HttpConfig();
		/// <summary>
		/// Per-listen-address I/O counters; Start takes one entry per bind address, and
		/// GetStatistics returns a copy.
		/// </summary>
		internal readonly IOStatsCollection _Statistics = new IOStatsCollection(false);
		internal bool _UseStatistics = true;

        [XmlIgnore]
        public X509Certificate2 SSLCertificate { get { return _SSLCertificate; } }
        private X509Certificate2 _SSLCertificate;

		/// <summary>
		/// Nom du service dans le système
		/// </summary>
		public string InternalName { get; private set; }
		public virtual string ServerTag { get { return "Polaris " + ProductVersionToString(); } }
		/// <summary>
		/// Points d'accès en cours d'utilisation
		/// </summary>
		public ListenAddressDirective[] CurrentlyListenOn
		{
			// Rebuilt on every read from the current _AccessPoints. It returns an empty array
			// before Start or after StopAsync, and leaves out slots that have no local endpoint.
			get
			{
				List<ListenAddressDirective> les = new List<ListenAddressDirective>();
				var aps = _AccessPoints;
				if (aps != null)
				{
					foreach (var ap in aps)
					{
						var ep = ap.LocalEndPoint;
						if (ep != null) les.Add(new ListenAddressDirective(ep.Address, ep.Port, ap.IsSSL));
					}
				}
				return les.ToArray();
			}
		}
		/// <summary>
		/// Gestionnaire de sessions en cours
		/// </summary>
		public HttpSessionsManager SessionsManager { get { return _SessionsManager; } }
		/// <summary>
		/// Gestionnaire de sessions en cours
		/// </summary>
		public void SetSessionManager(HttpSessionsManager sessionsManager)
		{
			_SessionsManager = sessionsManager;
		}

		/// <summary>
		/// Set by Start and set to null by StopAsync; readers copy it into a local first.
		/// </summary>
		private HttpServerSlot[] _AccessPoints;
        #endregion
        #region variables membres
        /// <summary>
        /// Exact-path resources; adding the same path again replaces the earlier entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, HttpResource> _QuickResources = new ConcurrentDictionary<string, HttpResource>();
        /// <summary>
        /// Resources whose path contains '*', searched only when no exact path matches.
        /// </summary>
        private readonly ResourceDirectory _ResourcesDirectory = new ResourceDirectory();

		public readonly HttpGuard Guard;
		internal HttpSessionsManager _SessionsManager;
		public readonly logger.ULog Logs;

		/// <summary>
		/// Les sous-réseaux des interfaces réseau
		/// </summary>
		private IPSubnet[] _OurSubnets;
		private IPAddress[] _IPs6;

		/// <summary>
		/// Maps an address string to the UTC time its ban ends. Expired entries stay until
		/// BanListPurge removes them.
		/// </summary>
		private ConcurrentDictionary<string, DateTime> _BanList = new ConcurrentDictionary<string, DateTime>();

		private UPNPBoxManager _UPNPBoxManager;
		#endregion
		#region constructeur
		public HttpServer(string internalName, TemplateObjet.ProgressTraitment httpTraitment)
		{
            Guard = new HttpGuard(this, 20, 5);
			InternalName = internalName;
			Traitment = httpTraitment;
			Logs = Traitment.Logs;
			// Falls back to a log operation named after the service when the processing context
			// gives no logger.
			if (Logs == null) Logs = logger.ULog.AppLog.CreateLogOperation(internalName);

			// The built-in script and stylesheet resources are registered here, so every server
			// serves them under /core/resources.
			AddResource(new HttpResourceFromManifest("/core/resources/jquery-2.js", "EmbeddedHttpServer.Resources.jquery-2.1.0.js"));
			AddResource(new HttpResourceFromManifest("/core/resources/jquery-ui-1.js", "EmbeddedHttpServer.Resources.jquery-ui-1.10.4.custom.js"));
			AddResourcesFromManifest("/core/resources/ui-lightness/images", "EmbeddedHttpServer.Resources.ui_lightness.images");
			AddResourcesFromManifest("/core/resources/ui-lightness", "EmbeddedHttpServer.Resources.ui_lightness.css");
		}
		#endregion

		public bool HaveCertificateFor(string domain)
        {
			domain = domain.ToLower();
			var cert = _SSLCertificate;
			if (cert == null) return false;
			var certDomain = cert.SubjectName.Name.ToLower();
			if (certDomain.StartsWith("cn=")) certDomain = certDomain.Substring(3);
			return certDomain == domain;
        }
		/// <summary>
		/// With replaceIfExisting false, the certificate is only used when no certificate is set
		/// yet.
		/// </summary>
		public void SetDefaultSSLCert(X509Certificate2 sslCert, bool replaceIfExisting = true)
        {
			if(replaceIfExisting || _SSLCertificate == null)
            {
				_SSLCertificate = sslCert;
            }
        }

		/// <summary>
		/// Returns null when the file is missing, cannot be read, or its subject differs from
		/// domain. The caller must pass domain in lower case, because only the subject is lowered.
		/// </summary>
		private X509Certificate2 LoadCertificateFromFile(string domain, string certFile)
        {
			if (!File.Exists(certFile)) return null;
			try
			{
				var cert = new X509Certificate2(certFile);
				var certDomain = cert.SubjectName.Name.ToLower();
				if (certDomain.StartsWith("cn=")) certDomain = certDomain.Substring(3);
				if (certDomain != domain) return null;
                return cert;
            }
			catch (Exception ex)
			{
				Logs.Warning(ex, "Impossible de charger le certificat contenu dans {0}", certFile);
			}
			return null;
        }

		/// <summary>
		/// Méthode virtuelle permettant au serveur HTTP de notifier l'ajout d'un challenge DNS Let's Encrypt
		/// </summary>
		/// <param name="dnsChallenge"></param>
		/// <param name="ct"></param>
		/// <returns></returns>
		protected virtual Task OnDns01ValidationAsync(string dnsChallenge, CancellationToken ct) => Task.CompletedTask;
		/// <summary>
		/// Called after a new or renewed PFX is written to disk; renew tells the two cases apart.
		/// </summary>
		protected virtual Task OnCertificateGeneratedAsync(string certificateFile, bool isRenew, CancellationToken ct) => Task.CompletedTask;
		public IList<string> GetCertificatNames(X509Certificate2 cert)
        {
			var names = new List<string>();
			if (cert != null)
			{ 
				var manualSanExt = cert.Extensions.Cast<X509Extension>().Where(n => n.Oid.Value == "2.5.29.17")
				.Select(n => new AsnEncodedData(n.Oid, n.RawData))
				.Select(n => n.Format(true))
				.FirstOrDefault();
				if(manualSanExt != null)
                {
					foreach(var line in manualSanExt.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                    {
						GroupCollection groups = Regex.Match(line, @"^(.*)=(.*)").Groups;
						if(groups.Count > 0 && !string.IsNullOrEmpty(groups[2].Value))
                        {
							names.Add(groups[2].Value);
                        }
                    }
                }
			}
			return names;
		}

		/// <summary>
		/// Charger ou générer un certificat pour le domaine demandé
		/// </summary>
		/// <param name="domain"></param>
		/// <param name="useLE"></param>
		/// <returns></returns>
		public async Task<bool> LoadCertificateAsync(string domain, bool useLE, bool wantSAN, CancellationToken ct)
        {
			// A null or blank domain returns false without touching the disk.
			if (domain == null || domain.Trim() == "") return false;
			try
			{
				domain = domain.ToLower();

				if (!Directory.Exists(Configuration.SSLCertsStorePath)) Directory.CreateDirectory(Configuration.SSLCertsStorePath);
				// Lookup order is "<store>/<domain>.pfx" first, then, only if useLE is set,
				// "<store>/le/<domain>.pfx". A certificate found in the first place is never
				// renewed.
				var certFile = Path.Combine(Configuration.SSLCertsStorePath, domain + ".pfx");
				var cert = LoadCertificateFromFile(domain, certFile);
				if (cert == null)
				{
					if (useLE)
					{
						var path = Path.Combine(Configuration.SSLCertsStorePath, "le");
						if (!Directory.Exists(path)) Directory.CreateDirectory(path);
						certFile = Path.Combine(path, domain + ".pfx");
						cert = LoadCertificateFromFile(domain, certFile);
						if(cert == null)
                        {
							Logs.Info("Le certificat du domaine '{0}' n'est pas trouvé, génération...", domain);
							// Nothing is on disk yet, so a new certificate is requested with two
							// names (requestSanCertificate true).
							cert = await LetsEncryptGenerateAsync(domain, certFile, false, true, ct);
                        }
                        else
                        {
							// Renewal starts once fewer than 37 days are left. For example, an
							// expiry on the 40th day from now gives a threshold three days ahead,
							// so no renewal happens yet.
							DateTime exp = DateTime.Parse(cert.GetExpirationDateString());
							DateTime expAt = exp.AddDays(-37);
							var isSAN = GetCertificatNames(cert).Count > 1;
							// A certificate that already has several names keeps them. The
							// mismatch test is then true only when the caller asks for several
							// names and the file has a single one.
							wantSAN |= isSAN;
							if (expAt < DateTime.UtcNow || isSAN != wantSAN)
							{
								// The current certificate is made the default before renewal. If
								// renewal throws, the error is logged, cert still holds the old
								// certificate, and the server keeps using it.
								SetDefaultSSLCert(cert, true);
								Logs.Info("Le certificat du domaine '{0}' expire le {1}, renouvellement...", domain, exp.ToShortDateString());
								try
								{
									cert = await LetsEncryptGenerateAsync(domain, certFile, true, wantSAN, ct);
								}
								catch (Exception ex)
								{
									Logs.Error(ex, "Erreur au renouvellement du certificat du domaine {0}", domain);
								}
							}
						}
						
					}
					else
                    {
						Logs.Warning("le certificat '{0}' est introuvable !", certFile);
					}
				}
				if (cert != null)
				{
					// Only logs when the certificate actually changes; the thumbprints tell them
					// apart.
					if (_SSLCertificate == null || cert.Thumbprint != _SSLCertificate.Thumbprint)
						Logs.Info("Certificat {0} chargé pour le domaine {1}", certFile, domain);
					SetDefaultSSLCert(cert, true);
					return true;
				}
			}
			catch (Exception ex)
			{
				Logs.Error(ex, "Erreur au chargement du certificat du domaine {0}", domain);
			}
			return false;
		}
		/// <summary>
		/// Gets an account (reused from disk or newly created), orders the names, answers each
		/// DNS-01 authorization through OnDns01ValidationAsync, writes the PFX to certFile, then
		/// reloads it through LoadCertificateFromFile, so a subject mismatch returns null.
		/// </summary>
		private async Task<X509Certificate2> LetsEncryptGenerateAsync(string domain, string certFile, bool renew, bool requestSanCertificate, CancellationToken ct)
		{
			var leUri = WellKnownServers.LetsEncryptV2;

			if (renew)
				Logs.Info("Renouvellement du certificat Let's Encrypt pour '{0}'", domain);
			else
				Logs.Info("Génération d'un certificat Let's Encrypt pour '{0}'", domain);

			var dccAcme = new DCCAcmeResponse();

            AcmeContext acme=null;
            IAccountContext account = null;

			// The account key lives as PEM in a file named "account" beside the certificate, that
			// is in the "le" folder.
			var accountFile = Path.Combine(Path.GetDirectoryName(certFile), "account");
			// Any error while reading the key or fetching the account leaves account null, which
			// makes the next block create a new account.
			if(File.Exists(accountFile))
            {
				try
				{
					using (var file = new StreamReader(accountFile))
					{
						acme = new AcmeContext(leUri, KeyFactory.FromPem(file.ReadToEnd()));
					}
					account = await acme.Account();
                }
                catch { }
			}
			
			if(account == null)
            {
                // The key is written only after NewAccount succeeds; a failure is rethrown as
                // LException naming the contact mail.
                using (var file = new StreamWriter(accountFile))
                {
					try
					{
						acme = new AcmeContext(leUri);
						account = await acme.NewAccount(dccAcme.adminMail, true);
					}
					catch (Exception ex)
					{
						throw new LException(ex, "la création du compte Let's Encrypt '{0}' a échouée", dccAcme.adminMail);
					}
					file.Write(acme.AccountKey.ToPem());
				}
			}

			try
			{
				// With requestSanCertificate the order covers two names: domain with an "i-"
				// prefix, and domain itself.
				IOrderContext order = await acme.NewOrder(requestSanCertificate ? new[] { "i-" + domain, domain } : new[] { domain });

				var authz = await order.Authorizations();
				foreach (var auth in authz)
				{
					// OnDns01ValidationAsync must publish the TXT value before it returns, because
					// Validate is called right after it.
					var dnsChallenge = await auth.Dns();
					var dnsTxt = acme.AccountKey.DnsTxt(dnsChallenge.Token);

					await OnDns01ValidationAsync(dnsTxt, ct);

					Challenge challenge = await dnsChallenge.Validate();
					// Polls every 10 seconds while the challenge is pending or processing. An
					// invalid challenge throws its error detail, which the catch below wraps.
					while (challenge.Status == ChallengeStatus.Pending || challenge.Status == ChallengeStatus.Processing)
					{
						Thread.Sleep(10000);
						challenge = await dnsChallenge.Validate();
					}
					if (challenge.Status == ChallengeStatus.Invalid)
					{
						throw new Exception(challenge.Error.Detail);
					}
				}

				// A fresh ES256 key is made for each certificate and stored only inside the PFX.
				var prvKey = KeyFactory.NewKey(KeyAlgorithm.ES256);
				var cert = await order.Generate(new CsrInfo 
				{
					CountryName = dccAcme.countryName,
					State = dccAcme.state,
					Locality = dccAcme.locality,
					Organization = dccAcme.organization,
					OrganizationUnit = "Polaris",
					CommonName = domain,
				}, prvKey);

				var pfxBuilder = cert.ToPfx(prvKey);
				var pfx = pfxBuilder.Build("domain", "");
				// File.Create overwrites any earlier certificate at this path.
				using (var file = File.Create(certFile))
				{
					file.Write(pfx, 0, pfx.Length);
				}
				await OnCertificateGeneratedAsync(certFile, renew, ct);
			}
			catch (Exception ex)
			{
				throw new LException(ex, "la création du certificat Let's Encrypt '{0}' a échouée", domain);
			}

			return LoadCertificateFromFile(domain, certFile);
		}
		#region thread
		/// <summary>
		/// The previous UPnP manager is cleaned up before the new one replaces it. Ports are opened
		/// later, by Start or RefreshUPNP.
		/// </summary>
		public async void SetUPNPAutoConfig(bool isTLR, string serviceName)
        {
			var prevmgr = _UPNPBoxManager;
			if (prevmgr != null) await prevmgr.CleanUpAsync().ConfigureAwait(false);
			_UPNPBoxManager = new UPNPBoxManager(isTLR, serviceName);
        }
		internal TemplateObjet.ProgressTraitment Traitment { get; private set; }

        public async Task RefreshUPNP(CancellationToken ct)
        {
			var mgr = _UPNPBoxManager;
			// Opens the ports of the addresses listened on right now; with no manager configured
			// it does nothing.
			if (mgr != null) await mgr.OpenPortsAsync(Logs, CurrentlyListenOn, ct, 60).ConfigureAwait(false);
        }

		/// <summary>
		/// A path containing '*' goes to the pattern directory; any other path replaces an existing
		/// entry with the same key.
		/// </summary>
		public void AddResource(HttpResource resource)
		{
			if (resource.Path.Contains("*"))
			{
				_ResourcesDirectory.Add(resource);
			}
			else
			{
				_QuickResources.AddOrUpdate(resource.Path, resource, (key, oldValue) => resource);
			}
		}

		/// <summary>
		/// An exact match wins over any wildcard pattern that could also match the path.
		/// </summary>
		public HttpResource FetchResource(string path)
		{
			if (_QuickResources.TryGetValue(path, out HttpResource res))
			{
				return res;
			}
			else
			{
				return _ResourcesDirectory.Fetch(path);
			}
		}

        /// <summary>
        /// A nameSpace ending in ".zip" names one archive resource, which is unpacked through
        /// AddResourcesFromZip. Otherwise every manifest name that starts with nameSpace plus "."
        /// is served with that prefix replaced by path. For example,
        /// "EmbeddedHttpServer.Resources.ui_lightness.css.x.css" becomes "x.css" combined with
        /// path.
        /// </summary>
        public void AddResourcesFromManifest(string path, string nameSpace, Assembly assembly = null, string contentType = null, bool cacheNeverExpire = false)
		{
			// GetCallingAssembly gives the assembly of the code that called this method, so
			// callers from other assemblies get their own resources by default.
			if (assembly == null) assembly = Assembly.GetCallingAssembly();
			if(nameSpace.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
			{
                using (var s = assembly.GetManifestResourceStream(nameSpace))
				{ 
					using (var zipStream = new ZipInputStream(s))
					{
						AddResourcesFromZip(path, zipStream);
						return;
					}
				}
			}

			string namespacePrefix = nameSpace + ".";
			foreach (string ressource in assembly.GetManifestResourceNames())
			{
				if (ressource.StartsWith(namespacePrefix))
				{
					HttpResourceFromManifest res = new HttpResourceFromManifest(Path.Combine(path, ressource.Substring(namespacePrefix.Length)), ressource, assembly, contentType, cacheNeverExpire);
					AddResource(res);
				}
			}
		}
		
		/// <summary>
		/// Each entry is read fully into memory once, and the factory wraps the same buffer in a
		/// new MemoryStream for every request. An entry ending in "index.html" is also served at
		/// its folder path: "docs/index.html" adds "docs/", and a root "index.html" adds path +
		/// "/".
		/// </summary>
		public void AddResourcesFromZip(string path, ZipInputStream zipStream)
        {
			ZipEntry theEntry;
			while ((theEntry = zipStream.GetNextEntry()) != null)
			{
				using (var clone = new MemoryStream())
				{
					zipStream.CopyTo(clone);
					var buf = clone.ToArray();
					AddResource(new HttpResourceFromStream(Path.Combine(path, theEntry.Name),
						HttpResource.GetContentTypeFromFileExtension(Path.GetExtension(theEntry.Name)),
						() => new MemoryStream(buf),
						false, HttpZipTransferPolicy.Never
					));
					if (theEntry.Name.EndsWith("index.html"))
					{
						var p = theEntry.Name.Substring(0, theEntry.Name.Length - "index.html".Length);
						AddResource(new HttpResourceFromStream(p != "" ? Path.Combine(path, p) : path + "/",
							HttpResource.GetContentTypeFromFileExtension(Path.GetExtension(theEntry.Name)),
							() => new MemoryStream(buf),
							false, HttpZipTransferPolicy.Never
						));
					}
				}
			}
		}

		/// <summary>
		/// Walks the folder depth-first, with subfolders first and then files, and maps each one to
		/// path plus its name. A path ending in ".zip" is unpacked from the archive file instead.
		/// </summary>
		public void AddResourcesFromDisk(string path, string diskPath)
		{
			if (diskPath.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase)) 
			{ 
				using(var s = File.OpenRead(diskPath))
				using (var zipStream = new ZipInputStream(s))
				{
					AddResourcesFromZip(path, zipStream);
					return;
				}
			}

			foreach(var directory in Directory.GetDirectories(diskPath))
			{
				AddResourcesFromDisk(Path.Combine(path, Path.GetFileName(directory)), directory);
			}

			foreach (var file in Directory.GetFiles(diskPath))
			{
				AddResource(new HttpResourceFromFile(Path.Combine(path, Path.GetFileName(file)), file));
			}
		}

		/// <summary>
		/// Each bind address gets its own slot. A slot that fails to start is logged and skipped,
		/// so the server can run on fewer addresses, or on none.
		/// </summary>
		public void Start()
		{
			Logs.Info("démarrage du service {0}", InternalName);
			var listenOn = new List<ListenAddressDirective>(_Configuration.BindAddresses);
			var aps = new List<HttpServerSlot>();
			foreach (var listen in listenOn)
			{
				try
				{
					HttpServerSlot ap = new HttpServerSlot(this, new TcpListener(new IPEndPoint(listen.Address, listen.Port)), listen.SSL, _Statistics.GetOrCreateForLAD(listen));
					ap.Start();
					aps.Add(ap);
					Logs.Info("démarrage de l'écoute sur {0}", listen.ToString());
				}
				catch (Exception ex)
				{
					Logs.Error(ex, "ne peut écouter sur {0}", listen.ToString());
				}
			}
			_AccessPoints = aps.ToArray();

			var upnpmgr = _UPNPBoxManager;
			// The UPnP port opening and each slot's RunAsync are started without being awaited, so
			// Start returns while they run.
			if (upnpmgr != null) upnpmgr.OpenPortsAsync(Logs, CurrentlyListenOn, Traitment.CancellationToken, 60);
			foreach (var ap in _AccessPoints) ap.RunAsync();
		}

		public IOStatsCollection GetStatistics()
		{
			return _Statistics.Copy();
		}

		/// <summary>
		/// Gathers usage entries from the slots created by the last Start.
		/// </summary>
		public List<HttpUsage> GetUsages()
		{
			List<HttpUsage> usages = new List<HttpUsage>();
			foreach (var ap in _AccessPoints)
				ap.CollectUsages(usages);
			return usages;
		}

		/// <summary>
		/// _AccessPoints is cleared before the slots stop, so a second call does nothing and
		/// CurrentlyListenOn turns empty at once. All slots stop in parallel, and the UPnP cleanup
		/// in finally runs even if a stop fails.
		/// </summary>
		public async Task StopAsync(int timeout = 30)
		{
			var aps = _AccessPoints;
			if (aps != null) Logs.Info("demande d'arrêt du service {0}", InternalName);
			if (aps != null)
			{
				_AccessPoints = null;
				Logs.Info("arrêt du service {0}", InternalName);

				List<Task> tasks = new List<Task>();
				foreach (var ap in aps)
				{
					tasks.Add(ap.Stop(timeout));
				}
				try
				{
					await Task.WhenAll(tasks.ToArray());
				}
				finally
				{
					var upnpmgr = _UPNPBoxManager;
					if (upnpmgr != null) await upnpmgr.CleanUpAsync();
				}
			}
		}
		public event CompatibilityEventHandler CompatibilityRequired;
		/// <summary>
		/// Returns true only when a handler is attached; the caller then leaves the connection to
		/// that handler.
		/// </summary>
		internal bool OnCompatibilityRequired(NetworkStream originalStream, TcpClient tcpClient, byte[] alreadyRead)
		{
			if (CompatibilityRequired != null)
			{
				CompatibilityRequired(new CompatibilityEventArgs(originalStream, tcpClient, alreadyRead));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Walks the InnerException chain, so errors lists the innermost exception first, and the
		/// status code comes from that innermost one: its own code for HttpErrorException, 404 for
		/// FileNotFoundException, 500 otherwise.
		/// </summary>
		public virtual void OnBuildExceptionPage(HttpResponse response, Exception error)
		{
			var errorCode = HttpStatusCode.InternalServerError;
			Exception finalError = error;
			var errors = new List<Exception>();
			while (error != null)
			{
				finalError = error;
				errors.Insert(0, error);
				error = error.InnerException;
			}
			if (finalError is HttpErrorException) errorCode = ((HttpErrorException)finalError).ErrorCode;
			else if (finalError is FileNotFoundException) errorCode = HttpStatusCode.NotFound;
			else errorCode = HttpStatusCode.InternalServerError;
			var strw = new StreamWriter(response.ConfigureResponseStream("text/html; charset=utf-8", errorCode, 10));
			// Checks the content type the response actually got, to choose between nested HTML
			// blocks and a plain-text list.
			if (response.ContentType.StartsWith("text/html"))
			{
				strw.Write("<!-- ##!! ERROR !!## -->");
				strw.Write("<div class='fatal-error'>");
				foreach (var err in errors)
				{
					strw.Write("<div class='fe-encapsulated'>");
					strw.Write("<p class='fe-titre'>");
					strw.Write(WebUtility.HtmlEncode(err.Message));
					strw.Write("</p>");
					// For any code other than 500, only the first message is written and no stack
					// trace is shown.
					if (errorCode != HttpStatusCode.InternalServerError) break;
					if (err.StackTrace != null)
					{
						strw.Write("<ul class='fe-ss'><li>");
						strw.Write(WebUtility.HtmlEncode(err.StackTrace.Replace("\r", "")).Replace("\n", "</li><li>"));
						strw.Write("</li></ul>");
					}
				}
				foreach (var err in errors)
				{
					strw.Write("</div>");
				}
				strw.Write("</div>");
			}
			else
			{
				// Plain-text form: each exception writes its message, then its stack trace with
				// every line indented by a tab.
				foreach (var e in errors)
				{
					strw.Write("* ");
					strw.Write(e.Message);
					strw.Write("\r\n\t");
					strw.Write(e.StackTrace.Replace("\n", "\n\t"));
					strw.Write("\r\n");
				}
			}
			strw.Flush();
			strw.Dispose();
		}

		public virtual void OnBuildGenericResponsePage(HttpResponse response, HttpStatusCode errorCode)
		{
			// The body is just the status name, for example "NotFound".
			response.ConfigureResponseString(errorCode.ToString(), "text/plain; charset=utf-8", errorCode);
		}

		internal async Task<bool> RequestAuthorizationAsync(HttpResponse response, string user, string password)
        {
			return await OnRequestAuthorizationAsync(response, user, password);
        }

		/// <summary>
		/// user vaut null pour une requête sans identifiants : par défaut elle passe, et aucun identifiant n'est reconnu
		/// </summary>
		protected virtual async Task<bool> OnRequestAuthorizationAsync(HttpResponse response, string user, string password)
        {
			// Yield keeps the default truly asynchronous. The result is true only for a request
			// without credentials (user null).
			await Task.Yield();
			return user == null;
		}
		#endregion
		/// <summary>
		/// Returns the ban end while it is still in the future. Finding an expired entry purges the
		/// whole list and returns null.
		/// </summary>
		public DateTime? GetIsBanned(IPAddress address)
		{
			if (_BanList.TryGetValue(address.ToString(), out DateTime end))
			{
				if (end > DateTime.UtcNow) return end;
				else BanListPurge();
			}
			return null;
		}
		public void BanListPurge()
		{
			// ConcurrentDictionary allows removal during enumeration, so expired entries are
			// dropped in a single pass.
			foreach (var ban in _BanList)
			{
				if (ban.Value < DateTime.UtcNow)
				{
					_BanList.TryRemove(ban.Key, out _);
				}
			}
		}
		/// <summary>
		/// The end is always reset to now plus time, so a new shorter ban can shorten a longer one.
		/// Open connections from the address are then closed on every slot.
		/// </summary>
		public void BanIP(IPAddress addr, TimeSpan time)
		{
			// On augmente ou on ajoute la maintenant plus la durée
			_BanList.AddOrUpdate(addr.ToString(), DateTime.UtcNow.Add(time), (k, o) => DateTime.UtcNow.Add(time));

			// On supprime les clients en cours
			var aps = _AccessPoints.ToArray();
			foreach (var ap in aps) ap.CloseClients(addr, false);
		}

		public void UnbanIP(IPAddress addr)
		{
			_BanList.TryRemove(addr.ToString(), out _);
		}

		public void RefreshSubnets()
		{
			// Clearing the cache makes the next GetLinkType read the interfaces again.
			_OurSubnets = null;
		}


		/// <summary>
		/// Découvre s'il s'agit d'un hôte du réseau local
		/// </summary>
		/// <param name="remoteAddr"></param>
		/// <returns></returns>
		public LinkType GetLinkType(IPAddress remoteAddr)
		{
			// Loopback is Local. Interface data is cached lazily in _OurSubnets and _IPs6 and
			// rebuilt when either one is null.
			if (IPAddress.IsLoopback(remoteAddr)) return LinkType.Local;
			var subnets = _OurSubnets;
			var ips6 = _IPs6;
			if (subnets == null || ips6 == null)
			{
				List<IPSubnet> nsubs = new List<IPSubnet>();
				List<IPAddress> nips6 = new List<IPAddress>();
				var adapters = NetworkInterface.GetAllNetworkInterfaces();
				foreach (NetworkInterface adapter in adapters)
				{
					IPInterfaceProperties properties = adapter.GetIPProperties();
					if (properties != null)
					{
						foreach (UnicastIPAddressInformation unicastAddress in properties.UnicastAddresses)
						{
							if (unicastAddress != null)
							{
								try
								{
									if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
									{
										nsubs.Add(new IPSubnet(unicastAddress.Address, unicastAddress.IPv4Mask));
									}
									else if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetworkV6)
									{
										nips6.Add(unicastAddress.Address);
									}
								}
								catch (Exception ex)
								{
									Logs.Error(ex, "erreur lors de la détection des paramètres de la carte pour l'IP {0}", unicastAddress.Address);
								}
							}
						}
					}
				}
				subnets = nsubs.ToArray();
				ips6 = nips6.ToArray();
				_OurSubnets = subnets;
				_IPs6 = ips6;
			}
			// IPv6: an address of one of our interfaces is Host, a link-local address is LAN, and
			// anything else is WAN.
			if (remoteAddr.AddressFamily == AddressFamily.InterNetworkV6)
			{
				foreach (var ipl in ips6)
				{
					if (ipl.Equals(remoteAddr)) return LinkType.Host;
				}
				if (remoteAddr.IsIPv6LinkLocal)
				{
					return LinkType.LAN;
				}
				return LinkType.WAN;
			}
			LinkType result = LinkType.WAN;
			foreach (IPSubnet subnet in subnets)
			{
				if (subnet.Address.Equals(remoteAddr)) return LinkType.Host;
				if (subnet.IsOnSubnet(remoteAddr)) result = LinkType.LAN;
			}
			return result;
		}

        /// <summary>
        /// Renvoie les IPs contactables pour ce serveur
        /// </summary>
        public List<UnicastIPAddressInformation> GetReachableIPAddresses()
        {
			// Keeps each interface address whose family matches a current listen address that is
			// either the wildcard of that family or the same address. An address is added once for
			// each directive it matches.
			var lst = new List<UnicastIPAddressInformation>();
            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                var properties = adapter.GetIPProperties();
                foreach (var addr in properties.UnicastAddresses)
                {
					foreach (var listen in CurrentlyListenOn)
					{
						if (listen.Address.AddressFamily == addr.Address.AddressFamily)
						{
							if (listen.Address.AddressFamily == AddressFamily.InterNetworkV6)
							{
								if (listen.Address.ToString() == IPAddress.IPv6Any.ToString() || listen.Address.ToString() == addr.Address.ToString())
									lst.Add(addr);
							}
							else
							{
								if (listen.Address.ToString() == "0.0.0.0" || listen.Address.ToString() == addr.Address.ToString())
									lst.Add(addr);
							}
						}
					}
                }
            }
			return lst;
        }

        public IPAddress GetLanIP()
        {
			var lst = new List<IPSubnet>();

            var adapters = NetworkInterface.GetAllNetworkInterfaces();
			IPAddress nonMask = IPAddress.Parse("255.255.255.255");
            foreach (NetworkInterface adapter in adapters)
			{
				IPInterfaceProperties properties = adapter.GetIPProperties();
				if (properties != null)
				{
					foreach (UnicastIPAddressInformation unicastAddress in properties.UnicastAddresses)
					{
						if (unicastAddress != null)
						{
							try
							{
								if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork && !nonMask.Equals(unicastAddress.IPv4Mask))
								{
									lst.Add(new IPSubnet(unicastAddress.Address, unicastAddress.IPv4Mask));
								}
							}
							catch (Exception ex)
							{
								Logs.Error(ex, "erreur lors de la détection des paramètres de la carte pour l'IP {0}", unicastAddress.Address);
							}
						}
					}
				}
			}

            foreach(var rip in GetReachableIPAddresses())
            {
                if (rip.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    foreach (var subnet in lst)
                    {
                        if(subnet.IsOnSubnet(rip.Address))
                            return rip.Address;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Returns the first reachable IPv6 address that is not link-local or loopback and that the
        /// system marks as DNS-eligible, or null.
        /// </summary>
        public IPAddress GetPublicIPv6Address()
        {
			foreach (var rip in GetReachableIPAddresses())
			{
				if (
					rip.Address.AddressFamily == AddressFamily.InterNetworkV6 &&
					!rip.Address.IsIPv6LinkLocal &&
					!IPAddress.IsLoopback(rip.Address) &&
					rip.IsDnsEligible)
                {
					return rip.Address;
                }
			}
			return null;
        }
    }
}
