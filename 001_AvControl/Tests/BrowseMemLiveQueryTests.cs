using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AvControl.Exemple;
using LienSGBDM;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BrowseMemLiveQueryTests : IDisposable
{
	const string Central = "Host=127.0.0.1;Username=postgres;Password=postgres;Database=postgres";
	readonly Form Fenetre = new Form();
	readonly BrowseCentral Browse = new BrowseCentral();
	Label Information => Browse.Controls.OfType<Label>().Single();
	ListView Lignes => Browse.Controls.OfType<ListView>().Single();

	public BrowseMemLiveQueryTests()
	{
		Fenetre.Controls.Add(Browse);
		Fenetre.Show();
	}

	public void Dispose() => Fenetre.Dispose();

	static bool Attendre(Func<bool> condition, double secondes = 10)
	{
		for (var fin = DateTime.Now.AddSeconds(secondes); !condition() && DateTime.Now < fin; Thread.Sleep(10))
			Application.DoEvents();
		return condition();
	}

	[Fact]
	public void Reload_MontreLeChargementPuisLesLignes()
	{
		SGBDM.Replicateur.Connexion = Central;
		Browse.Reload("SELECT v.* FROM (VALUES ('1', 'Un'), ('2', 'Deux'), ('3', 'Trois')) AS v, pg_sleep(1)");
		Assert.True(Attendre(() => Information.Visible));
		Assert.Equal("Chargement des informations depuis le central...", Information.Text);
		Assert.True(Attendre(() => Lignes.Items.Count == 3));
		Assert.Equal(new[] { "2", "Deux" }, Lignes.Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
		Assert.NotEqual(Lignes.Items[0].BackColor, Lignes.Items[1].BackColor);
		Assert.True(Attendre(() => !Information.Visible));
	}

	[Fact]
	public void Reload_CentralInjoignable_MontreLErreur()
	{
		SGBDM.Replicateur.Connexion = Central + ";Port=1";
		Browse.Reload(BrowseCentral.RequeteParDefaut);
		Assert.True(Attendre(() => Information.Text == "Impossible de récupérer les informations à partir du central !" && Information.Visible));
	}

	[Fact]
	public void CancelReload_TermineLaRequeteEnCours()
	{
		SGBDM.Replicateur.Connexion = Central;
		Browse.Reload("SELECT pg_sleep(30)::text");
		Assert.True(Attendre(() => Information.Visible));
		Thread.Sleep(500);
		// La fin de la première requête, annulée, ne doit pas faire oublier la seconde
		Browse.Reload("SELECT pg_sleep(30)::text");
		Attendre(() => false, 1);
		var chrono = Stopwatch.StartNew();
		Browse.CancelReload();
		Assert.True(Attendre(() => !Information.Visible, 5));
		Assert.True(chrono.Elapsed.TotalSeconds < 5);
	}
}
