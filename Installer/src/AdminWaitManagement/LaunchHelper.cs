namespace Installer.AdminWaitManagement
{
    using System.ComponentModel;
    using System.Diagnostics;

    public static class LaunchHelper
    {
        private const int ErrorCancelled = 1223;

        /// <summary>
        /// Starts the process; returns quietly when the user cancels the elevation prompt.
        /// </summary>
        public static void CancelCheckLaunch(ProcessStartInfo startInfo)
        {
            try
            {
                Process.Start(startInfo);
            }
            catch (Win32Exception e) when (e.NativeErrorCode == ErrorCancelled)
            {
            }
        }
    }
}
