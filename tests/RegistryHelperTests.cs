/*
 * Exercises RegistryHelper against the real registry in both hives and removes afterwards whatever
 * keys a test created. xUnit makes a new instance for each test, so the _newKeys snapshot is taken
 * before the test body runs and Dispose cleans up after it; keys that already existed are left in
 * place.
 */
namespace Installer.Tests
{
    using System;
    using Common;
    using Microsoft.Win32;
    using Xunit;

    public class RegistryHelperTests : IDisposable
    {
        private const string UninstallPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Ixrevex";
        private const string RunOncePath = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
        private const string DotNetPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        /// <summary>
        /// Each entry records, at construction, the first missing key on its path.
        /// </summary>
        private readonly NewKeys[] _newKeys =
        {
            new NewKeys(Registry.LocalMachine, UninstallPath),
            new NewKeys(Registry.LocalMachine, DotNetPath),
            new NewKeys(Registry.CurrentUser, UninstallPath),
            new NewKeys(Registry.CurrentUser, RunOncePath)
        };

        // As InitializeInstall makes it.
        private readonly RegistryHelper _helper = new RegistryHelper(null, null);

        public void Dispose()
        {
            foreach (NewKeys keys in _newKeys)
            {
                keys.Dispose();
            }
        }

        [Fact]
        public void UninstallEntryIsWrittenFoundAndRemovedForMachineAndUser()
        {
            // With no labels the helper names its key after Metadata.PRODUCT, which UninstallPath
            // must match.
            _helper.RegisterUninstallInfo("DisplayName", "Ixrevex", true);
            // An int value must come back as a DWORD, as checked below.
            _helper.RegisterUninstallInfo("NoModify", 1, true);
            Assert.True(_helper.UninstallInfoExists(true));
            // The machine entry does not make the user's exist, because the hives are separate.
            Assert.False(_helper.UninstallInfoExists(false));
            using (RegistryKey entry = Registry.LocalMachine.OpenSubKey(UninstallPath))
            {
                Assert.Equal("Ixrevex", entry.GetValue("DisplayName"));
                Assert.Equal(RegistryValueKind.DWord, entry.GetValueKind("NoModify"));
            }

            _helper.RegisterUninstallInfo("DisplayName", "Ixrevex", false);
            // Removing one hive's entry leaves the other's.
            _helper.UnregisterUninstallInfo(true);
            Assert.False(_helper.UninstallInfoExists(true));
            Assert.True(_helper.UninstallInfoExists(false));

            _helper.UnregisterUninstallInfo(false);
            Assert.False(_helper.UninstallInfoExists(false));
        }

        [Fact]
        public void OneTimeAutostartIsSetQuotedAndRemoved()
        {
            _helper.AddOrUpdateAutomaticallyStartOneTime(@"C:\ProgramData\IxreVex\Installer.exe", "RFInstaller");
            using (RegistryKey runOnce = Registry.CurrentUser.OpenSubKey(RunOncePath))
            {
                // The stored value is the path in double quotes.
                Assert.Equal("\"C:\\ProgramData\\IxreVex\\Installer.exe\"", runOnce.GetValue("RFInstaller"));
            }

            _helper.RemoveAutomaticallyStartOneTime("RFInstaller");
            using (RegistryKey runOnce = Registry.CurrentUser.OpenSubKey(RunOncePath))
            {
                Assert.Null(runOnce.GetValue("RFInstaller"));
            }
        }

        [Fact]
        public void DotNetIsInstalledFromTheReleaseOf472On()
        {
            // Expects no qualifying Release before the test writes one.
            Assert.False(_helper.DotNetIsInstalled());
            using (RegistryKey full = Registry.LocalMachine.CreateSubKey(DotNetPath))
            {
                // A Release below DotNet472Release gives false; the exact value gives true,
                // because the check is >=.
                full.SetValue("Release", 461308);
                Assert.False(_helper.DotNetIsInstalled());
                full.SetValue("Release", 461808);
                Assert.True(_helper.DotNetIsInstalled());
            }
        }

        /// <summary>
        /// Deletes, when disposed, the keys of the path that did not exist when it was made.
        /// </summary>
        private sealed class NewKeys : IDisposable
        {
            private readonly RegistryKey _root;
            private readonly string _firstNewKey;

            public NewKeys(RegistryKey root, string path)
            {
                _root = root;
                string[] names = path.Split('\\');
                // Prefixes grow one segment at a time: for A\B\C with A present and A\B missing,
                // the loop stops at A\B, and Dispose deletes it with C beneath.
                for (int count = 1; count <= names.Length && _firstNewKey == null; count++)
                {
                    string keyPath = string.Join("\\", names, 0, count);
                    using (RegistryKey key = root.OpenSubKey(keyPath))
                    {
                        _firstNewKey = key == null ? keyPath : null;
                    }
                }
            }

            public void Dispose()
            {
                // A path that fully existed stored null, so nothing is deleted.
                if (_firstNewKey != null)
                {
                    _root.DeleteSubKeyTree(_firstNewKey, false);
                }
            }
        }
    }
}
