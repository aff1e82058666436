/*
 * The library's user settings: MementoData holds the objects that Memento stores, as XML strings
 * keyed by type and name. It starts out null until Memento creates it.
 */
using System.Configuration;

namespace Utilities.Properties {
  internal sealed class Settings : ApplicationSettingsBase {
    private static Settings defaultInstance = (Settings)Synchronized(new Settings());

    public static Settings Default {
      get { return defaultInstance; }
    }

    [UserScopedSetting]
    public SerializableStringDictionary MementoData {
      get { return (SerializableStringDictionary)this["MementoData"]; }
      set { this["MementoData"] = value; }
    }
  }
}
