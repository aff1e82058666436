/*
 * A progress callback with one int argument; the unzipper calls it with 0 once for each completed
 * file.
 */
namespace Paratext
{
	/// <summary>
	/// Called to report one step of progress.
	/// </summary>
	public delegate void Tick1(int value);
}
