using TemplateObjet;

namespace DesignProgress {
  /// <summary>
  /// Contexte d'un travail lancé depuis l'interface
  /// </summary>
  public class ContexteFrontEnd : ContexteMetier {
  }
}
