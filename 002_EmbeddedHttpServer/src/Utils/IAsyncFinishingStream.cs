/*
 * Declares a single asynchronous method that takes a cancellation token and returns an awaitable
 * Task.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EmbeddedHttpServer.Utils
{
	public interface IAsyncFinishingStream
	{
		Task FinishAsync(CancellationToken cancellationToken);
	}
}
