/*
 * Defines a three-member enumeration whose values are 0, 1 and, implicitly, 2 for Always.
 */
namespace EmbeddedHttpServer.Constants
{
	public enum HttpZipTransferPolicy
	{
		Never = 0,
		Auto = 1,
		Always
	}
}
