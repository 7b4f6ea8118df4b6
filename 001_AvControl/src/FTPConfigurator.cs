using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using NetworkLayer.Utilitaires;
using LoadResources;
using LienSGBDM;
using DesignProgress;
using TemplateObjet;
using Parametre;
using VegaControl;

namespace AvControl {
  /// <summary>
  /// Control pour paramétrer un serveur FTP (ou IMAP , en fait on ne choisit pas le protocole)
  /// </summary>
  public partial class FTPConfigurator : VUserControl {

    /// <summary>
    /// URL décrivant le serveur paramétré
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
    public VNWURL URL {
      get {
        // Fallback port for the selected type and SSL flag, used when the host text carries no
        // port.
        ushort port = FtpClient.PortDefaut((FtpClient.TypeServeur) avTypeServeur.SelectedItem, this.vCheckBoxSSL.Checked); 
        VNWURL Result = new VNWURL();
        String[] HostItems = this.vTextBoxHost.Text.Trim().Split(':');
        if (HostItems.Length > 1) {
          // Only the last two colon-separated parts count: "srv:2121" gives host "srv" and port
          // 2121.
          Result.Host = HostItems[HostItems.Length - 2];
          try {
            // The default is assigned first so that a non-numeric suffix, which throws in Convert,
            // leaves the default port in place.
            Result.Port = port;
            Result.Port = (UInt16)Convert.ToInt32(HostItems[HostItems.Length - 1]);
          } catch {
          }
        } else {
          Result.Host = HostItems[0];
          Result.Port = port;
        }
        Result.Password = this.vTextBoxPass.Text;
        Result.User = this.vTextBoxUser.Text;
        Result.Protocol = FtpClient.ProtocoleToLibelle((FtpClient.TypeServeur)avTypeServeur.SelectedItem, this.vCheckBoxSSL.Checked); 
        // Backslashes become slashes and a trailing slash is added, so "in\out" becomes "in/out/".
        Result.Path = this.vTextBoxPath.Repertoire.Replace("\\", "/");
        if (Result.Path.EndsWith("/") == false)
          Result.Path = Result.Path + "/";
        return Result;
      }
      set {
        if (value != null) {
          vTextBoxPass.Text = value.Password;
          vTextBoxUser.Text = value.User;
          vTextBoxPath.Repertoire = value.Path;
          bool SSL = false;
          avTypeServeur.SelectedItem = FtpClient.LibelleToProtocole(value.Protocol, ref SSL);
          vCheckBoxSSL.Checked = SSL;
          vTextBoxHost.Text = value.Host.Trim('/');
          // Protocol and SSL must be set before this test because it reads them back from the
          // controls; the port is appended only when it differs from that default.
          if (value.Port != FtpClient.PortDefaut((FtpClient.TypeServeur)avTypeServeur.SelectedItem, this.vCheckBoxSSL.Checked)) {
            vTextBoxHost.Text += ":" + Convert.ToString(value.Port);
          }
          vTextBoxPass.UseSystemPasswordChar = !vTextBoxPass.Text.StartsWith("privkey://");
        }
      }
    }

    /// <summary>
    /// Constructeur par défaut
    /// </summary>
    public FTPConfigurator() {
      InitializeComponent();
    }

    /// <summary>
    /// Vérifie que les informations FTP sont cohérentes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void vButtonCheck_Click(object sender, EventArgs e) {
      // URL is read here, before SGBDM.Action is called, so the delegate uses values already taken
      // from the controls.
      VNWURL TheURL = this.URL;
      SGBDM.Action(FindForm()
        , delegate(ContexteFrontEnd ContexteMetier) {
            FtpClient Client = new FtpClient(VNWURL.FromString(Parametre.CurrentUser.Params.GetString("ParamsProxy"))) { URL = TheURL};
            Client.Login(ContexteMetier.ProgressTraitment);
            Client.Close();
          }
        , t => MessageBox.Show(LoadPack.Translate("Félicitations, le serveur est correctement paramétré !"), LoadPack.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information)
        , null
        , true
      );
    }

    /// <summary>
    /// Keeps the masking rule of the URL setter in step while the user types.
    /// </summary>
    private void vTextBoxPass_TextChanged(object sender, EventArgs e) {
      vTextBoxPass.UseSystemPasswordChar = !vTextBoxPass.Text.StartsWith("privkey://");
    }


  }
}
