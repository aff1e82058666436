/*
 * Hands out locks on a project's text within this program: the whole project (no book), a book
 * (no chapter) or one chapter. Before a new lock is granted, each lock held on an overlapping part
 * is asked through LockRequested to give way; if one holder cancels, the new lock is refused and
 * null is returned, otherwise the old locks are dropped.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Paratext
{
	public static class ScrTextLock
	{
		private static readonly List<TextLock> locks = new List<TextLock>();

		public static ITextLock ObtainLock(string scrTextName, string book, string chapter)
		{
			TextLock wanted = new TextLock(scrTextName, book, chapter);
			foreach (TextLock held in locks.FindAll(l => l.Overlaps(wanted)))
			{
				CancelEventArgs e = new CancelEventArgs();
				held.RequestRelease(e);
				if (e.Cancel)
					return null;
				locks.Remove(held);
			}
			locks.Add(wanted);
			return wanted;
		}

		private class TextLock : ITextLock
		{
			private readonly string scrTextName;
			private readonly string book;
			private readonly string chapter;

			public TextLock(string scrTextName, string book, string chapter)
			{
				this.scrTextName = scrTextName;
				this.book = book;
				this.chapter = chapter;
			}

			public event CancelEventHandler LockRequested;

			public bool Overlaps(TextLock other)
			{
				return scrTextName == other.scrTextName
					&& (book == null || other.book == null
						|| (book == other.book && (chapter == null || other.chapter == null || chapter == other.chapter)));
			}

			public void RequestRelease(CancelEventArgs e)
			{
				if (LockRequested != null)
					LockRequested(this, e);
			}

			public void Release()
			{
				locks.Remove(this);
			}
		}
	}
}
