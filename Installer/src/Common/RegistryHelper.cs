/*
 * Reads and writes the product's registry entries through a chosen RegistryView: the Uninstall
 * entry under either hive, one-time and regular autostart values under HKCU, and the .NET
 * Framework release under HKLM. Each method opens its base key through Root and disposes every key
 * it opens before returning. The Uninstall key is named after the product from the skinning
 * labels, so a labelled product gets its own entry.
 */
namespace Common
{
    using Common.Skinning;
    using Microsoft.Win32;

    public class RegistryHelper
    {
        private const string UninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string RunOnceKeyPath = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
        private const string DotNetKeyPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        // The Release of .NET Framework 4.7.2, which DotNet472.exe installs.
        private const int DotNet472Release = 461808;

        private readonly string _productName;
        private readonly RegistryView _view;

        /// <param name="skinningLabels">Names the product; null: Metadata.PRODUCT.</param>
        /// <param name="view">null: the default view.</param>
        public RegistryHelper(SkinningLabels skinningLabels, RegistryView? view)
        {
            // Labels whose ProductName is null, as from an ini without that key, fall back as
            // well.
            _productName = skinningLabels?.ProductName ?? Metadata.PRODUCT;
            _view = view ?? RegistryView.Default;
        }

        private string UninstallProductKeyPath => UninstallKeyPath + _productName;

        public bool DotNetIsInstalled()
        {
            using (RegistryKey root = Root(true))
            using (RegistryKey key = root.OpenSubKey(DotNetKeyPath))
            {
                // A missing key or a Release that is not a DWORD gives false; a Release of exactly
                // 461808 gives true, because the test is >=.
                return key?.GetValue("Release") is int release && release >= DotNet472Release;
            }
        }

        /// <param name="forMachine">true: the machine's entry (HKLM); false: the current user's (HKCU).</param>
        public bool UninstallInfoExists(bool forMachine)
        {
            using (RegistryKey root = Root(forMachine))
            using (RegistryKey key = root.OpenSubKey(UninstallProductKeyPath))
            {
                return key != null;
            }
        }

        /// <summary>
        /// CreateSubKey opens the key or makes it; an int value is stored as a DWORD, a string as a
        /// string value.
        /// </summary>
        public void RegisterUninstallInfo(string name, object value, bool forMachine)
        {
            using (RegistryKey root = Root(forMachine))
            using (RegistryKey key = root.CreateSubKey(UninstallProductKeyPath))
            {
                key.SetValue(name, value);
            }
        }

        public void UnregisterUninstallInfo(bool forMachine)
        {
            using (RegistryKey root = Root(forMachine))
            {
                // Passing false makes a missing key a no-op instead of an exception.
                root.DeleteSubKeyTree(UninstallProductKeyPath, false);
            }
        }

        /// <param name="name">The value under Run; null: the product's own.</param>
        public void RemoveAutomaticallyStart(string name)
        {
            // Always acts in HKCU, through DeleteValue.
            DeleteValue(RunKeyPath, name ?? _productName);
        }

        public void AddOrUpdateAutomaticallyStartOneTime(string path, string key)
        {
            using (RegistryKey root = Root(false))
            using (RegistryKey runOnce = root.CreateSubKey(RunOnceKeyPath))
            {
                // The path is wrapped in double quotes so a path with spaces is read as one.
                runOnce.SetValue(key, $"\"{path}\"");
            }
        }

        public void RemoveAutomaticallyStartOneTime(string key)
        {
            DeleteValue(RunOnceKeyPath, key);
        }

        /// <summary>
        /// Always works in HKCU; a missing key or a missing value is skipped without error.
        /// </summary>
        private void DeleteValue(string keyPath, string name)
        {
            using (RegistryKey root = Root(false))
            using (RegistryKey key = root.OpenSubKey(keyPath, true))
            {
                key?.DeleteValue(name, false);
            }
        }

        private RegistryKey Root(bool forMachine)
        {
            return RegistryKey.OpenBaseKey(forMachine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser, _view);
        }
    }
}
