/*
 * A held right to change a project's text. LockRequested asks the holder to give the lock up;
 * setting Cancel keeps it.
 */
using System.ComponentModel;

namespace Paratext
{
	public interface ITextLock
	{
		event CancelEventHandler LockRequested;

		void Release();
	}
}
