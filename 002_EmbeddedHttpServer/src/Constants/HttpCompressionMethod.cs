/*
 * Bit flags for HTTP compression, so values combine: gzip | deflate is 3.
 */
using System;

namespace EmbeddedHttpServer.Constants
{
	[Flags]
	public enum HttpCompressionMethod
	{
		None = 0,
		gzip = 1,
		deflate = 2
	}
}
