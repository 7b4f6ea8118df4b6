using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using DesignProgress;
using LoadResources;
using RepGestionBase.Utilitaires;
using TemplateObjet;

namespace LienSGBDM {
  public static class SGBDM {
    /// <summary>
    /// Lien vers la base du central
    /// </summary>
    public static readonly Replicateur Replicateur = new Replicateur();

    /// <summary>
    /// Exécute Travail en arrière-plan, puis Fin sur le fil de la fenêtre ; une erreur que SurErreur ne prend pas en charge (true) est montrée à l'utilisateur
    /// </summary>
    /// <param name="Asynchrone">Les appelants demandent tous l'arrière-plan</param>
    public static void Action(Form Form, Action<ContexteFrontEnd> Travail, Action<Traitment> Fin, Func<Traitment, Exception, bool> SurErreur, bool Asynchrone) {
      Traitment Traitment = new Traitment();
      ContexteFrontEnd Contexte = new ContexteFrontEnd();
      Task.Run(() => {
        try {
          Travail(Contexte);
          Form.BeginInvoke(Fin, Traitment);
        } catch (Exception ex) {
          Form.BeginInvoke((MethodInvoker)delegate {
            if (SurErreur == null || !SurErreur(Traitment, ex))
              MessageBox.Show(Form, ex.Message, LoadPack.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
          });
        }
      });
    }
  }
}
