using System.Security.AccessControl;
using Microsoft.Win32;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Each member comes in two forms: one takes an open RegistryKey, the other a hive and view.
    /// The hive-and-view form lets the caller pick the 32-bit or 64-bit view explicitly.
    /// </summary>
    public interface IRegistryService
    {
        T GetValue<T>(RegistryKey registryKey, string registrySubKey, string registryValue);
        T GetValue<T>(RegistryHive hive, RegistryView view, string subkeyName, string registryValue);
        string RetrieveSubKeyRegistryValue(RegistryKey registryKey, string registrySubKey, string registryValue);
        /// <summary>
        /// FirewallUtilities parses this result as an integer and treats anything unparsable as an
        /// absent value.
        /// </summary>
        string RetrieveSubKeyRegistryValue(RegistryHive hive, RegistryView view, string subkeyName, string registryValue);
        string[] GetSubkeyNamesOfTopLevelKey(RegistryHive hive, RegistryView view, string subkeyName);
        string[] GetSubkeyValueNames(RegistryHive hive, RegistryView view, string subkeyName);
        void SetRegistryValue<T>(RegistryKey registryKey, string subKey, string keyName, T newValue);
        void SetRegistryValue<T>(RegistryHive hive, RegistryView view, string subKey, string keyName, T newValue);
        void DeleteRegistryValue(RegistryKey registryKey, string subKey, string keyName);
        void DeleteRegistryValue(RegistryHive hive, RegistryView view, string subKey, string keyName);
        void SetRegistryKeySecurity(RegistryHive hive, RegistryView view, string subKey, RegistrySecurity registrySecurity);
    }
}
