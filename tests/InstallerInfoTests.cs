/*
 * Deserializes the JSON resource embedded in the installer assembly and checks its branding
 * fields; Color must come back null.
 */
namespace Installer.Tests
{
    using System.IO;
    using System.Runtime.Serialization.Json;
    using InstallerClasses;
    using Xunit;

    public class InstallerInfoTests
    {
        [Fact]
        public void EmbeddedInstallationInfoDeserializesAsInstallerInfo()
        {
            // GetManifestResourceStream returns null when no resource has this exact name, so a
            // renamed file fails this test.
            using (Stream stream = typeof(InitializeInstall).Assembly.GetManifestResourceStream("Installer.Information.InstallationInfo.json"))
            {
                var info = (InstallerInfo)new DataContractJsonSerializer(typeof(InstallerInfo)).ReadObject(stream);

                Assert.Equal("Ixrevex", info.ProductName);
                Assert.Equal("IxreVex A/S", info.CompanyName);
                Assert.False(string.IsNullOrEmpty(info.UpdateName));
                Assert.Null(info.Color);
            }
        }
    }
}
