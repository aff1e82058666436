/*
 * The encoding forms that the TECkit library converts between, with its own codes.
 */
namespace Paratext
{
	public enum TECKit_EncodingForm
	{
		Bytes = 1,
		UTF8 = 2,
		UTF16LE = 4
	}
}
