/*
 * Defines the resources a server answers with and the table that picks one for a request path.
 * HttpResourceFromStream sets Last-Modified, ETag and Cache-Control and decides between 304 and a
 * body, possibly gzipped. Its subclasses only change where the bytes come from (assembly manifest
 * or file) and, for files, the modification date. ResourceDirectory turns each path into an
 * anchored pattern and gives back the longest matching resource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EmbeddedHttpServer.Constants;

namespace EmbeddedHttpServer.Core
{
	/// <summary>
	/// Ce que le serveur sert à un chemin (un * y remplace n'importe quelle suite de caractères)
	/// </summary>
	public abstract class HttpResource
	{
		public string Path { get; }

		protected HttpResource(string path)
		{
			// Backslashes become slashes, so a Windows-style path still matches request paths.
			Path = path.Replace('\\', '/');
		}

		/// <summary>
		/// Répond à la requête dans la réponse
		/// </summary>
		public abstract Task AnswerAsync(HttpRequest request, HttpResponse response);

		public static string GetContentTypeFromFileExtension(string extension)
		{
			// Matching ignores case, so ".PNG" works like ".png"; an unknown extension falls back
			// to generic binary.
			switch (extension.ToLower())
			{
				case ".htm":
				case ".html": return "text/html; charset=utf-8";
				case ".css": return "text/css";
				case ".js": return "application/javascript";
				case ".json": return "application/json";
				case ".txt": return "text/plain; charset=utf-8";
				case ".xml": return "text/xml";
				case ".svg": return "image/svg+xml";
				case ".png": return "image/png";
				case ".gif": return "image/gif";
				case ".jpg":
				case ".jpeg": return "image/jpeg";
				case ".ico": return "image/x-icon";
				default: return "application/octet-stream";
			}
		}
	}

	/// <summary>
	/// Ressource statique lue dans un flux : 304 si le client l'a déjà, gzip selon la politique
	/// </summary>
	public class HttpResourceFromStream : HttpResource
	{
		private readonly string _ContentType;
		private readonly Func<Stream> _Open;
		private readonly bool _CacheNeverExpire;
		private readonly HttpZipTransferPolicy _ZipPolicy;
		/// <summary>
		/// Taken once when the resource is built, so the ETag stays the same for the life of the
		/// process unless LastModified is overridden.
		/// </summary>
		private readonly DateTime _Creation = DateTime.UtcNow;

		public HttpResourceFromStream(string path, string contentType, Func<Stream> open, bool cacheNeverExpire, HttpZipTransferPolicy zipPolicy) : base(path)
		{
			_ContentType = contentType;
			_Open = open;
			_CacheNeverExpire = cacheNeverExpire;
			_ZipPolicy = zipPolicy;
		}

		protected virtual DateTime LastModified => _Creation;

		protected virtual Stream Open() => _Open();

		public override Task AnswerAsync(HttpRequest request, HttpResponse response)
		{
			// Drops the sub-second part, because the "r" date format keeps only whole seconds. The
			// ETag and the If-Modified-Since comparison then agree with the date sent, e.g.
			// 12:00:05.730 becomes 12:00:05.
			var modification = LastModified.AddTicks(-(LastModified.Ticks % TimeSpan.TicksPerSecond));
			// The ETag is the tick count of that date in hex, between quotes.
			var etag = "\"" + modification.Ticks.ToString("x") + "\"";
			response.Headers["Last-Modified"] = modification.ToString("r");
			response.Headers["ETag"] = etag;
			// 31536000 seconds is 365 days.
			response.Headers["Cache-Control"] = _CacheNeverExpire ? "max-age=31536000" : "no-cache";
			// If-None-Match, when present, decides alone; otherwise the client's If-Modified-Since
			// date is compared with the truncated date.
			if (request.IfNoneMatch != null ? request.IfNoneMatch == etag : request.IfModifiedSince >= modification)
			{
				response.ConfigureResponse(null, _ContentType, HttpStatusCode.NotModified);
			}
			else
			{
				response.ConfigureResponse(Open(), _ContentType, HttpStatusCode.OK);
				// gzip needs the client to accept it and either the Always policy or Auto with a
				// textual type. For example, "text/plain; charset=utf-8" matches ^text/ but
				// "image/png" matches nothing.
				response._Gzip = request.AcceptEncoding.HasFlag(HttpCompressionMethod.gzip) && (_ZipPolicy == HttpZipTransferPolicy.Always
					|| _ZipPolicy == HttpZipTransferPolicy.Auto && Regex.IsMatch(_ContentType, "^text/|javascript|json|xml"));
			}
			return Task.CompletedTask;
		}
	}

	public class HttpResourceFromManifest : HttpResourceFromStream
	{
		private readonly Assembly _Assembly;
		private readonly string _ResourceName;

		/// <summary>
		/// The open delegate is null because Open is overridden to read the manifest stream; the
		/// content type defaults to the one for the resource name's extension.
		/// </summary>
		public HttpResourceFromManifest(string path, string resourceName, Assembly assembly = null, string contentType = null, bool cacheNeverExpire = false)
			: base(path, contentType ?? GetContentTypeFromFileExtension(System.IO.Path.GetExtension(resourceName)), null, cacheNeverExpire, HttpZipTransferPolicy.Auto)
		{
			_Assembly = assembly ?? Assembly.GetCallingAssembly();
			_ResourceName = resourceName;
		}

		/// <summary>
		/// A missing resource name throws FileNotFoundException when the resource is answered.
		/// </summary>
		protected override Stream Open() => _Assembly.GetManifestResourceStream(_ResourceName) ?? throw new FileNotFoundException(_ResourceName);
	}

	public class HttpResourceFromFile : HttpResourceFromStream
	{
		private readonly string _File;

		public HttpResourceFromFile(string path, string file)
			: base(path, GetContentTypeFromFileExtension(System.IO.Path.GetExtension(file)), () => File.OpenRead(file), false, HttpZipTransferPolicy.Auto)
		{
			_File = file;
		}

		/// <summary>
		/// Read at each request, so a changed file gets a new ETag and date without rebuilding the
		/// resource.
		/// </summary>
		protected override DateTime LastModified => File.GetLastWriteTimeUtc(_File);
	}

	/// <summary>
	/// Ressources dont le chemin contient des * : la plus longue qui correspond répond
	/// </summary>
	public class ResourceDirectory
	{
		private readonly List<KeyValuePair<Regex, HttpResource>> _Resources = new List<KeyValuePair<Regex, HttpResource>>();

		public void Add(HttpResource resource)
		{
			var motif = new Regex("^" + Regex.Escape(resource.Path).Replace("\\*", ".*") + "$");
			lock (_Resources) _Resources.Add(new KeyValuePair<Regex, HttpResource>(motif, resource));
		}

		public HttpResource Fetch(string path)
		{
			lock (_Resources)
				return _Resources.Where(r => r.Key.IsMatch(path)).Select(r => r.Value).OrderByDescending(r => r.Path.Length).FirstOrDefault();
		}
	}
}
