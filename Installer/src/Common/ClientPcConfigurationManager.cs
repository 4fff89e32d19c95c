/*
 * Loads the client's JSON configuration from a folder when the file exists, otherwise builds a
 * default, and writes the same Configuration object back on request. Callers change
 * Configuration's properties in place and then call SaveClientPcConfigFile; the read-only property
 * always returns the object the constructor loaded or created.
 */
namespace Common
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;

    /// <summary>
    /// The PC client's configuration file in the ProgramData folder.
    /// </summary>
    public class ClientPcConfigurationManager
    {
        private const string ConfigFileName = "ClientPcConfiguration.json";
        private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(ClientPcConfiguration));
        private readonly string _configFilePath;

        /// <param name="configFolder">null: Paths.ProgramDataPath.</param>
        public ClientPcConfigurationManager(string configFolder)
        {
            // A null folder reads Paths.ProgramDataPath, which also creates that folder.
            _configFilePath = Path.Combine(configFolder ?? Paths.ProgramDataPath, ConfigFileName);
            // Without a file, DataDrive becomes the root of the common application data path, e.g.
            // C:\ for C:\ProgramData, and OverwriteLanguage stays null.
            if (File.Exists(_configFilePath))
            {
                using (Stream stream = File.OpenRead(_configFilePath))
                {
                    Configuration = (ClientPcConfiguration)Serializer.ReadObject(stream);
                }
            }
            else
            {
                // ProgramData lies on the system drive.
                Configuration = new ClientPcConfiguration { DataDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) };
            }
        }

        public ClientPcConfiguration Configuration { get; }

        public void SaveClientPcConfigFile()
        {
            // File.Create truncates an existing file, so the whole file is replaced.
            using (Stream stream = File.Create(_configFilePath))
            {
                Serializer.WriteObject(stream, Configuration);
            }
        }
    }

    [DataContract]
    public class ClientPcConfiguration
    {
        /// <summary>
        /// The drive that holds the client's cache.
        /// </summary>
        [DataMember]
        public string DataDrive { get; set; }

        [DataMember]
        public string OverwriteLanguage { get; set; }
    }
}
