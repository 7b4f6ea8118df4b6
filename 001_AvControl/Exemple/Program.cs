using System;
using System.Drawing;
using System.Windows.Forms;
using Parametre;

namespace AvControl.Exemple {
  /// <summary>
  /// Exemple : une fenêtre qui héberge les contrôles de AvControl.
  /// Arguments : les paramètres de l'utilisateur, Nom=valeur (ParamsProxy=http://hôte:port)
  /// </summary>
  static class Program {
    [STAThread]
    static void Main(string[] args) {
      foreach (string Arg in args) {
        string[] NomValeur = Arg.Split(new[] { '=' }, 2);
        CurrentUser.Params[NomValeur[0]] = NomValeur[1];
      }
      Form Fenetre = new Form { Text = "AvControl", ClientSize = new Size(400, 200) };
      Fenetre.Controls.Add(new FTPConfigurator { Dock = DockStyle.Fill });
      Application.Run(Fenetre);
    }
  }
}
