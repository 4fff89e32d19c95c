/*
 * Reads product labels from the OEM ini in the skinning folder, falling back to default labels
 * when the file is absent.
 */
namespace Common.Skinning
{
    using System.Collections.Generic;
    using System.IO;

    public class SkinningManager
    {
        public const string OemIniFileName = "program-name.ini";
        private readonly string _skinningFolder;

        /// <param name="skinningFolder">null: Paths.SkinningPath.</param>
        public SkinningManager(string skinningFolder)
        {
            _skinningFolder = skinningFolder ?? Paths.SkinningPath;
        }

        /// <summary>
        /// The labels of the OEM ini; default labels where there is none.
        /// </summary>
        public SkinningLabels LoadSkinningLabels()
        {
            string iniPath = Path.Combine(_skinningFolder, OemIniFileName);
            if (File.Exists(iniPath) == false)
            {
                return new SkinningLabels { IsDefault = true, ProductName = Metadata.PRODUCT };
            }

            var values = new Dictionary<string, string>();
            // Each line splits at its first '=', both sides trimmed: "A = b=c" gives key A and
            // value "b=c"; lines without '=' or starting with it, such as [Skinning], are skipped,
            // and a repeated key keeps its last value.
            foreach (string line in File.ReadAllLines(iniPath))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
            // Keys match case-sensitively; a missing key leaves that label null.
            values.TryGetValue(nameof(SkinningLabels.ProductName), out string productName);
            values.TryGetValue(nameof(SkinningLabels.UpdateName), out string updateName);
            return new SkinningLabels { IsDefault = false, ProductName = productName, UpdateName = updateName };
        }
    }
}
