/*
 * A user control holding only a filling text box; Repertoire reads and writes that box's text
 * directly.
 */
using System.Windows.Forms;

namespace AvTextBox {
  /// <summary>
  /// Saisie d'un répertoire
  /// </summary>
  public class AvRepertoire : UserControl {
    private readonly TextBox _Saisie = new TextBox { Dock = DockStyle.Fill };

    public AvRepertoire() {
      Controls.Add(_Saisie);
    }

    public string Repertoire {
      get { return _Saisie.Text; }
      set { _Saisie.Text = value; }
    }
  }
}
