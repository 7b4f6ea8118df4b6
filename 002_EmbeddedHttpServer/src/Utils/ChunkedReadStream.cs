/*
 * Decodes an HTTP chunked body from the source stream. Each Read first parses a hexadecimal size
 * line whenever the current chunk is used up, then copies at most the rest of that chunk. A zero
 * size ends the body once the trailer lines up to the empty line have been skipped.
 */
using System;
using System.IO;
using System.Text;

namespace EmbeddedHttpServer.Utils
{
	/// <summary>
	/// Lecture d'un corps en Transfer-Encoding: chunked (les membres d'un flux en lecture seule viennent de CappedStream)
	/// </summary>
	public class ChunkedReadStream : CappedStream
	{
		private readonly Stream _Source;
		private long _Morceau;
		private bool _Fin;

		public ChunkedReadStream(Stream source) : base(source, 0)
		{
			_Source = source;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (_Fin) return 0;
			if (_Morceau == 0)
			{
				// Chunk extensions after ';' are dropped, so "1a;x=y" gives 26.
				_Morceau = Convert.ToInt64(LireLigne().Split(';')[0].Trim(), 16);
				if (_Morceau == 0)
				{
					_Fin = true;
					while (LireLigne() != "") { } // en-têtes de fin
					return 0;
				}
			}
			int lus = _Source.Read(buffer, offset, (int)Math.Min(count, _Morceau));
			if (lus == 0) throw new EndOfStreamException();
			if ((_Morceau -= lus) == 0) LireLigne();
			return lus;
		}

		private string LireLigne()
		{
			var ligne = new StringBuilder();
			int c;
			while ((c = _Source.ReadByte()) != '\n')
			{
				if (c < 0) throw new EndOfStreamException();
				if (c != '\r') ligne.Append((char)c);
			}
			return ligne.ToString();
		}
	}
}
