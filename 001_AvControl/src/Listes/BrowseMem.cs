using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Listes {
  /// <summary>
  /// Liste en mémoire (Liste) montrée en lignes : une colonne par propriété publique de T, sinon la valeur elle-même
  /// </summary>
  public class BrowseMem<T> : UserControl {
    private readonly ListView _Lignes = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
    private readonly Label _Information = new Label { Dock = DockStyle.Top, Visible = false };
    private readonly PropertyInfo[] _Colonnes = typeof(T).GetProperties();

    public List<T> Liste { get; set; } = new List<T>();

    /// <summary>
    /// Une ligne sur deux est colorée
    /// </summary>
    public bool UneLigneSur_2 { get; set; }

    private readonly Color _CouleurLigne2 = Color.FromArgb(220, 232, 255);

    public BrowseMem() {
      Controls.Add(_Lignes);
      Controls.Add(_Information);
      if (_Colonnes.Length == 0)
        _Lignes.Columns.Add(typeof(T).Name, 200);
      foreach (PropertyInfo Colonne in _Colonnes)
        _Lignes.Columns.Add(Colonne.Name, 150);
    }

    /// <summary>
    /// Remplit les lignes depuis Liste (sur le fil de l'interface)
    /// </summary>
    public void GeneListeNonThread() {
      _Lignes.BeginUpdate();
      _Lignes.Items.Clear();
      foreach (T Element in Liste ?? new List<T>()) {
        ListViewItem Ligne = new ListViewItem(_Colonnes.Length == 0 ? new[] { Convert.ToString(Element) } : _Colonnes.Select(c => Convert.ToString(c.GetValue(Element))).ToArray());
        if (UneLigneSur_2 && _Lignes.Items.Count % 2 == 1)
          Ligne.BackColor = _CouleurLigne2;
        _Lignes.Items.Add(Ligne);
      }
      _Lignes.EndUpdate();
    }

    /// <summary>
    /// Montre l'avis de chargement (depuis n'importe quel fil)
    /// </summary>
    protected void UIInformLoading(string Texte) {
      Informer(Texte, SystemColors.ControlText);
    }

    protected void UIInformLoaded() {
      Informer(null, SystemColors.ControlText);
    }

    /// <summary>
    /// Montre une erreur au-dessus des lignes (depuis n'importe quel fil)
    /// </summary>
    protected void DisplayError(string Texte) {
      Informer(Texte, Color.Red);
    }

    private void Informer(string Texte, Color Couleur) {
      if (InvokeRequired) {
        BeginInvoke((MethodInvoker)delegate { Informer(Texte, Couleur); });
        return;
      }
      _Information.Text = Texte;
      _Information.ForeColor = Couleur;
      _Information.Visible = Texte != null;
    }
  }
}
