/*
 * Reads and writes registry values named by one full path: the hive, the key, and after the last
 * backslash the value name, where an empty name means the key's default value. For example
 * HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\Settings_Directory\ is the default value of the key
 * SOFTWARE\ScrChecks\1.0\Settings_Directory under HKEY_LOCAL_MACHINE.
 */
using System;
using Microsoft.Win32;

namespace ElleTro.Library {
  public static class RegistryU {
    /// <summary>
    /// The value as a string, or null when the key or the value is missing.
    /// </summary>
    public static string GetString(string fullPath) {
      object value = GetValIfExists(fullPath);
      return value == null ? null : value.ToString();
    }

    /// <summary>
    /// The raw value, or null when the key or the value is missing.
    /// </summary>
    public static object GetValIfExists(string fullPath) {
      string keyPath, valueName;
      RegistryKey hive = Split(fullPath, out keyPath, out valueName);
      using (RegistryKey key = hive.OpenSubKey(keyPath)) {
        return key == null ? null : key.GetValue(valueName);
      }
    }

    /// <summary>
    /// Stores a string value, creating the key when it does not exist.
    /// </summary>
    public static void SetVal(string fullPath, string value) {
      string keyPath, valueName;
      RegistryKey hive = Split(fullPath, out keyPath, out valueName);
      using (RegistryKey key = hive.CreateSubKey(keyPath)) {
        key.SetValue(valueName, value);
      }
    }

    private static RegistryKey Split(string fullPath, out string keyPath, out string valueName) {
      int first = fullPath.IndexOf('\\');
      int last = fullPath.LastIndexOf('\\');
      keyPath = fullPath.Substring(first + 1, last - first - 1);
      valueName = fullPath.Substring(last + 1);
      switch (fullPath.Substring(0, first).ToUpperInvariant()) {
        case "HKEY_LOCAL_MACHINE": return Registry.LocalMachine;
        case "HKEY_CURRENT_USER": return Registry.CurrentUser;
        default: throw new ArgumentException("Unknown registry hive: " + fullPath);
      }
    }
  }
}
