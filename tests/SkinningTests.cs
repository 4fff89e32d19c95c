/*
 * Checks default labels without an OEM ini, then that a second generation without overwrite keeps
 * the first ini and that the same manager reads it.
 */
namespace Installer.Tests
{
    using System.IO;
    using Common.Skinning;
    using InstallerClasses;
    using Xunit;

    public class SkinningTests : TempFolderTests
    {
        [Fact]
        public void GeneratedOemIniIsReadBackAndDefaultLabelsWithoutOne()
        {
            var manager = new SkinningManager(Folder);
            SkinningLabels defaults = manager.LoadSkinningLabels();
            Assert.True(defaults.IsDefault);
            // Default labels carry Metadata.PRODUCT as the name.
            Assert.Equal("Ixrevex", defaults.ProductName);

            string iniPath = Path.Combine(Folder, "program-name.ini");
            SkinningGenerator.GenerateOemIni(new InstallerInfo { ProductName = "Brand", UpdateName = "brand-updates" }, iniPath, false);
            SkinningGenerator.GenerateOemIni(new InstallerInfo { ProductName = "Other", UpdateName = "other" }, iniPath, false);

            // LoadSkinningLabels reads the file on every call, so no new manager is needed.
            SkinningLabels labels = manager.LoadSkinningLabels();
            Assert.False(labels.IsDefault);
            Assert.Equal("Brand", labels.ProductName);
            Assert.Equal("brand-updates", labels.UpdateName);
        }
    }
}
