/*
 * Reads Name=value arguments into CurrentUser.Params, points the central link at ConnexionCentral,
 * then builds one window. The window holds a live list of the central, the stock movement types, a
 * SQL box with reload and cancel buttons, and an FTP configurator. Recharger hands the box's text
 * to BrowseCentral.Reload. FormatQuery takes that text as the SQL, and FillData turns each result
 * row into a LigneCentral.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LienSGBDM;
using Parametre;
using piu_GestionStock.Metier.Mouvement;
using RepGestionBase;
using TemplateObjet;

namespace AvControl.Exemple {
  /// <summary>
  /// Exemple : une fenêtre qui héberge les contrôles de AvControl.
  /// Arguments : les paramètres de l'utilisateur, Nom=valeur (ParamsProxy=http://hôte:port, ConnexionCentral=chaîne de connexion PostgreSQL)
  /// </summary>
  static class Program {
    [STAThread]
    static void Main(string[] args) {
      foreach (string Arg in args) {
        // Splitting at the first '=' only keeps later ones in the value:
        // "ConnexionCentral=Host=h;Port=5432" gives the value "Host=h;Port=5432".
        string[] NomValeur = Arg.Split(new[] { '=' }, 2);
        // A bare name maps to ""; a repeated name keeps its last value.
        CurrentUser.Params[NomValeur[0]] = NomValeur.Length > 1 ? NomValeur[1] : "";
      }
      SGBDM.Replicateur.Connexion = CurrentUser.Params.GetString("ConnexionCentral");

      Form Fenetre = new Form { Text = "AvControl", ClientSize = new Size(700, 450) };
      BrowseCentral Central = new BrowseCentral { Dock = DockStyle.Fill };
      IBrowseBonMvtType Types = new IBrowseBonMvtType { Dock = DockStyle.Right, Width = 200 };
      Types.Liste.AddRange((MetierMvt.TypeRealMvt[])Enum.GetValues(typeof(MetierMvt.TypeRealMvt)));
      Types.GeneListeNonThread();
      TextBox Requete = new TextBox { Dock = DockStyle.Top, Text = BrowseCentral.RequeteParDefaut };
      Button Recharger = new Button { Text = "Recharger", Dock = DockStyle.Top };
      Recharger.Click += delegate { Central.Reload(Requete.Text); };
      Button Annuler = new Button { Text = "Annuler", Dock = DockStyle.Top };
      Annuler.Click += delegate { Central.CancelReload(); };
      // Docking runs from the last added control back. The configurator takes the top edge first,
      // then Requete, Recharger and Annuler below it, then Types on the right, and Central fills
      // the rest.
      Fenetre.Controls.AddRange(new Control[] { Central, Types, Annuler, Recharger, Requete, new FTPConfigurator { Dock = DockStyle.Top } });
      Application.Run(Fenetre);
    }
  }

  /// <summary>
  /// Liste lue en direct dans le central : les deux premières colonnes de la requête passée à Reload
  /// </summary>
  public class BrowseCentral : BrowseMemLiveQuery<LigneCentral, string> {
    public const string RequeteParDefaut = "SELECT datname, datcollate FROM pg_database ORDER BY datname";

    protected override void FormatQuery(ContexteMetier ContexteMetier, LiveQuery Query, string Args) {
      Query.Requete = Args;
    }

    protected override void FillData(List<string[]> Results, ref LigneCentral[] DataRow) {
      // DataRow needs at least Results.Count slots; a one-column row gets an empty Libelle.
      for (int i = 0; i < Results.Count; i++)
        DataRow[i] = new LigneCentral { Code = Results[i][0], Libelle = Results[i].Length > 1 ? Results[i][1] : "" };
    }
  }

  public class LigneCentral {
    public string Code { get; set; }
    public string Libelle { get; set; }
  }
}
