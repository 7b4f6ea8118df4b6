/*
 * Read-only stream that gives at most a set number of bytes from another stream and then reports
 * end of data, leaving the source open for whatever follows.
 */
using System;
using System.IO;

namespace EmbeddedHttpServer.Utils
{
	/// <summary>
	/// Lecture limitée aux length premiers octets d'un flux
	/// </summary>
	public class CappedStream : Stream
	{
		private readonly Stream _Source;
		/// <summary>
		/// Bytes still allowed; it only goes down.
		/// </summary>
		private long _Reste;

		public CappedStream(Stream source, long length)
		{
			_Source = source;
			_Reste = length;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Reports end of data once the budget is used, even if the source has more.
			if (_Reste <= 0) return 0;
			// The cast is safe since the minimum never exceeds count. With 15 bytes left and count
			// 4096, at most 15 are read; a source that ends early simply returns fewer.
			int lus = _Source.Read(buffer, offset, (int)Math.Min(count, _Reste));
			_Reste -= lus;
			return lus;
		}

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => false;
		/// <summary>
		/// Length and position are unsupported, so callers must read until 0.
		/// </summary>
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
		public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
	}
}
