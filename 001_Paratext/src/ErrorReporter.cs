/*
 * Tells the user of an error that the program cannot handle where it happens, and writes it to
 * the trace log.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Paratext
{
	public class ErrorReporter
	{
		private static readonly ErrorReporter defaultReporter = new ErrorReporter();

		public static ErrorReporter Default
		{
			get { return defaultReporter; }
		}

		public void ReportMessage(string title, string detail)
		{
			Trace.WriteLine(title + ": " + detail);
			MessageBox.Show(detail, title);
		}

		public void ReportException(Exception ex)
		{
			ReportMessage(ex.GetType().Name, ex.ToString());
		}
	}
}
