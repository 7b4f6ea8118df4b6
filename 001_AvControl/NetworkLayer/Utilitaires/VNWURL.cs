using System;

namespace NetworkLayer.Utilitaires {
  /// <summary>
  /// Adresse d'un serveur : protocole://utilisateur:motdepasse@hôte:port/chemin
  /// </summary>
  public class VNWURL {
    public string Protocol = "";
    public string Host = "";
    public UInt16 Port;
    public string User = "";
    public string Password = "";
    public string Path = "/";

    /// <summary>
    /// Lit une adresse ; une chaîne vide n'est pas une adresse (null)
    /// </summary>
    public static VNWURL FromString(string url) {
      if (string.IsNullOrWhiteSpace(url))
        return null;
      Uri uri = new Uri(url.Trim());
      String[] Infos = uri.UserInfo.Split(new[] { ':' }, 2);
      bool SSL = false;
      return new VNWURL {
        Protocol = uri.Scheme,
        Host = uri.Host,
        // Port du protocole quand l'adresse n'en donne pas (ftps, imap, imaps sont inconnus de Uri)
        Port = uri.Port >= 0 ? (UInt16)uri.Port : FtpClient.PortDefaut(FtpClient.LibelleToProtocole(uri.Scheme, ref SSL), SSL),
        User = Uri.UnescapeDataString(Infos[0]),
        Password = Infos.Length > 1 ? Uri.UnescapeDataString(Infos[1]) : "",
        Path = uri.AbsolutePath
      };
    }
  }
}
