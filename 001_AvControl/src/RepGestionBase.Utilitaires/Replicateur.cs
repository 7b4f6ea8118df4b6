using System.Collections.Generic;

namespace RepGestionBase.Utilitaires {
  /// <summary>
  /// Lien vers la base du central
  /// </summary>
  public class Replicateur {
    /// <summary>
    /// Chaîne de connexion PostgreSQL du central (réglée par le programme hôte)
    /// </summary>
    public string Connexion { get; set; }
  }

  /// <summary>
  /// Lignes rendues par le central
  /// </summary>
  public class ResultatLiveQuery {
    public readonly List<string[]> lignes = new List<string[]>();
  }
}
