/*
 * Offers static Write, WriteFile and Mark calls for logging timing points; every body is empty, so
 * the calls have no effect and produce no output.
 */
using System.Text;
using System.Diagnostics;

namespace Utilities {
  /// <summary>
  /// This class lets us log a message each time we hit certain points.
  /// </summary>
  public class Profiling {
    private static Stopwatch swmark;
    private static StringBuilder output;

    static Profiling() {
      swmark = new Stopwatch();
      output = new StringBuilder();
    }

    public static void Write(string msg) { }
    public static void WriteFile(string fName) { }
    public static void Mark(string msg) { }
    public static void Mark() { }
  }
}
