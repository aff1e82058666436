/*
 * Starts the program. An optional first argument names the settings folder; it is stored where
 * ScrTextCollection reads it, as an installer would. Trace output goes to a log file in the
 * user's application-data folder. Updates that the last run downloaded are installed, which
 * restarts the program. The projects of the settings folder are loaded, the check for updates
 * starts in the background when an update feed is set, and the main window runs until it is
 * closed; a settings folder that cannot be read is reported instead.
 * Safe mode reads its data file, SafeMode.txt, in the settings folder. The registry key through
 * which FocusSharer shares the reference is made if missing, as an installer would.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ElleTro.Library;
using Microsoft.Win32;
using Utilities;

namespace Paratext
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Registry.CurrentUser.CreateSubKey(@"Software\SantaFe\Focus\ScriptureReference").Close();
			if (args.Length > 0)
				RegistryU.SetVal(@"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\Settings_Directory\", Path.GetFullPath(args[0]));
			string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ScrChecks", "log.txt");
			Trace.Listeners.Add(new LogTraceListener(logFile, 1000000));
			Trace.AutoFlush = true;

			Application.EnableVisualStyles();
			SetupUpdates();
			try
			{
				ScrTextCollection.Initialize();
			}
			catch (ApplicationException e)
			{
				MessageBox.Show(e.Message);
				return;
			}
			FunctionalityLimiter.Default = new FunctionalityLimiter(Path.Combine(ScrTextCollection.SettingsDirectory, "SafeMode.txt"), false);
			if (!string.IsNullOrEmpty(UpdateInfo.UpdateUrl))
				BITSUpdater.CheckForUpdateAsync();
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Tells the updater the feed's address and the program's product and version, downloads into
		/// the user's application-data folder, and installs what the last run downloaded.
		/// </summary>
		private static void SetupUpdates()
		{
			string version = typeof(Program).Assembly.GetName().Version.ToString();
			UpdateInfo.Setup("Scripture Projects", Properties.Settings.Default.UpdateUrl, new UpdateInfo.Product("ScrChecks", version));
			BITSUpdater.Setup("ScrChecks updates", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ScrChecks", "Updates"));
			BITSUpdater.ApplyDownloadedUpdates(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PtwUpdate.exe"));
		}
	}
}
