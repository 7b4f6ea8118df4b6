/*
 * IPv4 subnet test: an address belongs when its bytes, masked, equal the subnet address's bytes,
 * masked.
 */
using System.Linq;
using System.Net;

namespace EmbeddedHttpServer
{
	/// <summary>
	/// Sous-réseau IPv4 : une adresse et son masque
	/// </summary>
	public class IPSubnet
	{
		public readonly IPAddress Address;
		public readonly IPAddress Mask;

		public IPSubnet(IPAddress address, IPAddress mask)
		{
			Address = address;
			Mask = mask;
		}

		public bool IsOnSubnet(IPAddress address)
		{
			var a = Address.GetAddressBytes();
			var b = address.GetAddressBytes();
			var m = Mask.GetAddressBytes();
			return a.Length == b.Length && Enumerable.Range(0, a.Length).All(i => (a[i] & m[i]) == (b[i] & m[i]));
		}
	}
}
