/*
 * Joins, trims, splits and cuts paths using the platform's directory separator. BME cuts a path
 * into its first component, inner part and last component. Beginning, Ending and Middle each run
 * BME and return one part.
 */
using System;
using System.IO;
using System.Text;

namespace ElleTro.Library {
  /// <summary>
  /// Our affinity groups are Mac, Win, and Ubuntu.
  /// Manipulate path components consistent with our operating systems.
  /// </summary>
  public class PathU {
    /// <summary>
    /// Private constructor: every member is static.
    /// </summary>
    private PathU() { }

    /// <summary>
    /// Combine path components, account for 0, 1, or 2 garbage separators.
    /// </summary>
    public static string Combine(params string[] PathComponents) {
      // No components give an empty string, and a single one is returned as is.
      if (PathComponents.Length < 1)
        return "";
      if (PathComponents.Length == 1)
        return PathComponents[0];
      StringBuilder sb = new StringBuilder(PathComponents[0]);
      string s0 = PathComponents[0];
      bool endsslash = s0.EndsWith(Path.DirectorySeparatorChar.ToString());
      bool beginslash;
      for (int i = 1; i < PathComponents.Length; i++) {
        string si = PathComponents[i];
        beginslash = si.StartsWith(Path.DirectorySeparatorChar.ToString());
        // endsslash refers to the previous component, so exactly one separator joins each pair.
        // With \ as separator, a and b give a\b, a\ and \b give a\b, and a\ and b give a\b.
        if (!endsslash && !beginslash) {
          sb.Append(Path.DirectorySeparatorChar);
        }
        if (endsslash && beginslash) {
          sb.Append(PathComponents[i].Substring(1));
        } else {
          sb.Append(PathComponents[i]);
        }
        endsslash = PathComponents[i].EndsWith(Path.DirectorySeparatorChar.ToString());
      }
      return sb.ToString();
    }

    /// <summary>
    /// Remove any dangling ending separators as well as any dangling front
    /// separators.
    /// </summary>
    public static string Trim(string ThePath) {
      // Removes every leading and trailing separator, not just one, so \\a\ becomes a.
      return ThePath.Trim(Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Extract components from the path.
    /// </summary>
    public static string[] Split(string p) {
      // A leading or trailing separator gives an empty first or last element.
      return p.Split(Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Break a path into the beginning, middle, and end components.
    /// 
    ///   * An empty path or a lone separator yields empty components.
    ///   * If the path starts with a separator the beginning is "".
    ///   * If the path ends with a separator the ending is "".
    ///   * The middle holds what lies between, leading and trailing
    ///     separators stripped off.
    /// </summary>
    public static void BME(string path, out string beginning, out string middle, out string ending) {
      string slash = Path.DirectorySeparatorChar.ToString();
      beginning = middle = ending = "";
      if (path == "") return;
      if (path == slash) return;
      // Traced with \ as separator, a\b\c\d splits into four parts: ending takes d, beginning
      // takes a, and the middle loop rebuilds \b\c, which is trimmed to b\c. A single component a
      // goes to ending and leaves the rest empty.
      string[] P = Split(path);
      int ce = P.Length;
      int cb = 0;
      if (ce == cb) return;
      if (path.EndsWith(slash)) {
        ending = "";
      } else {
        ending = P[--ce]; // predecrement yeilds ce-1
      }
      if (ce == cb) return;
      if (path.StartsWith(slash)) {
        beginning = "";
      } else {
        beginning = P[cb++];
      }
      if (ce == cb) return;
      StringBuilder sb = new StringBuilder("");
      for (int i = cb; i < ce; i++) {
        sb.Append(slash + P[i]);
      }
      // For \x\y\ the split has empty ends, so beginning and ending stay empty, and trimming turns
      // the rebuilt \\x\y\ into x\y.
      middle = Trim(sb.ToString());
    }

    /// <summary>
    /// Take a path beginning.
    /// See PathU.BME() for details.
    /// </summary>
    /// <returns>Beginning path component.</returns>
    public static string Beginning(string p) {
      string begin, middle, end;
      BME(p, out begin, out middle, out end);
      return begin;
    }

    /// <summary>
    /// Take a path ending.
    /// See PathU.BME() for details.
    /// </summary>
    /// <returns>Ending path component.</returns>
    public static string Ending(string p) {
      string begin, middle, end;
      BME(p, out begin, out middle, out end);
      return end;
    }

    /// <summary>
    /// Take a path middle.
    /// See PathU.BME() for details.
    /// </summary>
    /// <returns>Middle path component.</returns>
    public static string Middle(string p) {
      string begin, middle, end;
      BME(p, out begin, out middle, out end);
      return middle;
    }
  }
}
