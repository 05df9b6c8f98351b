/*
 * Wraps Microsoft.Win32 registry access behind IRegistryService: reading typed or string values,
 * listing subkey and value names, writing and deleting values, and replacing a key's access
 * control. Most operations come in two forms, one taking an already open RegistryKey and one
 * taking a hive and view that it opens as a base key itself; the typed read's hive form delegates
 * to the key form. Subkeys are opened per call and disposed in finally blocks, so no state is kept
 * between calls. Registry failures are mostly rewrapped as ArgumentException carrying the original
 * message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace ObmeLia.Utilities.Services
{
    [ExcludeFromCodeCoverage]
    public class RegistryService : IRegistryService
    {
        /// <summary>
        /// Opens the subkey read-only, throws ArgumentException when it is missing, and casts the
        /// raw value to T. A missing value under an existing subkey reads as null, which is
        /// returned for a reference or nullable T but makes the unboxing cast throw
        /// NullReferenceException for a non-nullable value type. Example: a DWORD comes back boxed
        /// as int, so GetValue&lt;int&gt; succeeds while GetValue&lt;long&gt; throws
        /// InvalidCastException.
        /// </summary>
        public T GetValue<T>(RegistryKey registryKey, string registrySubKey, string registryValue)
        {
            object? registryResult = null;
            T? returnValue = default(T);
            var registrySubKeyResult = registryKey.OpenSubKey(registrySubKey);
            try
            {
                if (registryResult == null)
                {
                    if (registrySubKeyResult != null)
                    {
                        // Get the registry value
                        registryResult = registrySubKeyResult.GetValue(registryValue);
                    }
                    else
                    {
                        // The message joins subkey and value name with a backslash, as in "Key
                        // Software\App\Version not found".
                        throw new ArgumentException("Key " + registrySubKey + @"\" + registryValue + " not found");
                    }
                }

                returnValue = (T)registryResult;
            }
            finally
            {
                // Closing the registry key
                registrySubKeyResult?.Dispose();
            }

            return returnValue!;
        }

        /// <summary>
        /// Opens the base key for the hive and view, so Registry64 reads the 64-bit view even from
        /// a 32-bit process, then delegates to the key-based overload. The base key is disposed
        /// afterwards even when that overload throws.
        /// </summary>
        public T GetValue<T>(RegistryHive hive, RegistryView view, string subkeyName, string registryValue)
        {
            T result = default!;

            var key = RegistryKey.OpenBaseKey(hive, view);

            try
            {
                result = GetValue<T>(key, subkeyName, registryValue);
            }
            finally
            {
                key?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Never fails for absence: a missing subkey or value gives string.Empty. Any stored value
        /// is converted with ToString, so a REG_MULTI_SZ comes back as "System.String[]" rather
        /// than its contents.
        /// </summary>
        public string RetrieveSubKeyRegistryValue(RegistryKey registryKey, string registrySubKey, string registryValue)
        {
            string result;

            var registrySubKeyResult = registryKey.OpenSubKey(registrySubKey);
            try
            {
                result = (registrySubKeyResult?.GetValue(registryValue)?.ToString()) ?? string.Empty;
            }
            catch (Exception e)
            {
                // The subkey is formatted through RegistryKey.ToString, which gives its full name.
                throw new ArgumentException(string.Format("Error retrieving registry value {0} for subkey {1}, {2}", registryValue, registrySubKeyResult, e.Message));
            }
            finally
            {
                registrySubKeyResult?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Unlike the key-based overload, a missing subkey or value here returns null despite the
        /// string return type, so callers must test for null rather than for an empty string.
        /// </summary>
        public string RetrieveSubKeyRegistryValue(RegistryHive hive, RegistryView view, string subkeyName, string registryValue)
        {
            string? result;
            var registryKey = RegistryKey.OpenBaseKey(hive, view);
            var registrySubKey = registryKey.OpenSubKey(subkeyName);
            try
            {
                result = registrySubKey?.GetValue(registryValue)?.ToString();
            }
            catch (Exception e)
            {
                throw new ArgumentException(string.Format("Error retrieving registry value {0} for subkey {1}, {2}", registryValue, registrySubKey, e.Message));
            }
            finally
            {
                registrySubKey?.Dispose();
            }
            return result!;
        }

        /// <summary>
        /// Returns only the direct child key names, not deeper descendants; a missing subkey throws
        /// ArgumentException instead of giving an empty array.
        /// </summary>
        public string[] GetSubkeyNamesOfTopLevelKey(RegistryHive hive, RegistryView view, string subkeyName)
        {
            var key = RegistryKey.OpenBaseKey(hive, view);

            var subKey = key.OpenSubKey(subkeyName);

            return subKey?.GetSubKeyNames() ?? throw new ArgumentException("subkeyName refers to a registry value that cannot be opened");
        }

        /// <summary>
        /// A missing subkey gives an empty array; a key whose default value is set lists it under
        /// the empty name.
        /// </summary>
        public string[] GetSubkeyValueNames(RegistryHive hive, RegistryView view, string subkeyName)
        {
            var registryKey = RegistryKey.OpenBaseKey(hive, view);
            var registrySubKey = registryKey.OpenSubKey(subkeyName);

            if (registrySubKey != null)
            {
                return registrySubKey.GetValueNames();
            }
            else
            {
                return new string[0];
            }
        }

        /// <summary>
        /// CreateSubKey opens the path for writing, creating it and any missing intermediate keys
        /// first, so a missing path never stops the write. SetValue picks the registry kind from
        /// the runtime type: an int becomes a DWORD, a string REG_SZ, a byte array REG_BINARY,
        /// while a long is stored as its ToString text in REG_SZ.
        /// </summary>
        public void SetRegistryValue<T>(RegistryKey registryKey, string subKey, string keyName, T newValue)
        {
            var registrySubKey = registryKey.CreateSubKey(subKey, true);
            try
            {
                registrySubKey.SetValue(keyName, newValue);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Error setting registry key value " + keyName + ", " + ex.Message);
            }
            finally
            {
                registrySubKey?.Dispose();
            }
        }

        /// <summary>
        /// Same behaviour as the key overload, against a base key opened for the chosen hive and
        /// view.
        /// </summary>
        public void SetRegistryValue<T>(RegistryHive hive, RegistryView view, string subKey, string keyName, T newValue)
        {
            var key = RegistryKey.OpenBaseKey(hive, view);
            var registrySubKey = key.CreateSubKey(subKey, true);

            try
            {
                registrySubKey.SetValue(keyName, newValue);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Error setting registry key value " + keyName + ", " + ex.Message);
            }
            finally
            {
                registrySubKey?.Dispose();
            }
        }

        /// <summary>
        /// Passing false tells DeleteValue not to throw for an absent value, so deleting the same
        /// value twice succeeds. Any exception raised here is reported as ArgumentException with
        /// the original message.
        /// </summary>
        public void DeleteRegistryValue(RegistryKey registryKey, string subKey, string keyName)
        {
            var registrySubKey = registryKey.OpenSubKey(subKey, true);
            try
            {
                registrySubKey.DeleteValue(keyName, false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Error deleting registry key value " + keyName + ", " + ex.Message);
            }
            finally
            {
                registrySubKey?.Dispose();
            }
        }

        public void DeleteRegistryValue(RegistryHive hive, RegistryView view, string subKey, string keyName)
        {
            var key = RegistryKey.OpenBaseKey(hive, view);
            var registrySubKey = key.OpenSubKey(subKey, true);
            try
            {
                registrySubKey.DeleteValue(keyName, false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Error deleting registry key value " + keyName + ", " + ex.Message);
            }
            finally
            {
                registrySubKey?.Dispose();
            }
        }

        /// <summary>
        /// Ensures the subkey exists, then reopens it with rights that include ChangePermissions,
        /// which SetAccessControl needs to replace the key's security descriptor with
        /// registrySecurity.
        /// </summary>
        public void SetRegistryKeySecurity(RegistryHive hive, RegistryView view, string subKey, RegistrySecurity registrySecurity)
        {
            var key = RegistryKey.OpenBaseKey(hive, view);
            // Only the key's existence is needed from this call, so the returned handle is just
            // disposed.
            var registrySubKey = key.CreateSubKey(subKey, true);
            try
            {

            }
            finally
            {
                registrySubKey?.Dispose();
            }

            var newKey = key.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys | RegistryRights.Notify | RegistryRights.ReadPermissions | RegistryRights.ChangePermissions);
            try
            {
                newKey.SetAccessControl(registrySecurity);
            }
            finally
            {
                newKey?.Dispose();
            }
        }
    }
}
