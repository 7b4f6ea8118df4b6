using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using LoadResources;
using TemplateObjet;

namespace NetworkLayer.Utilitaires {
  /// <summary>
  /// Client d'un serveur FTP ou IMAP : connexion (directe ou par le CONNECT d'un proxy HTTP, SSL selon le protocole) et identification
  /// </summary>
  public class FtpClient {
    public enum TypeServeur {
      FTP,
      IMAP
    }

    private readonly VNWURL _Proxy;
    private TcpClient _Client;
    private Stream _Flux;
    private StreamReader _Lecteur;

    /// <summary>
    /// Serveur auquel se connecter
    /// </summary>
    public VNWURL URL { get; set; }

    /// <param name="Proxy">Proxy HTTP, ou null pour une connexion directe</param>
    public FtpClient(VNWURL Proxy) {
      _Proxy = Proxy;
    }

    public static UInt16 PortDefaut(TypeServeur Type, bool SSL) {
      if (Type == TypeServeur.IMAP)
        return (UInt16)(SSL ? 993 : 143);
      return (UInt16)(SSL ? 990 : 21);
    }

    /// <summary>
    /// Protocole de l'URL : ftp, ftps, imap, imaps
    /// </summary>
    public static string ProtocoleToLibelle(TypeServeur Type, bool SSL) {
      return Type.ToString().ToLower() + (SSL ? "s" : "");
    }

    public static TypeServeur LibelleToProtocole(string Libelle, ref bool SSL) {
      Libelle = Libelle.ToLower();
      SSL = Libelle.EndsWith("s");
      return Libelle.StartsWith("imap") ? TypeServeur.IMAP : TypeServeur.FTP;
    }

    /// <summary>
    /// Se connecte et s'identifie ; un refus lève une exception portant la réponse du serveur
    /// </summary>
    public void Login(ProgressTraitment Traitment) {
      bool SSL = false;
      TypeServeur Type = LibelleToProtocole(URL.Protocol, ref SSL);
      using (Traitment.CancellationToken.Register(Close)) {
        VNWURL Cible = _Proxy ?? URL;
        _Client = new TcpClient(Cible.Host, Cible.Port) { ReceiveTimeout = 30000 };
        _Flux = _Client.GetStream();
        if (_Proxy != null)
          Tunnel();
        if (SSL) {
          SslStream Ssl = new SslStream(_Flux);
          Ssl.AuthenticateAsClient(URL.Host);
          _Flux = Ssl;
        }
        _Lecteur = new StreamReader(_Flux, Encoding.UTF8);
        if (Type == TypeServeur.FTP) {
          Verifier(ReponseFTP(), "220");
          string Reponse = Commande("USER " + URL.User, ReponseFTP);
          if (!Reponse.StartsWith("230"))
            Verifier(Reponse, "331");
          Verifier(Commande("PASS " + URL.Password, ReponseFTP), "230");
        } else {
          Verifier(Lire(), "* OK");
          Verifier(Commande("a1 LOGIN " + Chaine(URL.User) + " " + Chaine(URL.Password), () => ReponseIMAP("a1 ")), "a1 OK");
        }
      }
    }

    public void Close() {
      _Client?.Close();
    }

    /// <summary>
    /// Ouvre le tunnel vers le serveur par la méthode CONNECT du proxy
    /// </summary>
    private void Tunnel() {
      Ecrire(string.Format("CONNECT {0}:{1} HTTP/1.1\r\nHost: {0}:{1}\r\n\r\n", URL.Host, URL.Port));
      StringBuilder Entete = new StringBuilder();
      while (!Entete.ToString().EndsWith("\r\n\r\n")) {
        int Octet = _Flux.ReadByte();
        if (Octet < 0)
          throw new IOException(LoadPack.Translate("Le proxy a fermé la connexion"));
        Entete.Append((char)Octet);
      }
      string Statut = Entete.ToString().Split('\r')[0];
      if (Statut.Split(' ')[1] != "200")
        throw new Exception(LoadPack.StringFormat("Le proxy refuse la connexion : {0}", Statut));
    }

    private string Commande(string Ligne, Func<string> Reponse) {
      Ecrire(Ligne + "\r\n");
      return Reponse();
    }

    private void Ecrire(string Texte) {
      byte[] Octets = Encoding.UTF8.GetBytes(Texte);
      _Flux.Write(Octets, 0, Octets.Length);
    }

    private string Lire() {
      return _Lecteur.ReadLine() ?? throw new IOException(LoadPack.Translate("Le serveur a fermé la connexion"));
    }

    /// <summary>
    /// Réponse FTP, sur plusieurs lignes jusqu'à "code "
    /// </summary>
    private string ReponseFTP() {
      string Ligne;
      do {
        Ligne = Lire();
      } while (Ligne.Length < 4 || !char.IsDigit(Ligne[0]) || Ligne[3] != ' ');
      return Ligne;
    }

    private string ReponseIMAP(string Etiquette) {
      string Ligne;
      do {
        Ligne = Lire();
      } while (!Ligne.StartsWith(Etiquette));
      return Ligne;
    }

    private static void Verifier(string Reponse, string Attendu) {
      if (!Reponse.StartsWith(Attendu))
        throw new Exception(Reponse);
    }

    private static string Chaine(string Texte) {
      return "\"" + Texte.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
  }
}
