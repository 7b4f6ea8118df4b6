using System.Collections.Generic;

namespace Parametre {
  /// <summary>
  /// L'utilisateur courant ; le programme hôte remplit ses paramètres
  /// </summary>
  public static class CurrentUser {
    public static readonly ParamsUtilisateur Params = new ParamsUtilisateur();
  }

  public class ParamsUtilisateur : Dictionary<string, string> {
    /// <summary>
    /// Valeur du paramètre, "" s'il n'est pas renseigné
    /// </summary>
    public string GetString(string Nom) {
      return TryGetValue(Nom, out string Valeur) ? Valeur : "";
    }
  }
}
