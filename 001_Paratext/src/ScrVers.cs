/*
 * The versification a project follows; a project's .ssf stores its number.
 */
namespace Paratext
{
	public enum ScrVers
	{
		English
	}
}
