/*
 * Kills every running explorer process, waits for each to exit, then starts a single new
 * explorer.exe.
 */
namespace Common
{
    using System.Diagnostics;

    public class ExplorerHelper
    {
        public void RestartExplorer()
        {
            foreach (Process explorer in Process.GetProcessesByName("explorer"))
            {
                explorer.Kill();
                explorer.WaitForExit();
            }
            Process.Start("explorer.exe");
        }
    }
}
