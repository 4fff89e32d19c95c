/*
 * Branding fields bound by DataContractJsonSerializer; SkinningGenerator copies them into the OEM
 * ini, and a member absent from the JSON stays null.
 */
namespace InstallerClasses
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The installer's branding, read from its embedded InstallationInfo.json.
    /// </summary>
    [DataContract]
    public class InstallerInfo
    {
        [DataMember]
        public string Color { get; set; }

        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string CompanyName { get; set; }

        [DataMember]
        public string AboutUrl { get; set; }

        [DataMember]
        public string UpdateName { get; set; }
    }
}
