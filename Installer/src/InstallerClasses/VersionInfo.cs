namespace InstallerClasses
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The update server's Version.info and the installed version.info.
    /// </summary>
    [DataContract]
    public class VersionInfo
    {
        [DataMember]
        public string VersionNumber { get; set; }
    }
}
