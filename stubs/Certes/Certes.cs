// STAND-IN : remplace le client Certes (non servi par NuGet) et l'autorité Let's Encrypt qu'il interroge.
// Seuls les membres qu'appelle HttpServer. L'autorité tourne dans le processus : elle garde les comptes qui lui sont
// ouverts, accepte les défis DNS-01 (aucun DNS n'est interrogé ici) et signe avec sa propre clé les certificats demandés
// par une CSR ; BouncyCastle fait le travail sur les clés, la CSR, le certificat et le PFX.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Certes.Acme;
using Certes.Acme.Resource;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Certes
{
	public enum KeyAlgorithm
	{
		ES256
	}

	/// <summary>
	/// Paire de clés EC P-256
	/// </summary>
	public class Key
	{
		internal readonly AsymmetricCipherKeyPair Pair;

		internal Key(AsymmetricCipherKeyPair pair)
		{
			Pair = pair;
		}

		public string ToPem()
		{
			var texte = new StringWriter();
			var pem = new PemWriter(texte);
			pem.WriteObject(Pair.Private);
			pem.Writer.Flush();
			return texte.ToString();
		}

		/// <summary>
		/// Valeur TXT du défi DNS-01 : base64url(SHA-256(jeton "." empreinte JWK de la clé))
		/// </summary>
		public string DnsTxt(string token) => Base64Url(Sha256(token + "." + Thumbprint()));

		/// <summary>
		/// Empreinte JWK (RFC 7638) de la clé publique
		/// </summary>
		internal string Thumbprint()
		{
			var q = ((ECPublicKeyParameters)Pair.Public).Q.Normalize();
			return Base64Url(Sha256("{\"crv\":\"P-256\",\"kty\":\"EC\",\"x\":\"" + Base64Url(q.AffineXCoord.GetEncoded()) + "\",\"y\":\"" + Base64Url(q.AffineYCoord.GetEncoded()) + "\"}"));
		}

		internal static byte[] Sha256(string texte)
		{
			using (var sha = SHA256.Create()) return sha.ComputeHash(Encoding.UTF8.GetBytes(texte));
		}

		internal static string Base64Url(byte[] octets) => Convert.ToBase64String(octets).TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}

	public static class KeyFactory
	{
		public static Key NewKey(KeyAlgorithm algorithm)
		{
			var generateur = new ECKeyPairGenerator();
			generateur.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
			return new Key(generateur.GenerateKeyPair());
		}

		public static Key FromPem(string pem) => new Key((AsymmetricCipherKeyPair)new PemReader(new StringReader(pem)).ReadObject());
	}

	public class CsrInfo
	{
		public string CountryName { get; set; }
		public string State { get; set; }
		public string Locality { get; set; }
		public string Organization { get; set; }
		public string OrganizationUnit { get; set; }
		public string CommonName { get; set; }
	}

	/// <summary>
	/// Certificat délivré et celui de l'autorité
	/// </summary>
	public class CertificateChain
	{
		internal readonly X509Certificate Certificate;
		internal readonly X509Certificate Issuer;

		internal CertificateChain(X509Certificate certificate, X509Certificate issuer)
		{
			Certificate = certificate;
			Issuer = issuer;
		}

		public PfxBuilder ToPfx(Key key) => new PfxBuilder(this, key);
	}

	public class PfxBuilder
	{
		private readonly CertificateChain _Chain;
		private readonly Key _Key;

		internal PfxBuilder(CertificateChain chain, Key key)
		{
			_Chain = chain;
			_Key = key;
		}

		/// <summary>
		/// Le PFX (PKCS#12) : la clé privée, le certificat et celui de l'autorité
		/// </summary>
		public byte[] Build(string friendlyName, string password)
		{
			var pfx = new Pkcs12StoreBuilder().Build();
			pfx.SetKeyEntry(friendlyName, new AsymmetricKeyEntry(_Key.Pair.Private), new[] { new X509CertificateEntry(_Chain.Certificate), new X509CertificateEntry(_Chain.Issuer) });
			using (var octets = new MemoryStream())
			{
				pfx.Save(octets, password.ToCharArray(), new SecureRandom());
				return octets.ToArray();
			}
		}
	}

	/// <summary>
	/// Session avec l'autorité, au nom d'un compte (sa clé)
	/// </summary>
	public class AcmeContext
	{
		private readonly Autorite _Autorite;
		public Key AccountKey { get; }

		public AcmeContext(Uri directoryUri, Key accountKey = null)
		{
			_Autorite = Autorite.Pour(directoryUri);
			AccountKey = accountKey ?? KeyFactory.NewKey(KeyAlgorithm.ES256);
		}

		/// <summary>
		/// Le compte de la clé ; erreur si l'autorité ne le connaît pas
		/// </summary>
		public Task<IAccountContext> Account()
		{
			if (!_Autorite.Comptes.Contains(AccountKey.Thumbprint())) throw new InvalidOperationException("compte inconnu de l'autorité");
			return Task.FromResult<IAccountContext>(new Compte());
		}

		public Task<IAccountContext> NewAccount(string email, bool termsOfServiceAgreed)
		{
			if (!termsOfServiceAgreed) throw new InvalidOperationException("conditions d'utilisation non acceptées");
			lock (_Autorite) _Autorite.Comptes.Add(AccountKey.Thumbprint());
			return Task.FromResult<IAccountContext>(new Compte());
		}

		public Task<IOrderContext> NewOrder(IList<string> identifiers) => Task.FromResult<IOrderContext>(new Commande(_Autorite, identifiers.ToArray()));
	}

	/// <summary>
	/// L'autorité du processus : sa clé, son certificat, ses comptes
	/// </summary>
	internal class Autorite
	{
		private static readonly Dictionary<Uri, Autorite> _Autorites = new Dictionary<Uri, Autorite>();
		internal readonly HashSet<string> Comptes = new HashSet<string>();
		internal readonly Key Cle = KeyFactory.NewKey(KeyAlgorithm.ES256);
		internal readonly X509Certificate Certificat;

		private Autorite()
		{
			Certificat = Signer(new X509Name("CN=Stand-in Let's Encrypt CA"), Cle.Pair.Public, null);
		}

		internal static Autorite Pour(Uri annuaire)
		{
			lock (_Autorites)
			{
				if (!_Autorites.TryGetValue(annuaire, out Autorite autorite)) _Autorites[annuaire] = autorite = new Autorite();
				return autorite;
			}
		}

		/// <summary>
		/// Vérifie la CSR et délivre un certificat pour les noms validés, au seul nom commun de la CSR
		/// </summary>
		internal CertificateChain Delivrer(Pkcs10CertificationRequest csr, string[] noms)
		{
			if (!csr.Verify()) throw new InvalidOperationException("CSR mal signée");
			var cn = csr.GetCertificationRequestInfo().Subject.GetValueList(X509Name.CN).Cast<string>().Single();
			if (!noms.Contains(cn)) throw new InvalidOperationException("nom commun hors de la commande : " + cn);
			return new CertificateChain(Signer(new X509Name("CN=" + cn), csr.GetPublicKey(), noms), Certificat);
		}

		/// <summary>
		/// Certificat signé par la clé de l'autorité : le sien (noms null) ou celui de noms
		/// </summary>
		private X509Certificate Signer(X509Name sujet, AsymmetricKeyParameter clePublique, string[] noms)
		{
			var generateur = new X509V3CertificateGenerator();
			generateur.SetSerialNumber(new BigInteger(64, new SecureRandom()).Add(BigInteger.One));
			generateur.SetIssuerDN(noms == null ? sujet : Certificat.SubjectDN);
			generateur.SetSubjectDN(sujet);
			generateur.SetNotBefore(DateTime.UtcNow.AddHours(-1));
			generateur.SetNotAfter(DateTime.UtcNow.AddDays(90));
			generateur.SetPublicKey(clePublique);
			if (noms != null)
				generateur.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(noms.Select(n => new GeneralName(GeneralName.DnsName, n)).ToArray()));
			else
				generateur.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
			return generateur.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", Cle.Pair.Private));
		}
	}
}

