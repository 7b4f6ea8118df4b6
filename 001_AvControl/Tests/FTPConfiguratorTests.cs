using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AvControl;
using NetworkLayer.Utilitaires;
using Xunit;

public class FTPConfiguratorTests
{
	static T Champ<T>(Control c, string nom) where T : Control => (T)c.Controls.Find(nom, true)[0];

	[Fact]
	public void URL_DepuisLesChampsPuisRetour()
	{
		var ftp = new FTPConfigurator();
		Champ<TextBox>(ftp, "vTextBoxHost").Text = "ftp.example:2121";
		Champ<TextBox>(ftp, "vTextBoxUser").Text = "jean";
		Champ<TextBox>(ftp, "vTextBoxPass").Text = "secret";
		Champ<AvTextBox.AvRepertoire>(ftp, "vTextBoxPath").Repertoire = "in\\box";
		var url = ftp.URL;
		Assert.Equal(("ftp.example", 2121, "ftp", "in/box/", "jean", "secret"), (url.Host, (int)url.Port, url.Protocol, url.Path, url.User, url.Password));
		Assert.True(Champ<TextBox>(ftp, "vTextBoxPass").UseSystemPasswordChar);

		var autre = new FTPConfigurator { URL = new VNWURL { Host = "imap.example", Port = 993, Protocol = "imaps", Password = "privkey://cle" } };
		Assert.Equal("imap.example", Champ<TextBox>(autre, "vTextBoxHost").Text);
		Assert.Equal(FtpClient.TypeServeur.IMAP, Champ<ComboBox>(autre, "avTypeServeur").SelectedItem);
		Assert.True(Champ<CheckBox>(autre, "vCheckBoxSSL").Checked);
		Assert.False(Champ<TextBox>(autre, "vTextBoxPass").UseSystemPasswordChar);
		autre.URL = VNWURL.FromString("imaps://imap.example/"); // sans port : celui du protocole
		Assert.Equal("imap.example", Champ<TextBox>(autre, "vTextBoxHost").Text);

		autre.URL = url;
		Assert.Equal("ftp.example:2121", Champ<TextBox>(autre, "vTextBoxHost").Text);
		Assert.Equal(FtpClient.TypeServeur.FTP, Champ<ComboBox>(autre, "avTypeServeur").SelectedItem);
		Assert.False(Champ<CheckBox>(autre, "vCheckBoxSSL").Checked);
		Assert.Equal("in/box/", Champ<AvTextBox.AvRepertoire>(autre, "vTextBoxPath").Repertoire);
	}

	[Fact]
	public void Verifier_SIdentifieAuServeurFTP()
	{
		Assert.Equal("Félicitations, le serveur est correctement paramétré !", Verifier("motdepasse"));
		Assert.StartsWith("530 ", Verifier("mauvais"));
	}

	/// <summary>
	/// Clique sur Vérifier (serveur FTP de .ci/run) et rend le texte de la boîte de message
	/// </summary>
	static string Verifier(string motDePasse)
	{
		var fenetre = new Form();
		var ftp = new FTPConfigurator { URL = VNWURL.FromString("ftp://ftptest:" + motDePasse + "@127.0.0.1:2121/") };
		fenetre.Controls.Add(ftp);
		fenetre.Show();
		string message = null;
		var minuteur = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
		minuteur.Tick += delegate
		{
			var boite = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != fenetre);
			if (boite == null) return;
			message = (string)boite.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(boite);
			boite.Close();
		};
		Champ<Button>(ftp, "vButtonCheck").PerformClick();
		for (var fin = DateTime.Now.AddSeconds(20); message == null && DateTime.Now < fin; Thread.Sleep(10))
			Application.DoEvents();
		minuteur.Dispose();
		fenetre.Dispose();
		return message;
	}
}
