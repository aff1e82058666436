/*
 * Stand-in for ShadowStart, the restarter program that the updater writes out from its embedded
 * copy and runs to start the program again after the program has ended:
 *     ShadowStart [-nocopy] [-nodelay] [-noshadow] [-waitexit PID] "program.exe"
 * It waits for process PID to end, then starts the program: with -noshadow as a process of its
 * own, otherwise inside this process in an application domain that shadow-copies the program's
 * files, so that an update may replace them while it runs. -nocopy and -nodelay are taken and
 * change nothing: the stand-in neither copies itself elsewhere nor waits longer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ShadowStart
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            bool shadow = true;
            int waitPid = 0;
            string program = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-noshadow")
                    shadow = false;
                else if (args[i] == "-waitexit" && i + 1 < args.Length)
                    waitPid = int.Parse(args[++i]);
                else if (!args[i].StartsWith("-"))
                    program = Path.GetFullPath(args[i]);
            }
            if (program == null)
            {
                Console.Error.WriteLine("Usage: ShadowStart [-nocopy] [-nodelay] [-noshadow] [-waitexit PID] program.exe");
                return 2;
            }

            if (waitPid != 0)
                WaitForExit(waitPid);

            if (!shadow)
            {
                ProcessStartInfo start = new ProcessStartInfo(program);
                start.UseShellExecute = false;
                start.WorkingDirectory = Path.GetDirectoryName(program);
                Process.Start(start);
                return 0;
            }
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(program);
            setup.ConfigurationFile = program + ".config";
            setup.ShadowCopyFiles = "true";
            AppDomain domain = AppDomain.CreateDomain(Path.GetFileName(program), null, setup);
            return domain.ExecuteAssembly(program);
        }

        /// <summary>Waits until the process with the given id has ended.</summary>
        private static void WaitForExit(int pid)
        {
            Process process;
            try
            {
                process = Process.GetProcessById(pid);
            }
            catch (ArgumentException)
            {
                return; // already ended
            }
            while (!process.HasExited && !IsZombie(pid))
                Thread.Sleep(100);
        }

        /// <summary>
        /// True for a process that has ended but that its parent has not collected yet, which
        /// HasExited still takes for running (Linux; elsewhere always false).
        /// </summary>
        private static bool IsZombie(int pid)
        {
            try
            {
                string stat = File.ReadAllText("/proc/" + pid + "/stat");
                return stat.Substring(stat.LastIndexOf(')') + 2).StartsWith("Z");
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
