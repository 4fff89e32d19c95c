/*
 * Reads the command-line switches, points the installer's static callbacks at the main window,
 * then starts one job. Each callback goes through OnUiThread, so the installer may call them from
 * any thread while the window is only touched on the dispatcher thread. They are assigned before
 * the installer is created, so its first call already reaches the window.
 */
namespace Installer
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Common;

    public partial class App : Application
    {
        /// <summary>
        /// Arguments, in any case and order: /U uninstall, /R reinstall, /S silent, /Q quiet; none installs.
        /// </summary>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            // Invariant upper-casing makes /u match /U; each argument must match whole, so any
            // other argument is ignored.
            string[] arguments = e.Args.Select(argument => argument.ToUpperInvariant()).ToArray();
            bool isUninstall = arguments.Contains("/U");
            bool isReinstall = arguments.Contains("/R");
            bool isSilent = arguments.Contains("/S");
            bool isQuiet = arguments.Contains("/Q");

            global::Localization.Cultures.Resources.Culture = CultureInfo.CurrentUICulture;

            var window = new MainWindow(isSilent);
            InitializeInstall.UpdateProgressAction = progress => OnUiThread(() => window.Progress.Value = progress);
            InitializeInstall.UpdateOutPut = text => OnUiThread(() => window.Status.Text = text);
            InitializeInstall.DisplayView = view => OnUiThread(() => window.ShowView(view));
            InitializeInstall.ShowMainWindow = view => OnUiThread(() =>
            {
                window.Show();
                window.ShowView(view);
            });
            InitializeInstall.SendClose = exitCode => OnUiThread(() => Shutdown(exitCode));
            InitializeInstall.SignalInstallResult = result => OnUiThread(() => window.SignalInstallResult(result));

            var installer = new InitializeInstall(isUninstall, isReinstall, isSilent, isQuiet, new ClientPcConfigurationManager(null));
            window.Attach(installer);
            if (isQuiet == false && isSilent == false)
            {
                window.Show();
            }

            // Uninstall wins over reinstall, and reinstall over install, so /R /U uninstalls.
            if (isUninstall)
            {
                installer.StartUninstallation(false);
            }
            else if (isReinstall)
            {
                // Only reinstall runs on the thread pool; the other jobs start on the UI thread
                // inside OnStartup.
                Task.Run(() => installer.StartReinstall());
            }
            else
            {
                installer.StartInstallation();
            }
        }

        private void OnUiThread(Action action)
        {
            // Invoke waits until the action has run; called on the UI thread it runs the action at
            // once.
            Dispatcher.Invoke(action);
        }
    }
}
