/*
 * Starts a fake box answering SSDP on loopback, then checks that the server maps its port there,
 * adds it again on refresh and deletes it at stop.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using BoxUPnP;
using EmbeddedHttpServer;
using Xunit;

public class UPnPTests : ServeurDeTest
{
	[Fact]
	public async Task OuvreLesPortsSurLaBox_PuisLesReferme()
	{
		var box = new Box(0);
		box.Start();
		UPNPBoxManager.SSDPEndPoint = new IPEndPoint(IPAddress.Loopback, box.SSDPPort);
		Serveur.SetUPNPAutoConfig(false, "Polaris test");
		Serveur.Start();
		Assert.True(SpinWait.SpinUntil(() => box.Mappings.ContainsKey(Port), 5000));
		Assert.Equal("127.0.0.1:" + Port + " Polaris test (3600 s)", box.Mappings[Port]);
		await Serveur.RefreshUPNP(CancellationToken.None);
		// One AddPortMapping is made at start and a second on refresh.
		Assert.Equal(2, box.Additions);
		await Serveur.StopAsync(1);
		Assert.Empty(box.Mappings);
	}
}
