namespace Common.Skinning
{
    using System.IO;
    using InstallerClasses;

    public static class SkinningGenerator
    {
        /// <summary>
        /// Writes the OEM ini that SkinningManager reads; an existing one stays unless overwrite is set.
        /// </summary>
        public static void GenerateOemIni(InstallerInfo info, string iniPath, bool overwrite)
        {
            if (overwrite == false && File.Exists(iniPath))
            {
                return;
            }
            File.WriteAllLines(iniPath, new[]
            {
                "[Skinning]",
                "ProductName=" + info.ProductName,
                "CompanyName=" + info.CompanyName,
                "UpdateName=" + info.UpdateName,
                "AboutUrl=" + info.AboutUrl,
                "Color=" + info.Color
            });
        }
    }
}
