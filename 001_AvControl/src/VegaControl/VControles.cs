using System;
using System.Drawing;
using System.Windows.Forms;

namespace VegaControl {
  public class VUserControl : UserControl {
  }

  public class VTooltip : ToolTip {
  }

  public class VGroupBox : GroupBox {
  }

  public class VLabel : Label {
  }

  public class VCheckBox : CheckBox {
    /// <summary>
    /// Nom de l'image dans le pack d'icônes (aucun pack n'est livré ici)
    /// </summary>
    public string ImageFromIconPack { get; set; }
  }

  public class VButton : Button {
    public string ImageFromIconPack { get; set; }
    public int IconSize { get; set; }
    public bool MultiLineLabel { get; set; }
  }

  public class VTextBox : TextBox {
    public bool ForceColor { get; set; }
    public bool SupportTransparency { get; set; }
    public string TextInterieur { get; set; }
  }

  /// <summary>
  /// Liste déroulante des valeurs d'une énumération, dessinée une ligne sur deux dans chaque couleur
  /// </summary>
  public class AvComboBoxEnum : ComboBox {
    private string _Enumeration;

    public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
    public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
    public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
    public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;

    /// <summary>
    /// Nom qualifié du type de l'énumération ("Espace.Type,Assembly") : ses valeurs remplissent la liste
    /// </summary>
    public string Enumeration {
      get { return _Enumeration; }
      set {
        _Enumeration = value;
        Items.Clear();
        foreach (object Valeur in Enum.GetValues(Type.GetType(value, true)))
          Items.Add(Valeur);
        if (Items.Count > 0)
          SelectedIndex = 0;
      }
    }

    protected override void OnDrawItem(DrawItemEventArgs e) {
      if (e.Index < 0)
        return;
      bool Ligne1 = e.Index % 2 == 0;
      bool Choisie = (e.State & DrawItemState.Selected) != 0;
      using (Brush Fond = new SolidBrush(Choisie ? SystemColors.Highlight : Ligne1 ? BackColor_ligne1 : BackColor_ligne2))
        e.Graphics.FillRectangle(Fond, e.Bounds);
      TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), e.Font, e.Bounds,
        Choisie ? SystemColors.HighlightText : Ligne1 ? ForeColor_ligne1 : ForeColor_ligne2, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
    }
  }
}
