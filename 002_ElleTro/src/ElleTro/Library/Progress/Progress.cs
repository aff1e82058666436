/*
 * Gives each thread its own ProgressManager, created lazily with that thread.
 */
using System;
using System.Threading;

namespace ElleTro.Library.Progress
{
	public class Progress
	{
		/// <summary>
		/// ThreadStatic keeps one field per thread, so threads never share a manager.
		/// </summary>
		[ThreadStatic]
		private static ProgressManager mgr;
		public static ProgressManager Mgr
		{
			get
			{
				if (mgr == null)
					mgr = new ProgressManager(Thread.CurrentThread);
				return mgr;
			}
		}
	}
}
