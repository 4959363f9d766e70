/*
 * Kinds of block in a license stream, stored as 16-bit values numbered from one.
 */
namespace CyriLix
{
	internal enum BlobType : short 
	{
		Signature = 1,
		CommonKey,
		SessionKey,
		PublicKey,
		Data
	}
}
