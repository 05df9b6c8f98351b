using System.Security.AccessControl;
using Microsoft.Win32;
using ObmeLia.Utilities.Services;

namespace Security.Windows.Tests.Library;

/// <summary>
/// An in-memory registry for the hive-and-view members; both views share one store.
/// </summary>
public class FakeRegistryService : IRegistryService
{
    /// <summary>
    /// Key paths and value names compare case-insensitively, so differently cased writes land in
    /// one entry.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, object>> keys = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Outer backslashes are trimmed, so "\a\" and "a" under LocalMachine both become
    /// "LocalMachine\a"; the view is not part of the path.
    /// </summary>
    private static string Path(RegistryHive hive, string subkey) => $@"{hive}\{subkey.Trim('\\')}";

    /// <summary>
    /// A missing key throws; a missing value under an existing key yields null, which only a
    /// reference or nullable T accepts.
    /// </summary>
    public T GetValue<T>(RegistryHive hive, RegistryView view, string subkeyName, string registryValue) =>
        keys.TryGetValue(Path(hive, subkeyName), out var values) ? (T)values.GetValueOrDefault(registryValue) : throw new ArgumentException("no key");

    /// <summary>
    /// Null for a missing key as well as a missing value, never an exception.
    /// </summary>
    public string RetrieveSubKeyRegistryValue(RegistryHive hive, RegistryView view, string subkeyName, string registryValue) =>
        keys.TryGetValue(Path(hive, subkeyName), out var values) ? values.GetValueOrDefault(registryValue)?.ToString() : null;

    /// <summary>
    /// Subkeys exist only through stored paths, so a key with values but nothing set beneath it
    /// throws here.
    /// </summary>
    public string[] GetSubkeyNamesOfTopLevelKey(RegistryHive hive, RegistryView view, string subkeyName)
    {
        var prefix = Path(hive, subkeyName) + @"\";
        if (!keys.Keys.Any(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
        {
            throw new ArgumentException("no key");
        }

        // Only the first segment below the prefix counts: "U\a" and "U\a\b" under "U" both give
        // "a", once.
        return keys.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .Select(k => k.Substring(prefix.Length).Split('\\')[0]).Distinct().ToArray();
    }

    public string[] GetSubkeyValueNames(RegistryHive hive, RegistryView view, string subkeyName) =>
        keys.TryGetValue(Path(hive, subkeyName), out var values) ? values.Keys.ToArray() : new string[0];

    public void SetRegistryValue<T>(RegistryHive hive, RegistryView view, string subKey, string keyName, T newValue)
    {
        var path = Path(hive, subKey);
        // The key is created on its first write.
        if (!keys.TryGetValue(path, out var values))
        {
            keys[path] = values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        values[keyName] = newValue;
    }

    /// <summary>
    /// A key never written throws KeyNotFoundException from the dictionary indexer.
    /// </summary>
    public void DeleteRegistryValue(RegistryHive hive, RegistryView view, string subKey, string keyName) => keys[Path(hive, subKey)].Remove(keyName);

    /// <summary>
    /// The RegistryKey overloads and key security are not backed by the store and always throw.
    /// </summary>
    public T GetValue<T>(RegistryKey registryKey, string registrySubKey, string registryValue) => throw new NotSupportedException();
    public string RetrieveSubKeyRegistryValue(RegistryKey registryKey, string registrySubKey, string registryValue) => throw new NotSupportedException();
    public void SetRegistryValue<T>(RegistryKey registryKey, string subKey, string keyName, T newValue) => throw new NotSupportedException();
    public void DeleteRegistryValue(RegistryKey registryKey, string subKey, string keyName) => throw new NotSupportedException();
    public void SetRegistryKeySecurity(RegistryHive hive, RegistryView view, string subKey, RegistrySecurity registrySecurity) => throw new NotSupportedException();
}
