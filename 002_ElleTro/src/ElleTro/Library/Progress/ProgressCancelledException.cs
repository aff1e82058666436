/*
 * Carries no message or inner exception; only its type identifies it.
 */
using System;

namespace ElleTro.Library.Progress
{
	public class ProgressCancelledException: Exception
	{
		public ProgressCancelledException()
		{
		}
	}
}
