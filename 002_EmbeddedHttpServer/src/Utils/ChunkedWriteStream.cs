/*
 * Encodes an HTTP chunked body onto a destination stream. Every non-empty Write becomes one chunk:
 * its hexadecimal length line, the data, then CRLF. FinishAsync writes the zero-length chunk with
 * an empty trailer and flushes. The stream is write-only, and reading, seeking and length all
 * throw.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EmbeddedHttpServer.Utils
{
	/// <summary>
	/// Écriture d'un corps en Transfer-Encoding: chunked ; FinishAsync écrit le dernier morceau
	/// </summary>
	public class ChunkedWriteStream : Stream, IAsyncFinishingStream
	{
		private readonly Stream _Destination;

		public ChunkedWriteStream(Stream destination)
		{
			_Destination = destination;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// An empty write is skipped because a zero-size chunk would end the body early.
			if (count == 0) return;
			// The length is lowercase hex, so 300 bytes give the line "12c".
			var taille = Encoding.ASCII.GetBytes(count.ToString("x") + "\r\n");
			_Destination.Write(taille, 0, taille.Length);
			_Destination.Write(buffer, offset, count);
			_Destination.Write(new byte[] { 13, 10 }, 0, 2);
		}

		public async Task FinishAsync(CancellationToken cancellationToken)
		{
			var fin = Encoding.ASCII.GetBytes("0\r\n\r\n");
			await _Destination.WriteAsync(fin, 0, fin.Length, cancellationToken);
			await _Destination.FlushAsync(cancellationToken);
		}

		public override bool CanRead => false;
		public override bool CanSeek => false;
		public override bool CanWrite => true;
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public override void Flush() => _Destination.Flush();
		public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
	}
}
