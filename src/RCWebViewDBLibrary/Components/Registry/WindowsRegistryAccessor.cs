namespace RCWebViewDBLibrary.Components.Registry
{
    using Microsoft.Win32;

    /// <summary>
    /// Reads values of the machine's registry (HKEY_LOCAL_MACHINE).
    /// </summary>
    public class WindowsRegistryAccessor
    {
        /// <summary>
        /// The value as text, or null when the key or value does not exist.
        /// </summary>
        /// <param name="keyPath">The key below HKEY_LOCAL_MACHINE.</param>
        /// <param name="valueName">The name of the value.</param>
        public string GetValue(string keyPath, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key?.GetValue(valueName)?.ToString();
            }
        }
    }
}
