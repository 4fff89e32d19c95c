/*
 * Shows the installer's progress and end screens; its Start button launches the client through the
 * attached installer. App creates it, calls Attach before any job starts, then drives ShowView and
 * SignalInstallResult through the dispatcher. In a silent run the window never shows a final view:
 * reaching one ends the program.
 */
namespace Installer
{
    using System.Windows;
    using System.Windows.Media;
    using InstallerClasses;

    public partial class MainWindow : Window
    {
        private readonly bool _isSilent;
        private InitializeInstall _installer;

        public MainWindow(bool isSilent)
        {
            _isSilent = isSilent;
            InitializeComponent();
        }

        public void Attach(InitializeInstall installer)
        {
            _installer = installer;
            Title = installer.ApplicationName;
            // One brush, parsed from the brand colour string, colours both the progress bar and
            // the Start button.
            var accent = (Brush)new BrushConverter().ConvertFromString(installer.BrandColor);
            Progress.Foreground = accent;
            StartButton.Background = accent;
        }

        public void ShowView(InstallationView view)
        {
            // UnsupportedSystemArchitecture is not among these, so a silent run handles it the
            // normal way.
            bool endsJob = view == InstallationView.InstallationDone || view == InstallationView.UninstallationDone || view == InstallationView.Failed;
            if (_isSilent && endsJob)
            {
                // Nobody sees a silent run's window: its final view ends the program.
                Application.Current.Shutdown(view == InstallationView.Failed ? 1 : 0);
                return;
            }

            // Final means every view but the two in progress: e.g. Failed hides the progress bar
            // and shows the message with Close.
            bool isFinal = view != InstallationView.Installation && view != InstallationView.Uninstallation;
            Progress.Visibility = isFinal ? Visibility.Collapsed : Visibility.Visible;
            Message.Visibility = isFinal ? Visibility.Visible : Visibility.Collapsed;
            // Start appears only after a finished installation; every other final view gets Close
            // instead.
            StartButton.Visibility = view == InstallationView.InstallationDone ? Visibility.Visible : Visibility.Collapsed;
            CloseButton.Visibility = isFinal && view != InstallationView.InstallationDone ? Visibility.Visible : Visibility.Collapsed;
            switch (view)
            {
                case InstallationView.InstallationDone:
                    Message.Text = "The installation is complete.";
                    break;
                case InstallationView.UninstallationDone:
                    Message.Text = "The uninstallation is complete.";
                    break;
                case InstallationView.Failed:
                    Message.Text = "The installation failed.";
                    break;
                case InstallationView.UnsupportedSystemArchitecture:
                    Message.Text = "This program needs a 64-bit Windows.";
                    break;
            }
        }

        public void SignalInstallResult(InstallResult result)
        {
            RestartRequired.Visibility = result == InstallResult.RestartRequired ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnStartClick(object sender, RoutedEventArgs e)
        {
            // The client is started before the window closes.
            _installer.StartPcClient();
            Close();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
