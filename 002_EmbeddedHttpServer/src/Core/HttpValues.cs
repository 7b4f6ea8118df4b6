using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace EmbeddedHttpServer.Core
{
	/// <summary>
	/// En-têtes HTTP : noms sans casse, valeurs d'un même nom jointes par des virgules
	/// </summary>
	public class HttpHeadersCollection : NameValueCollection
	{
	}

	/// <summary>
	/// Valeurs nommées : paramètres de l'URL, d'un formulaire, cookies
	/// </summary>
	public class HttpValues : NameValueCollection
	{
		/// <summary>
		/// Lit les paramètres de l'URL, et ceux d'un corps de formulaire (urlencoded) : true quand le corps a été lu
		/// </summary>
		public async Task<bool> FillFromRequestAsync(HttpRequest request)
		{
			// URL parameters are added first. A name present in both the URL and the form yields
			// both values, URL first, joined by a comma.
			Fill(request.URI.Query.TrimStart('?'));
			// Only urlencoded bodies are read here. Any other body stays unread for the handler,
			// and false is returned.
			if (!request.ContentType.StartsWith("application/x-www-form-urlencoded") || request.RequestBodyStream == null) return false;
			// Disposing the reader also closes the request body stream.
			using (var lecteur = new StreamReader(request.RequestBodyStream))
				Fill(await lecteur.ReadToEndAsync());
			return true;
		}

		/// <summary>
		/// Ajoute un cookie "nom=valeur"
		/// </summary>
		public void GetFromCookieString(string cookie)
		{
			Fill(cookie);
		}

		private void Fill(string texte)
		{
			// Empty pairs, as in "a=1&&b=2", are skipped. A name without "=" gets an empty value,
			// and "a=b=c" gives a = "b=c".
			foreach (var paire in texte.Split('&'))
			{
				if (paire == "") continue;
				var nomValeur = paire.Split(new[] { '=' }, 2);
				Add(WebUtility.UrlDecode(nomValeur[0]), nomValeur.Length > 1 ? WebUtility.UrlDecode(nomValeur[1]) : "");
			}
		}
	}
}
