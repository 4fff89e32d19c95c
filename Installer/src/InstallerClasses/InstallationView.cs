/*
 * Views of MainWindow; all but Installation and Uninstallation are final screens.
 */
namespace InstallerClasses
{
    public enum InstallationView
    {
        Installation,
        InstallationDone,
        Failed,
        Uninstallation,
        UninstallationDone,
        UnsupportedSystemArchitecture
    }
}