namespace Certes.Acme
{
	public static class WellKnownServers
	{
		/// <summary>
		/// Here this address only serves as the key of the in-process authority and is never
		/// contacted, unlike with Certes.
		/// </summary>
		public static Uri LetsEncryptV2 { get; } = new Uri("https://acme-v02.api.letsencrypt.org/directory");
	}

	public interface IAccountContext
	{
	}

	public interface IOrderContext
	{
		Task<IEnumerable<AuthorizationContext>> Authorizations();
		Task<CertificateChain> Generate(CsrInfo csr, Key key);
	}

	internal class Compte : IAccountContext
	{
	}

	/// <summary>
	/// Commande d'un certificat pour des noms : une autorisation par nom
	/// </summary>
	internal class Commande : IOrderContext
	{
		private readonly Autorite _Autorite;
		private readonly string[] _Noms;
		private readonly AuthorizationContext[] _Autorisations;

		internal Commande(Autorite autorite, string[] noms)
		{
			_Autorite = autorite;
			_Noms = noms;
			_Autorisations = noms.Select(n => new AuthorizationContext()).ToArray();
		}

		public Task<IEnumerable<AuthorizationContext>> Authorizations() => Task.FromResult<IEnumerable<AuthorizationContext>>(_Autorisations);

		/// <summary>
		/// Envoie à l'autorité une CSR (sujet de csr, noms de la commande, signée par key) et rend le certificat délivré
		/// </summary>
		public Task<CertificateChain> Generate(CsrInfo csr, Key key)
		{
			// The stub checks authorizations itself and signs with its own authority. With Certes,
			// the server finalizes the order and Let's Encrypt issues the chain.
			if (_Autorisations.Any(a => a.Challenge.Status != ChallengeStatus.Valid)) throw new InvalidOperationException("noms non validés");
			var sujet = new X509Name(new[] { X509Name.C, X509Name.ST, X509Name.L, X509Name.O, X509Name.OU, X509Name.CN },
				new[] { csr.CountryName, csr.State, csr.Locality, csr.Organization, csr.OrganizationUnit, csr.CommonName });
			var extensions = new X509ExtensionsGenerator();
			extensions.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(_Noms.Select(n => new GeneralName(GeneralName.DnsName, n)).ToArray()));
			var demande = new Pkcs10CertificationRequest(new Asn1SignatureFactory("SHA256WITHECDSA", key.Pair.Private), sujet, key.Pair.Public,
				new Org.BouncyCastle.Asn1.DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new Org.BouncyCastle.Asn1.DerSet(extensions.Generate()))));
			return Task.FromResult(_Autorite.Delivrer(demande, _Noms));
		}
	}

	public class AuthorizationContext
	{
		internal readonly ChallengeContext Challenge = new ChallengeContext();

		public Task<ChallengeContext> Dns() => Task.FromResult(Challenge);
	}

	/// <summary>
	/// Défi DNS-01 : l'autorité du stand-in l'accepte sans interroger de DNS
	/// </summary>
	public class ChallengeContext
	{
		internal ChallengeStatus Status = ChallengeStatus.Pending;

		public string Token { get; } = Key.Base64Url(Guid.NewGuid().ToByteArray());

		public Task<Challenge> Validate()
		{
			// Marks the challenge valid at once without any DNS lookup. With Certes, the server
			// checks the TXT record first, and the returned status may still be pending or
			// processing.
			Status = ChallengeStatus.Valid;
			return Task.FromResult(new Challenge { Status = Status });
		}
	}
}

namespace Certes.Acme.Resource
{
	public enum ChallengeStatus
	{
		Pending,
		Processing,
		Valid,
		Invalid
	}

	public class Challenge
	{
		public ChallengeStatus Status { get; set; }
		public AcmeError Error { get; set; }
	}

	public class AcmeError
	{
		public string Detail { get; set; }
	}
}
