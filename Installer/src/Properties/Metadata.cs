/// <summary>
/// Holds compile-time constants for the assembly's identity and version; being const, each value is
/// copied into using code when that code compiles.
/// </summary>
internal static class Metadata
{
	public const string COMPANY = "IxreVex A/S";
	public const string PRODUCT = "Ixrevex";
	public const string DESCRIPTION = "";
	public const string TITLE = "Ixrevex";
	public const string COPYRIGHT_NOTICE = "Copyright © IxreVex A/S 2024";
	public const string FILE_VERSION = "2.5.178.0";
	public const string ASSEMBLY_VERSION = "2.5.178.0";
	/// <summary>
	/// Spelled out by hand as FILE_VERSION, a space, then BUILD_INFO, so it must be updated along
	/// with both.
	/// </summary>
	public const string ASSEMBLY_INFO_VERSION = "2.5.178.0 Custom;2.5.4.178";
	public const string ASSEMBLY_DESCRIPTION = " (Custom;2.5.4.178)";
	public const string BUILD_YEAR = "2024";
	public const string PRODUCT_VERSION_MAJOR = "2";
	public const string PRODUCT_VERSION_MINOR = "5";
	public const string PRODUCT_VERSION_BUILD = "178";
	public const string PRODUCT_VERSION_REVISION = "0";
	/// <summary>
	/// Integer forms of the PRODUCT_VERSION_* strings above; keep both sets equal.
	/// </summary>
	public const int VERSION_MAJOR = 2;
	public const int VERSION_MINOR = 5;
	public const int VERSION_BUILD = 178;
	public const int VERSION_REVISION = 0;
	public const string BUILD_INFO = "Custom;2.5.4.178";
}
