/*
 * Outcome of an install; RestartRequired makes MainWindow show its restart notice.
 */
namespace InstallerClasses
{
    public enum InstallResult
    {
        Succeeded,
        Failed,
        RestartRequired
    }
}
