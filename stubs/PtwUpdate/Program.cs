/*
 * Stand-in for PtwUpdate, the installer that the updater hands each downloaded update package to:
 *     PtwUpdate "package.msi" /i /q
 * It installs nothing on this machine: it reports on standard output the package and the options
 * it was given and exits 0, or exits 1 when the package file is missing (2 when none is named).
 * Input piped to it (the answers the updater writes for the installer's questions) is read and
 * left unused.
 */
using System;
using System.IO;
using System.Linq;

namespace PtwUpdate
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (Console.IsInputRedirected)
                Console.In.ReadToEnd();
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: PtwUpdate package.msi [/i] [/q]");
                return 2;
            }
            string package = Path.GetFullPath(args[0]);
            if (!File.Exists(package))
            {
                Console.Error.WriteLine("PtwUpdate: package not found: " + package);
                return 1;
            }
            Console.WriteLine("PtwUpdate: installing {0} with {1} (nothing is installed by this stand-in)",
                package, string.Join(" ", args.Skip(1)));
            return 0;
        }
    }
}
