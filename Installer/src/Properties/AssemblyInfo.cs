using System.Reflection;

[assembly: AssemblyCompany(Metadata.COMPANY)]
[assembly: AssemblyProduct(Metadata.PRODUCT)]
[assembly: AssemblyTitle(Metadata.TITLE)]
[assembly: AssemblyCopyright(Metadata.COPYRIGHT_NOTICE)]
[assembly: AssemblyDescription(Metadata.DESCRIPTION + Metadata.ASSEMBLY_DESCRIPTION)]
[assembly: AssemblyVersion(Metadata.ASSEMBLY_VERSION)]
[assembly: AssemblyFileVersion(Metadata.FILE_VERSION)]
[assembly: AssemblyInformationalVersion(Metadata.ASSEMBLY_INFO_VERSION)]
