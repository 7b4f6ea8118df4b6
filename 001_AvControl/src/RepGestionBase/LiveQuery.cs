using System;
using System.Globalization;
using Npgsql;
using RepGestionBase.Utilitaires;
using TemplateObjet;

namespace RepGestionBase {
  /// <summary>
  /// Requête exécutée en direct sur la base du central
  /// </summary>
  public class LiveQuery {
    /// <summary>
    /// Texte SQL de la requête
    /// </summary>
    public string Requete { get; set; }

    /// <summary>
    /// Exécute la requête ; null si le central ne répond pas. Annuler le traitement annule la requête (CancelException).
    /// </summary>
    public ResultatLiveQuery Query(ProgressTraitment Traitment, Replicateur Replicateur) {
      try {
        using (NpgsqlConnection Connexion = new NpgsqlConnection(Replicateur.Connexion)) {
          Connexion.Open();
          Traitment.CancellationToken.ThrowIfCancellationRequested(); // annulé pendant la connexion : la requête ne part pas
          using (NpgsqlCommand Commande = new NpgsqlCommand(Requete, Connexion))
          using (Traitment.CancellationToken.Register(Commande.Cancel))
          using (NpgsqlDataReader Lecteur = Commande.ExecuteReader()) {
            ResultatLiveQuery Resultat = new ResultatLiveQuery();
            while (Lecteur.Read()) {
              string[] Ligne = new string[Lecteur.FieldCount];
              for (int i = 0; i < Ligne.Length; i++)
                Ligne[i] = Convert.ToString(Lecteur.GetValue(i), CultureInfo.InvariantCulture);
              Resultat.lignes.Add(Ligne);
            }
            return Resultat;
          }
        }
      } catch (Exception ex) {
        if (Traitment.CancellationToken.IsCancellationRequested)
          throw new CancelException();
        (Traitment.Logs ?? logger.ULog.AppLog).Error(ex, "Requête au central impossible");
        return null;
      }
    }
  }
}
