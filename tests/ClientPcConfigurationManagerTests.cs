/*
 * Checks that a manager over an empty temp folder supplies a default DataDrive and that values it
 * saves are read back by a fresh manager over the same folder.
 */
namespace Installer.Tests
{
    using Common;
    using Xunit;

    public class ClientPcConfigurationManagerTests : TempFolderTests
    {
        [Fact]
        public void SavedConfigurationIsReadBackByANewManager()
        {
            var manager = new ClientPcConfigurationManager(Folder);
            Assert.False(string.IsNullOrEmpty(manager.Configuration.DataDrive));
            manager.Configuration.DataDrive = @"D:\";
            manager.Configuration.OverwriteLanguage = "da-DK";
            manager.SaveClientPcConfigFile();

            // A new manager rereads the saved file.
            var reread = new ClientPcConfigurationManager(Folder).Configuration;
            Assert.Equal(@"D:\", reread.DataDrive);
            Assert.Equal("da-DK", reread.OverwriteLanguage);
        }
    }
}
