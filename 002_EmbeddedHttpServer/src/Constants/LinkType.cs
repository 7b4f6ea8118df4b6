namespace EmbeddedHttpServer.Constants
{
	/// <summary>
	/// Où se trouve l'hôte distant par rapport au serveur
	/// </summary>
	public enum LinkType
	{
		Local,
		Host,
		LAN,
		WAN
	}
}
