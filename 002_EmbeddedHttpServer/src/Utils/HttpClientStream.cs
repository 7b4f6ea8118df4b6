using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EmbeddedHttpServer.Utils
{
	/// <summary>
	/// Flux d'une connexion : lu par blocs, en lignes puis en octets ; compte les octets lus et écrits
	/// </summary>
	public class HttpClientStream : Stream
	{
		private readonly Stream _Flux;
		private readonly Action<long, long> _Compter;
		/// <summary>
		/// ReadLineAsync and Read share this buffer. Bytes buffered while looking for a line end
		/// are served first by Read, so a body that follows the headers is not lost.
		/// </summary>
		private readonly byte[] _Tampon = new byte[8192];
		private int _Debut, _Fin;

		/// <param name="compter">Reçoit les octets lus et écrits</param>
		public HttpClientStream(Stream flux, Action<long, long> compter)
		{
			_Flux = flux;
			_Compter = compter;
		}

		/// <summary>
		/// Tout ce qui a été lu depuis le début (valable jusqu'à la fin de la première ligne)
		/// </summary>
		public byte[] AlreadyRead()
		{
			// The copy runs from index 0 to _Fin, so it includes bytes already consumed.
			var lus = new byte[_Fin];
			Array.Copy(_Tampon, lus, _Fin);
			return lus;
		}

		/// <summary>
		/// Lit une ligne (sans CR/LF) ; null à la fin du flux. Une ligne plus longue que le tampon est rendue par morceaux.
		/// </summary>
		public async Task<string> ReadLineAsync()
		{
			var ligne = new StringBuilder();
			while (true)
			{
				if (_Debut == _Fin && !await RemplirAsync()) return ligne.Length > 0 ? ligne.ToString() : null;
				// Only the unread part is searched.
				int fin = Array.IndexOf(_Tampon, (byte)'\n', _Debut, _Fin - _Debut);
				int jusque = fin < 0 ? _Fin : fin;
				ligne.Append(Encoding.UTF8.GetString(_Tampon, _Debut, jusque - _Debut));
				_Debut = fin < 0 ? _Fin : fin + 1;
				// A line is cut once it reaches the buffer size (8192), so an endless line cannot
				// grow without bound. A trailing CR is removed.
				if (fin >= 0 || ligne.Length >= _Tampon.Length) return ligne.ToString().TrimEnd('\r');
			}
		}

		private async Task<bool> RemplirAsync()
		{
			// This is called only when everything is consumed, so resetting a full buffer drops
			// nothing unread. Until it fills, reads append after _Fin.
			if (_Fin == _Tampon.Length) _Debut = _Fin = 0;
			int lus = await _Flux.ReadAsync(_Tampon, _Fin, _Tampon.Length - _Fin);
			// Incoming bytes are counted, including 0 at the end of the stream.
			_Compter(lus, 0);
			_Fin += lus;
			return lus > 0;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// A synchronous read blocks on the asynchronous fill.
			if (_Debut == _Fin && !RemplirAsync().GetAwaiter().GetResult()) return 0;
			// Only buffered bytes are returned, possibly fewer than count.
			int lus = Math.Min(count, _Fin - _Debut);
			Array.Copy(_Tampon, _Debut, buffer, offset, lus);
			_Debut += lus;
			return lus;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			_Flux.Write(buffer, offset, count);
			_Compter(0, count);
		}

		public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			_Compter(0, count);
			return _Flux.WriteAsync(buffer, offset, count, cancellationToken);
		}

		public override void Flush() => _Flux.Flush();
		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => true;
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
	}
}
