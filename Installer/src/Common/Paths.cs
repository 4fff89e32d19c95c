/*
 * Builds the installer's folder paths; every read of a property calls Directory.CreateDirectory,
 * which does nothing for an existing folder, so reading SkinningPath creates ProgramDataPath as
 * well.
 */
namespace Common
{
    using System;
    using System.IO;

    /// <summary>
    /// The installer's folders; each exists once read.
    /// </summary>
    public static class Paths
    {
        private const string CompanyFolderName = "IxreVex";

        public static string ProgramDataPath => Existing(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyFolderName));

        public static string SkinningPath => Existing(Path.Combine(ProgramDataPath, "Skinning"));

        /// <summary>
        /// Lies under the current user's temp folder, not under ProgramData.
        /// </summary>
        public static string TempPath => Existing(Path.Combine(Path.GetTempPath(), CompanyFolderName));

        private static string Existing(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
