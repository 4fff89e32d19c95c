/*
 * Drives a desktop client's install, reinstall and uninstall on a background task and reports
 * progress to a UI only through static callback properties. Install fetches the latest version
 * string from the update server, compares it with the version.info file in the Program Files
 * target folder, and downloads and caches the version zip in the temp folder. It then installs
 * prerequisites, extracts the zip, writes uninstall registry values, creates shortcuts and copies
 * the installer to ProgramData. Uninstall reverses these steps, and AbortInstallation runs it
 * whenever extraction, a download or the .NET setup fails. All paths come from constructor fields,
 * and the log file path is set during construction.
 */
namespace Installer
{
    using Common;
    using Common.Skinning;
    using Foundation.Logging;
    using Installer.AdminWaitManagement;
    using IWshRuntimeLibrary;
    using Localization.Cultures;
    using Microsoft.Win32;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using Ionic.Zip;
    using File = System.IO.File;
    using InstallerClasses;
    using Path = System.IO.Path;

    public class InitializeInstall
    {
        #region Consts

        /// <summary>
        /// File name of the downloaded .NET setup; it is saved in and later run from the
        /// application base directory.
        /// </summary>
        private const string DotNetExecutable = "DotNet472.exe";
        private const string InstallerStartupKey = "RFInstaller";
        private const string UninstallerStartupKey = "IxrevexUninstall";
        private const string OldExecutableName = "RfClientPCV2";
        private const string NewExecutableName = "BRIVABEX.ClientPC";
        private const string RfUserDataFolderName = "RfUserData";
        /// <summary>
        /// Smallest accepted zip size in whole megabytes, used both when trusting a cached zip and
        /// when checking a fresh download.
        /// </summary>
        private const int MinSizeInMBUpdateZip = 130;
        #endregion


        #region Fields
        private readonly Logger _log = new Logger();
        private readonly ClientPcConfigurationManager _configManager;

        /// <summary>
        /// Full path of the installer's copy under ProgramData; the UninstallString registry values
        /// point at this copy.
        /// </summary>
        private readonly string _destinationPathForSelf;
        private readonly string _exePath;
        /// <summary>
        /// Subfolder of the extraction directory that holds the downloaded VC++ redistributable
        /// until it has run.
        /// </summary>
        private readonly string _firstTimeFolder;

        private readonly InstallerInfo _installerInfo;
        private readonly bool _isReinstall;
        private readonly bool _isSilent;

        private readonly bool _isUninstall;
        /// <summary>
        /// Install target under Program Files. Version, install and uninstall checks, extraction,
        /// shortcuts and the component installer all resolve against it.
        /// </summary>
        private readonly string _pcExtractingDir;
        private readonly RegistryHelper _regHelper;
        private readonly string _skinningFolder;
        #endregion
        /// <summary>
        /// Fields are set in order: the embedded info file first, then paths, then client processes
        /// are killed and the log location is created. Any exception is only shown in a message
        /// box, so readonly fields not yet assigned stay null for later calls.
        /// </summary>
        public InitializeInstall(bool isUninstall, bool isReinstall, bool isSilent, bool isQuiet, ClientPcConfigurationManager configManager)
        {
            _isUninstall = isUninstall;
            _isReinstall = isReinstall;
            _isSilent = isSilent;
            IsQuiet = isQuiet;
            _configManager = configManager;

            try
            {
                // Adds TLS 1.1 and 1.2 to whatever protocols are already enabled, so the HTTPS
                // downloads below can negotiate them.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                _installerInfo = LoadInfoFile();

                //pass null skinning labels
                _regHelper = new RegistryHelper(null, null);
                string programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                _pcExtractingDir = Path.Combine(programFilesFolder, "IxreVexV2");
                _firstTimeFolder = Path.Combine(_pcExtractingDir, "FirstTime");
                _skinningFolder = Paths.SkinningPath;
                _exePath = Assembly.GetExecutingAssembly().Location;
                string exeName = Path.GetFileName(_exePath);
                _destinationPathForSelf = Path.Combine(Paths.ProgramDataPath, exeName);

                // Both client executables are ended before anything under the install folder is
                // touched, because files of a running process cannot be replaced or deleted.
                EndPcClient(OldExecutableName);
                EndPcClient(NewExecutableName);

                SetupInstallLocation();

                // Runs after SetupInstallLocation has set _log.Path, so this line is written to
                // the new timestamped log file.
                _log.WriteToFileThreadSafe($"Done initializing. IsUninstall:{_isUninstall}; IsReinstall:{_isReinstall}; IsSilent:{_isSilent}; IsQuiet:{IsQuiet}");
            }
            catch (Exception e)
            {
                MessageBox.Show($"Failed to BuildInstaller: Error Message: {e.GetBaseException()}");
            }
        }

        public string BrandColor => _installerInfo.Color;

        /// <summary>
        /// The static callbacks are assigned by the hosting UI. Most call sites invoke them without
        /// a null check, so they must be set before Install or Uninstall runs.
        /// </summary>
        public static Action<int> UpdateProgressAction { get; set; }

        public static Action<int> SendClose { get; set; }

        public static Action<string> UpdateOutPut { get; set; }

        public static Action<InstallationView> ShowMainWindow { get; set; }

        public static Action<InstallationView> DisplayView { get; set; }

        public static Action<InstallResult> SignalInstallResult
        {
            get;
            set;
        }

        public bool Canceled { get; set; }

        public bool UninstallerIsRunning { get; set; }

        public string ApplicationName => _installerInfo.ProductName;

        public bool IsQuiet { get; set; }

        public bool UninstallationDone { get; set; }



        #region Installation
        public void StartInstallation()
        {
            // The task is created with LongRunning, so the downloads and the waits on child
            // processes stay off the UI thread.
            new Task(Install, TaskCreationOptions.LongRunning).Start();
        }

        /// <summary>
        /// Checks run in order: 64-bit OS, then an old per-user install (restart with /R), then up
        /// to date, then download if not cached. If an existing install is found, its files are
        /// removed and a new task is started; otherwise PerformInstallation runs.
        /// </summary>
        public void Install()
        {
            // The remote version string drives every later step. It names the cached zip, the
            // download URL and the value compared with version.info.
            String currentPcVersion = GetPcVersion();
            try
            {
                DisplayView(InstallationView.Installation);

                if (Environment.Is64BitOperatingSystem == false)
                {
                    //os not supported
                    _log.WriteToFileThreadSafe("Version not supported. Current architecture: 32bit. Required architecture: 64bit");
                    DisplayView(InstallationView.UnsupportedSystemArchitecture);
                    return;
                }

                //Old installation was found : Do a reinstall
                if (CheckIfOldInstalled() && _isReinstall == false)
                {
                    _log.WriteToFileThreadSafe("Old installation found. Reinstalling");
                    // The reinstall flags are passed on to the restarted process. For example, a
                    // quiet and silent run restarts with "/R /Q /S".
                    string args = "/R";
                    if (IsQuiet) args += " /Q";
                    if (_isSilent) args += " /S";
                    Restart(args);
                    return;
                }
                _log.WriteToFileThreadSafe("Old installation missing. Continuing");

                if (CheckIfUpToDate(currentPcVersion))
                {
                    //Already-installed and up-to-date
                    _log.WriteToFileThreadSafe("Up to date. Telling the user");
                    ShowMainWindow(InstallationView.InstallationDone);
                    UpdateOutPut(Resources.UpToDate);
                    return;
                }
                // A cached zip in the temp folder that passes IsZipFileValid skips the download
                // entirely.
                if (CheckIfAlreadyDownloaded(currentPcVersion) == false)
                {
                    if (DownloadVersionZip(currentPcVersion) == false)
                    {
                        DisplayView(InstallationView.Failed);
                        return;
                    }
                }

                _log.WriteToFileThreadSafe("Not up to date. Installing");
                // When an install exists but is outdated, the explorer extensions are removed
                // first, while Installer.exe is still present. The folder is then emptied and
                // recreated, because DeleteApplicationFiles is called with false.
                if (CheckIfInstalled())
                {
                    //Already-installed
                    _log.WriteToFileThreadSafe("Installation found. Removing explorer extensions and application files");
                    UninstallExplorerExtensions();
                    DeleteApplicationFiles(false);
                    // If the install is still detected after cleanup (registry info plus more than
                    // 40 entries, or the old per-user folder), the run stops with the Failed view
                    // instead of looping.
                    if (CheckIfInstalled())
                    {
                        DisplayView(InstallationView.Failed);
                        return;
                    }

                    //restart installation
                    _log.WriteToFileThreadSafe("Installation found. Removed stuff. Recalling StartInstallation()");
                    // A new task runs Install from the top. After the cleanup CheckIfInstalled
                    // should now be false, so that run takes the fresh-install branch.
                    StartInstallation();
                }
                else
                {
                    //fresh install
                    InstallResult res = PerformInstallation(currentPcVersion);

                    _log.WriteToFileThreadSafe("Finished installing and all other steps");
                    // Quiet mode launches the client and closes only if the install check passes
                    // afterwards. Progress and the result view are still updated after that.
                    if (IsQuiet && CheckIfInstalled())
                    {
                        _log.WriteToFileThreadSafe("Installation was quiet. Starting pc client and closing");
                        StartPcClient();
                        SendClose?.Invoke(1);
                    }
                    UpdateProgressAction(100);
                    if (res == InstallResult.Failed)
                    {
                        DisplayView(InstallationView.Failed);
                        return;
                    }
                    DisplayView(InstallationView.InstallationDone);
                    SignalInstallResult(res);
                }
            }
            catch (Exception e)
            {
                _log.WriteToFileThreadSafe("Failed to start installation: " + e.Message);
            }
        }

        /// <summary>
        /// The cache key is the version string. For example, version "5.2.1" looks for "5.2.1.zip"
        /// in Paths.TempPath with the same minimum size rule as a download.
        /// </summary>
        private bool CheckIfAlreadyDownloaded(string version)
        {
            return IsZipFileValid(Path.Combine(Paths.TempPath, version + ".zip"), MinSizeInMBUpdateZip);
        }

        private void DeleteApplicationFiles(bool removeFolder)
        {
            try
            {
                // Directory.Delete is recursive, so every extracted file goes. With removeFolder
                // false the empty folder is recreated, so Update.zip can be copied into it later.
                RetryHelper.Execute(() =>
                {
                    Directory.Delete(_pcExtractingDir, true);
                    if (removeFolder == false)
                    {
                        Directory.CreateDirectory(_pcExtractingDir);
                    }
                });
            }
            catch (Exception e)
            {
                WriteTolog("Could not delete application files");
                WriteTolog(e.Message);
            }
        }

        private bool CheckIfUpToDate(string latestVersion)
        {
            _log.WriteToFileThreadSafe($"Latest version: {latestVersion}");
            string currentVersion = RetryHelper.Execute(() => ReadCurrentAppVersion());
            _log.WriteToFileThreadSafe($"Current version: {currentVersion}");
            // An empty current version never counts as up to date. A missing version.info
            // therefore always leads to an install.
            return !String.IsNullOrEmpty(currentVersion) && currentVersion == latestVersion;
        }

        private string ReadCurrentAppVersion()
        {
            string existingVersionPath = Path.Combine(_pcExtractingDir, "version.info");
            if (File.Exists(existingVersionPath) == false)
            {
                return string.Empty;
            }
            // version.info holds the same JSON as the server's Version.info, so both sides are
            // reduced to VersionInfo.VersionNumber before they are compared.
            return ExtractVersionNumber(File.ReadAllText(existingVersionPath));
        }

        /// <summary>
        /// Progress goes 10, 20, 35, 65, 85 and 95 here; Install sets 100 afterwards. .NET is
        /// handled only when the registry check fails, and VC++ is always offered, though
        /// InstallVCPlusPlus returns early when it is already present.
        /// </summary>
        private InstallResult PerformInstallation(string version)
        {
            // Earlier autostart entries are cleared first, so a run-once installer entry left by
            // an earlier restart prompt does not fire again.
            RemoveAutoStart();
            DisplayView(InstallationView.Installation);
            _log.WriteToFileThreadSafe("001: StartInstalltion: start");
            UpdateProgressAction(10);
            UpdateOutPut(Resources.l_CheckingDotNetVersion);
            bool isDotNetNotInstalled = !_regHelper.DotNetIsInstalled();

            UpdateProgressAction(20);
            if (isDotNetNotInstalled)
            {
                _log.WriteToFileThreadSafe("002: downLoadDotNet: start");
                RetryHelper.Execute(DownLoadDotNet);
                _log.WriteToFileThreadSafe("005: downLoadDotNet: End");
                UpdateOutPut(Resources.l_InstallingDotNetFramework);
                RetryHelper.Execute(InstallDotNet);
            }

            UpdateOutPut(Resources.l_InstallingVSC__);
            RetryHelper.Execute(InstallVCPlusPlus);

            _log.WriteToFileThreadSafe("006: GetPcVersion: start");
            UpdateProgressAction(35);

            // InstallPcClient returns only RestartRequired or Failed, so the branch below always
            // runs after a successful extraction.
            InstallResult result = InstallPcClient(version);

            if (result == InstallResult.Failed)
            {
                _log.WriteToFileThreadSafe("Installation failed");
                return result;
            }

            UpdateProgressAction(65);

            if (result == InstallResult.Succeeded || result == InstallResult.RestartRequired)
            {
                CreateShortcuts();
                UpdateProgressAction(85);
                CopySelfToProgramData();
                UpdateProgressAction(95);
                // The language is saved after extraction, so the client configuration reflects the
                // culture this installer ran in.
                SetLanguage();
            }

            _log.WriteToFileThreadSafe("Finished installing");
            if (_isSilent)
            {
                _log.WriteToFileThreadSafe("Installation was silent. Starting pc client and closing");
                StartPcClient();
                SendClose.Invoke(1);
            }

            return result;
        }

        private void ExtractOemImages()
        {
            // Each embedded image is written into the skinning folder under a plain file name. The
            // shortcut icon and the DisplayIcon registry value use programIcon.ico from there.
            ExtractEmbeddedResource(_skinningFolder, "Installer.ClientGraphic.about page.bmp", "about page.bmp");
            ExtractEmbeddedResource(_skinningFolder, "Installer.ClientGraphic.programIcon.ico", "programIcon.ico");
            ExtractEmbeddedResource(_skinningFolder, "Installer.ClientGraphic.root.png", "root.png");
            ExtractEmbeddedResource(_skinningFolder, "Installer.ClientGraphic.Logo.png", "Logo.png");
        }


        private void SetLanguage()
        {
            _configManager.Configuration.OverwriteLanguage = Resources.Culture.Name;
            _configManager.SaveClientPcConfigFile();
        }

        /// <summary>
        /// Detects the older per-user install in LocalAppData. Both the folder and more than 40
        /// entries are required, so a nearly empty leftover folder is not treated as an install.
        /// </summary>
        private bool CheckIfOldInstalled()
        {
            string localAppFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            //limited no. of folder because new ui installer
            string extractingPath = Path.Combine(localAppFolder, "IxreVexV2");
            return Directory.Exists(extractingPath) && Directory.GetFileSystemEntries(extractingPath).Length > 40;
        }
        #endregion


        #region Uninstallation

        public void StartUninstallation(bool fromAbort)
        {
            // Runs on its own long-running task. fromAbort is captured so the view sequence can
            // tell a user uninstall from a rollback.
            new Task(() => { Uninstall(fromAbort); }, TaskCreationOptions.LongRunning).Start();
        }

        /// <summary>
        /// Order matters. Processes are killed before files are deleted, and the explorer
        /// extensions are removed before DeleteApplicationFiles, because that step runs
        /// Installer.exe from the folder being deleted.
        /// </summary>
        private void Uninstall(bool fromAbort)
        {
            _log.WriteToFileThreadSafe("StartUninstallation");
            if (!fromAbort)
            {
                DisplayView(InstallationView.Uninstallation);
            }

            EndPcClient(OldExecutableName);
            EndPcClient(NewExecutableName);

            _regHelper.RemoveAutomaticallyStart(null);
            RemoveShortcuts();
            UnregisterUninstall();
            DeleteGeneratedFiles();
            UninstallExplorerExtensions();
            WriteTolog("Deleting application files");
            // With true the install folder is not recreated, unlike the cleanup during
            // installation.
            DeleteApplicationFiles(true);
            WriteTolog("Deleting credentials");
            DeleteCredentials();


            WriteTolog("Displaying the finish view");
            // A rollback from AbortInstallation skips the uninstall views and ends on Failed, so
            // the user sees the install as failed rather than uninstalled.
            if (!fromAbort)
            {
                DisplayView(InstallationView.UninstallationDone);
            }
            else
            {
                DisplayView(InstallationView.Failed);
            }
            // Set last, after every step, so a caller polling this flag sees it only once all
            // removals were attempted.
            UninstallationDone = true;
            WriteTolog("Done uninstalling");
        }

        private void DeleteCredentials()
        {
            try
            {
                RetryHelper.Execute(() =>
                {
                    new WindowsCredentialManagerHelper().DeleteCredentials("IxreVex");
                });
            }
            catch (Exception e)
            {
                WriteTolog("Could not delete credentials from Windows Credential Manager");
                WriteTolog(e.Message);
            }
        }

        /// <summary>
        /// Deletes the cache folder on the configured data drive, then per-user data folders. A
        /// failure on the cache folder is logged and does not stop the per-user pass.
        /// </summary>
        private void DeleteGeneratedFiles()
        {
            var rfFolderPath = Path.Combine(_configManager.Configuration.DataDrive, "IxreVex");
            try
            {
                if (Directory.Exists(rfFolderPath))
                {
                    Directory.Delete(rfFolderPath, true);
                }
            }
            catch (Exception e)
            {
                _log.WriteToFileThreadSafe($"Could not delete cache at {rfFolderPath}");
                _log.WriteToFileThreadSafe(e.Message);
            }

            DeleteAllRfUserDatas();
        }

        /// <summary>
        /// Walks every subfolder of C:\Users, including system profiles, and deletes the
        /// AppData\Local data folder where one exists. Each failure is logged and the loop
        /// continues with the next profile.
        /// </summary>
        private void DeleteAllRfUserDatas()
        {
            string[] folders = Directory.GetDirectories(@"C:\Users");
            foreach (var folder in folders)
            {
                var toDelete = Path.Combine(folder, "AppData", "Local", RfUserDataFolderName);
                _log.WriteToFileThreadSafe($"Deleting rf user data at {toDelete}");
                try
                {
                    if (Directory.Exists(toDelete))
                    {
                        Directory.Delete(toDelete, true);
                    }
                }
                catch (Exception e)
                {
                    _log.WriteToFileThreadSafe($"Could not delete rf user data at {toDelete}");
                    _log.WriteToFileThreadSafe(e.Message);
                }
            }
        }
        #endregion

        #region Re-Install

        /// <summary>
        /// Removes the older per-user install by running its own Installer.exe /U and restarting
        /// explorer, then clears autostart, shortcuts and uninstall info before deleting the
        /// folder.
        /// </summary>
        public void StartReinstall()
        {
            string localAppFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string oldPcFolderPath = Path.Combine(localAppFolder, "IxreVexV2");
            if (Directory.Exists(oldPcFolderPath))
            {
                _log.WriteToFileThreadSafe("StartReinstall: Found old installation");
                LaunchExtensionInstaller(Path.Combine(oldPcFolderPath, "Installer.exe"), "/U");
                _log.WriteToFileThreadSafe("StartReinstall: installer.exe /U done");
                RetryHelper.Execute(RestartExplorer);
                _log.WriteToFileThreadSafe("StartReinstall: Restarted explorer");
                RemoveAutoStart();
                _log.WriteToFileThreadSafe("StartReinstall: Removed autostart");
                RemoveShortcuts();
                _log.WriteToFileThreadSafe("StartReinstall: Removed shortcuts");
                UnregisterUninstall();
                _log.WriteToFileThreadSafe("StartReinstall: Removed uninstall info from registry");
                _log.WriteToFileThreadSafe($"Deleting {oldPcFolderPath}");
                try
                {
                    Directory.Delete(oldPcFolderPath, true);
                    _log.WriteToFileThreadSafe($"Deleted {oldPcFolderPath}");
                }
                catch (Exception e)
                {
                    _log.WriteToFileThreadSafe($"Could not delete old installation because {e.Message}");
                    _log.WriteToFileThreadSafe(e.StackTrace);
                    // A failed delete stops the run only if the leftover folder still has more
                    // than 40 entries. A partly deleted folder with 40 or fewer entries lets the
                    // restart go ahead.
                    if (CheckIfOldInstalled())
                    {
                        DisplayView(InstallationView.Failed);
                        return;
                    }
                }
            }

            _log.WriteToFileThreadSafe("StartReinstall: Restarting with /Q");
            // Restarts this executable with only /Q, so the new process takes the normal install
            // path in quiet mode.
            Restart("/Q");
        }

        private void Restart(string arg)
        {
            try
            {
                RetryHelper.Execute(() =>
                {
                    // Launches a new instance of this same executable with the given arguments,
                    // then tells the UI to close this one.
                    LaunchHelper.CancelCheckLaunch(new ProcessStartInfo(Assembly.GetExecutingAssembly().Location, arg));
                    SendClose(1);
                });
            }
            catch (Exception e)
            {
                _log.WriteToFileThreadSafe($"Could not restart with {arg}");
                _log.WriteToFileThreadSafe(e.Message);
            }
        }

        private void RestartExplorer()
        {
            new ExplorerHelper().RestartExplorer();
        }

        #endregion

        #region System Registration
        private void CopySelfToProgramData()
        {
            // Overwrites any earlier copy, so the uninstall entry always points at the newest
            // installer.
            File.Copy(_exePath, _destinationPathForSelf, true);
        }

        private void AddVersionToUninstall()
        {
            UpdateOutPut(Resources.l_AddingUninstallerRegKeys);
            try
            {
                Version ver = new Version(GetPcVersion());
                RegisterUninstallInfo("DisplayVersion", ver.ToString());
                RegisterUninstallInfo("VersionMajor", ver.Major);
                RegisterUninstallInfo("VersionMinor", ver.Minor);
                RegisterUninstallInfo("VersionBuild", ver.Build);
                RegisterUninstallInfo("VersionRevision", ver.Revision);
            }
            catch (Exception e)
            {
                _log.WriteToFileThreadSafe("Exception when setting version in uninstall info");
                _log.WriteToFileThreadSafe(e.Message);
            }
        }

        /// <summary>
        /// Clears uninstall info for both values of the helper's flag. RegisterUninstallInfo writes
        /// only the true variant.
        /// </summary>
        private void UnregisterUninstall()
        {
            _log.WriteToFileThreadSafe("Unregistering uninstall info");
            _regHelper.UnregisterUninstallInfo(true);
            _regHelper.UnregisterUninstallInfo(false);
        }

        private void RegisterUninstall()
        {
            _log.WriteToFileThreadSafe("008: RegisterUninstall: start");
            AddVersionToUninstall();
            RegisterUninstallInfo("DisplayName", ApplicationName);
            // Both uninstall commands start the ProgramData copy with /U. The quiet variant adds
            // /S.
            RegisterUninstallInfo("UninstallString", $"{_destinationPathForSelf} /U");
            RegisterUninstallInfo("QuietUninstallString", $"{_destinationPathForSelf} /U /S");
            RegisterUninstallInfo("InstallLocation", _pcExtractingDir);
            string icoPath = Path.Combine(_skinningFolder, "programIcon.ico");
            RegisterUninstallInfo("DisplayIcon", icoPath);
            RegisterUninstallInfo("Publisher", _installerInfo.CompanyName);
            RegisterUninstallInfo("HelpLink", _installerInfo.AboutUrl);
            RegisterUninstallInfo("URLUpdateInfo", _installerInfo.AboutUrl);
            RegisterUninstallInfo("URLInfoAbout", _installerInfo.AboutUrl);
            // NoModify and NoRepair set to 1 hide the modify and repair options in the uninstall
            // list.
            RegisterUninstallInfo("NoModify", 1);
            RegisterUninstallInfo("NoRepair", 1);
            _log.WriteToFileThreadSafe("011: RegisterUninstall: end");
        }

        private void RegisterUninstallInfo(string name, Object value)
        {
            _regHelper.RegisterUninstallInfo(name, value, true);
        }
        #endregion


        private void DownLoadDotNet()
        {
            // The default proxy uses the logged-on user's credentials, so downloads work behind an
            // authenticating proxy.
            WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
            UpdateOutPut(Resources.l_DownloadingDotNetFramework);
            _log.WriteToFileThreadSafe($"003: Starting DownLoadDotNet  {DotNetExecutable}");

            try
            {
                DownloadFile("https://go.microsoft.com/fwlink/?LinkId=863265", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DotNetExecutable));
                _log.WriteToFileThreadSafe($"004: Finished downloading dot net  {DotNetExecutable}");
            }
            catch (WebException e)
            {
                _log.WriteToFileThreadSafe($"005: DownLoadDotNet:  threw WebException: {e}");
                SendClose.Invoke(1);
            }
        }

        private void InstallVCPlusPlus()
        {
            // An installed runtime at or above the minimum version skips both the download and the
            // install.
            if (VCPlusPlusInstalled())
            {
                return;
            }
            UpdateProgressAction(0);
            WriteTolog("Downloading VC++ x64");
            DownloadVCPPVersion("x64");
            WriteTolog("Installing VC++ x64");
            InstallVCPPVersion("x64");
            WriteTolog("Installed VC++ x64");
        }

        /// <summary>
        /// The redistributable is saved into the FirstTime folder, where InstallVCPPVersion expects
        /// it under the same file name.
        /// </summary>
        private void DownloadVCPPVersion(string architecture)
        {
            string fileName = $"vc_redist.{architecture}.exe";
            string destinationPath = Path.Combine(_firstTimeFolder, fileName);
            WriteTolog("Starting Download VC++  " + destinationPath);
            string downloadLink = $"https://updates.example/PcClient/VCRedistributable/{fileName}";
            DownloadFile(downloadLink, destinationPath);
        }

        private bool VCPlusPlusInstalled()
        {

            // System.Version compares one field at a time. Registry value "v14.30.1" becomes
            // 14.30.1, and 30 > 25 makes it newer. "14.25.28508" has an undefined revision (-1),
            // so it counts as older than 14.25.28508.3.
            var minimumVersion = new Version("14.25.28508.03");
            var installedVersion = GetInstalledVCVersionFromRegistry();
            if (installedVersion != null && installedVersion >= minimumVersion)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Path of a redistributable bundled next to the installer, in a VCRedistributable
        /// subfolder of the application base directory.
        /// </summary>
        private string GetVCRedistributablePath()
        {
            var fileName = "vc_redist.x64.exe";
            var dir = "VCRedistributable";
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir, fileName);
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing or its FileVersion is absent
        /// or cannot be parsed as a Version.
        /// </summary>
        private Version GetFileVersion(string filePath)
        {
            try
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(filePath);
                return new Version(versionInfo.FileVersion);
            }
            catch (Exception)
            {
                //file not found or unable to parse the version.
                return null;
            }
        }

        private Version GetVersionOfPackagedInstallation()
        {
            var vcRedistFullPath = GetVCRedistributablePath();
            if (File.Exists(vcRedistFullPath) == false)
            {
                return null;
            }
            return GetFileVersion(vcRedistFullPath);
        }

        /// <summary>
        /// Returns null when the key or its Version value is missing, or when the text, with any
        /// leading 'v' removed, cannot be parsed.
        /// </summary>
        private Version GetInstalledVCVersionFromRegistry()
        {
            //Registry key for x64 : SOFTWARE\WOW6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x64.
            //Key value is Version
            var subKey = @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";
            var keyValue = "Version";
            // Registry.LocalMachine.OpenSubKey returns null for a missing key. The using block
            // also disposes the key on every return path.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                if (key == null)
                {
                    return null;
                }

                object value = key.GetValue(keyValue);
                if (value == null)
                {
                    return null;
                }
                Version myVersion;
                return Version.TryParse(value.ToString()?.TrimStart('v'), out myVersion) ? myVersion : null;
            }
        }


        /// <summary>
        /// Waits for the redistributable to exit before deleting it. The exit code is not read, and
        /// the installer file is removed whatever the result.
        /// </summary>
        private void InstallVCPPVersion(string architecture)
        {
            string filePath = Path.Combine(_firstTimeFolder, $"vc_redist.{architecture}.exe");
            ProcessStartInfo processStart = new ProcessStartInfo(filePath);
            processStart.Arguments = "/install /passive /norestart";
            Process.Start(processStart)?.WaitForExit();
            WriteTolog($"Installed VC++ {architecture}");

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            WriteTolog($"Deleted VC++ {architecture} installer");
        }

        /// <summary>
        /// Runs the downloaded .NET setup hidden and waits for it to exit. A registry check
        /// afterwards decides between continuing and asking for a reboot.
        /// </summary>
        private void InstallDotNet()
        {
            UpdateProgressAction(0);
            ProcessStartInfo proc = new ProcessStartInfo();
            proc.CreateNoWindow = true;
            proc.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DotNetExecutable);
            proc.WindowStyle = ProcessWindowStyle.Hidden;
            proc.Arguments = "/passive /norestart";
            try
            {
                using (Process process = Process.Start(proc))
                {
                    _log.WriteToFileThreadSafe("Starting Installation of .net 4.7.2");
                    process?.WaitForExit();
                    if (_regHelper.DotNetIsInstalled())
                    {
                        _log.WriteToFileThreadSafe(".net 4.7.2 installation done, no restart needed");
                    }
                    else
                    {
                        _log.WriteToFileThreadSafe("DotNetInstallationRequired after installed. Prompting for restart");
                        // This is required if dot net was just installed.
                        PromptRestart();
                    }
                }
            }
            catch (Exception e)
            {
                _log.WriteToFileThreadSafe("Installing .net 4.7.2 failed" + e.GetBaseException());
                SendClose(1);
                // On failure the UI is told to close first. The rollback then runs synchronously
                // on this task through Uninstall(true).
                AbortInstallation();
            }
        }

        /// <summary>
        /// Yes registers a one-time autostart and reboots. None, No and Cancel all go to
        /// CancelInstallation, which returns here when the user does not confirm, so the prompt
        /// repeats until a choice sticks.
        /// </summary>
        private void PromptRestart()
        {
            MessageBoxResult result = MessageBox.Show(
                "Windows must restart before installation can continue. Would you like to restart now?",
                "Installer", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.None:
                    CancelInstallation();
                    break;
                case MessageBoxResult.Cancel:
                    CancelInstallation();
                    break;
                case MessageBoxResult.Yes:
                    SetAutoStart();
                    RetryHelper.Execute(RestartPc);
                    break;
                case MessageBoxResult.No:
                    CancelInstallation();
                    break;
                case MessageBoxResult.OK:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void RestartPc()
        {
            // shutdown.exe with -r -t 0 restarts the machine at once. SetAutoStart runs before
            // this, so the installer comes back after the reboot.
            Process.Start(new ProcessStartInfo("shutdown.exe", "-r -t 0") { CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden });
            SendClose(1);
        }

        private void SetAutoStart()
        {
            _regHelper.AddOrUpdateAutomaticallyStartOneTime(Assembly.GetExecutingAssembly().Location, InstallerStartupKey);
        }

        /// <summary>
        /// Removes the one-time installer key and two regular autostart names. Uninstall removes
        /// all regular autostart entries through a null name instead.
        /// </summary>
        private void RemoveAutoStart()
        {
            _regHelper.RemoveAutomaticallyStartOneTime(InstallerStartupKey);
            _regHelper.RemoveAutomaticallyStart(UninstallerStartupKey);
            _regHelper.RemoveAutomaticallyStart("IxrevexV2");
        }
        private void CancelInstallation()
        {
            if (MessageBox.Show("Are you sure you want to cancel installation?", "Installer", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SendClose(1);
            }
            else
            {
                PromptRestart();
            }
        }
        public void WriteTolog(string message)
        {
            _log.WriteToFileThreadSafe(message);
        }

        private String GetPcVersion()
        {
            try
            {
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
            }
            catch (Exception e)
            {
                _log.WriteToFileThreadSafe("006.5: Error getting defaultWebProxy.Credentials " + e);
                MessageBox.Show($"{e}");
            }

            // A non-default skinning label overrides the embedded info file's update name. An
            // empty name makes the request use the root Version.info; a name such as "abc" uses
            // install/abc/Version.info.
            SkinningLabels labels = new SkinningManager(null).LoadSkinningLabels();
            string updateName = labels.IsDefault ? _installerInfo.UpdateName : labels.UpdateName;

            using WebClient client = new WebClient();
            string versionPath = String.IsNullOrEmpty(updateName) ? "https://updates.example/PcClient/Version.info" : $"https://updates.example/PcClient/install/{updateName}/Version.info";
            string version = string.Empty;
            _log.WriteToFileThreadSafe($"007: GetPcVersion: {versionPath}");
            try
            {
                using (StreamReader reader = new StreamReader(client.OpenRead(versionPath)))
                {
                    version = reader.ReadToEnd();
                }
            }
            catch (WebException wex)
            {
                _log.WriteToFileThreadSafe($"008: GetPcVersion: {versionPath} threw an WebException{wex}");
                SendClose.Invoke(1);
            }
            catch (Exception ex)
            {
                _log.WriteToFileThreadSafe($"009: GetPcVersion: {versionPath} threw an exception{ex}");
                SendClose.Invoke(1);
            }

            _log.WriteToFileThreadSafe($"010: GetPcVersion: Deserialize: {version}");
            return ExtractVersionNumber(version);
        }

        private static string ExtractVersionNumber(string versionString)
        {
            // The text is turned into bytes with Encoding.Default, then read as JSON into
            // VersionInfo. Only VersionNumber is returned.
            using (MemoryStream ms = new MemoryStream(Encoding.Default.GetBytes(versionString)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(VersionInfo));
                VersionInfo versionInfo = (VersionInfo)serializer.ReadObject(ms);
                return versionInfo.VersionNumber;
            }
        }

        /// <summary>
        /// The cached zip is copied to Update.zip inside the install folder and extracted there. On
        /// success the images, skinning ini, uninstall registry values and explorer extensions
        /// follow, in that order.
        /// </summary>
        private InstallResult InstallPcClient(String version)
        {
            string localTempZip = Path.Combine(Paths.TempPath, version + ".zip");
            string localUpdatePath = Path.Combine(_pcExtractingDir, "Update.zip");
            try
            {
                if (File.Exists(localTempZip))
                {
                    File.Copy(localTempZip, localUpdatePath, true);
                }
                WriteTolog("Version zip copied from temp");
                if (ExtractFiles(localUpdatePath) == true)
                {
                    ExtractOemImages();
                    CreateInitialOemIni();
                    RegisterUninstall();
                    InstallExplorerExtensions();
                    // Success is always reported as RestartRequired, whatever
                    // InstallExplorerExtensions returned.
                    return InstallResult.RestartRequired;
                }
                if (IsQuiet)
                {
                    SendClose.Invoke(1);
                }
            }
            catch (Exception e)
            {
                _log.WriteToFileThreadSafe("Exception" +e);
            }

            return InstallResult.Failed;
        }

        private void CreateInitialOemIni()
        {
            // The skinning ini is built from the embedded installer info and written into the
            // skinning folder under SkinningManager.OemIniFileName.
            RetryHelper.Execute(() =>
            {
                string skinningFilePath = Path.Combine(_skinningFolder, SkinningManager.OemIniFileName);
                SkinningGenerator.GenerateOemIni(_installerInfo, skinningFilePath, false);
            });
        }

        /// <summary>
        /// Downloads the two client executables from the update name's EntryPoints folder into the
        /// install folder. This runs after unzipping, so these downloads replace any copies from
        /// the zip.
        /// </summary>
        private void DownloadEntryPoints()
        {
            var requestLink = $"https://updates.example/PcClient/install/{ _installerInfo.UpdateName }/EntryPoints/";
            WriteTolog($"Downloading entry points from {requestLink}");
            DownloadFile(requestLink+"BRIVABEX.ClientPC.exe", Path.Combine(_pcExtractingDir, "BRIVABEX.ClientPC.exe"));
            DownloadFile(requestLink + "RfClientPCV2.exe", Path.Combine(_pcExtractingDir, "RfClientPCV2.exe"));
        }
        /// <summary>
        /// Every entry is extracted, overwriting existing files. One failed entry is logged and
        /// rethrown, which fails the whole extraction and triggers AbortInstallation. A missing zip
        /// returns false without aborting.
        /// </summary>
        private bool ExtractFiles(string localfile)
        {
            if (File.Exists(localfile))
            {
                _log.WriteToFileThreadSafe("Starting extracting files to " + _pcExtractingDir);
                UpdateOutPut(Resources.l_StartingExtractingFiles);
                try
                {
                    RetryHelper.Execute(() =>
                    {
                        using (ZipFile zip = ZipFile.Read(localfile))
                        {
                            foreach (ZipEntry e in zip)
                            {
                                try
                                {
                                    RetryHelper.Execute(() =>
                                    {
                                        e.Extract(_pcExtractingDir, ExtractExistingFileAction.OverwriteSilently);
                                    });
                                }
                                catch (Exception ex)
                                {
                                    _log.WriteToFileThreadSafe($"Could not extract {e.FileName} because: {ex.Message}");
                                    throw;
                                }
                            }
                        }
                    });
                    // Runs only after every entry has been extracted. A download failure here is
                    // caught below like an extraction failure.
                    DownloadEntryPoints();
                    return true;
                }
                catch (Exception e)
                {
                    _log.WriteToFileThreadSafe("Extracting files failed" + e);
                    AbortInstallation();
                    if (IsQuiet)
                    {
                        MessageBox.Show("Extracting files failed " + Environment.NewLine + e.Message);
                    }
                }
            }
            _log.WriteToFileThreadSafe("Local Zip not found");
            return false;
        }




        /// <summary>
        /// Runs the component installer shipped in the extracted files. The result is true only for
        /// exit code 123.
        /// </summary>
        private bool InstallExplorerExtensions()
        {
            UpdateOutPut(Resources.l_InstallingComponents);
            _log.WriteToFileThreadSafe("Installing components");
            string installerPath = Path.Combine(_pcExtractingDir, "Installer.exe");
            int exitCode = LaunchExtensionInstaller(installerPath);
            _log.WriteToFileThreadSafe($"Result code from extension installer: {exitCode}");
            return exitCode == 123;
        }

        /// <summary>
        /// UseShellExecute is true, so the Hidden window style is applied. The method blocks until
        /// the child exits and returns its exit code through RetryHelper.Execute.
        /// </summary>
        private int LaunchExtensionInstaller(string installerPath, string args = null)
        {
            return RetryHelper.Execute(() =>
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = installerPath;
                if (!string.IsNullOrEmpty(args))
                {
                    startInfo.Arguments = args;
                }
                startInfo.UseShellExecute = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process process = new Process { StartInfo = startInfo };
                process.Start();
                process.WaitForExit();
                return process.ExitCode;
            });
        }

        private void UninstallExplorerExtensions()
        {
            UpdateOutPut(Resources.l_Uninstall);
            _log.WriteToFileThreadSafe("Uninstalling components");
            // The component installer gets the /u switch plus a log file in the same hidden log
            // directory as this installer.
            const string Arg = "/u /LOG C:\\WebInstallerLogs\\ComponentsInstallerLog.txt";
            string installerPath = Path.Combine(_pcExtractingDir, "Installer.exe");
            try
            {
                LaunchExtensionInstaller(installerPath, Arg);
            }
            catch (Exception e)
            {
                _log.WriteToFileThreadSafe($"Error launching installer.exe /u: {e.Message}");
            }
        }

        /// <summary>
        /// On failure the install is rolled back first and quiet mode closes the UI. The exception
        /// is then rethrown, so the caller's retry wrapper or catch sees it.
        /// </summary>
        private void DownloadFile(string url, string localfile)
        {
            WriteTolog("Starting download to " + localfile);
            try
            {

                var proxy = WebRequest.DefaultWebProxy;
                proxy.Credentials = CredentialCache.DefaultCredentials;
                var webClient = new WebClient() { Proxy = proxy };
                // SkipWebExceptions is static state on RetryHelper. It is set to false here so
                // RetryHelper.Execute also handles web errors during the download.
                RetryHelper.SkipWebExceptions = false;
                RetryHelper.Execute(() =>
                {
                    webClient.DownloadFile(
                        new Uri(url),
                        localfile
                    );
                });
            }
            catch (Exception e)
            {
                RetryHelper.SkipWebExceptions = true;
                WriteTolog("Downloading failed " + e);
                AbortInstallation();
                if (IsQuiet)
                {
                    MessageBox.Show("Downloading failed " + Environment.NewLine + e.Message);
                    SendClose.Invoke(1);
                }
                throw;
            }
        }

        /// <summary>
        /// Downloads the version zip to the same temp path that CheckIfAlreadyDownloaded checks.
        /// Any failure returns false, and the finally block always sets SkipWebExceptions back to
        /// true.
        /// </summary>
        private bool DownloadVersionZip(string version)
        {
            string downloadUrl = "https://updates.example/PcClient/" + version + ".zip";
            string destinationPath = Path.Combine(Paths.TempPath, version + ".zip");

            UpdateProgressAction(0);
            UpdateOutPut(Resources.l_GettingPcClient);
            WriteTolog($"--- Downloading from {downloadUrl}");

            try
            {
                var proxy = WebRequest.DefaultWebProxy;
                proxy.Credentials = CredentialCache.DefaultCredentials;
                var webClient = new WebClient() { Proxy = proxy};
                RetryHelper.SkipWebExceptions = false;
                WriteTolog("Starting download to " + destinationPath);
                RetryHelper.Execute(() =>
                {
                    webClient.DownloadFile(
                        new Uri(downloadUrl),
                        destinationPath
                    );

                    // A file that downloads but fails the size or entry check throws, so
                    // RetryHelper.Execute sees it the same way as a network error.
                    if (!IsZipFileValid(destinationPath, MinSizeInMBUpdateZip))
                    {
                        throw new Exception("The downloaded zip file is incomplete.");
                    }

                });
                return true;
            }
            catch (Exception e)
            {
                if (IsQuiet)
                {
                    MessageBox.Show("Downloading failed " + Environment.NewLine + e.Message);
                    SendClose.Invoke(1);
                }
                return false;
            }
            finally
            {
                RetryHelper.SkipWebExceptions = true;
            }
        }

        /// <summary>
        /// Size is truncated to whole MB. For example, 130.9 MB gives 130 and passes a minimum of
        /// 130, while 129.99 MB gives 129 and fails. A zero minimum skips the size check.
        /// </summary>
        private static bool IsZipFileValid(string zipFilePath, int minimumZipSize = 0)
        {
            if (File.Exists(zipFilePath) == false)
            {
                return false;
            }

            try
            {
                //Check that zip file is at least the expected minimum size
                int zipSizeInMB = (int)(new FileInfo(zipFilePath).Length / 1048576.0);
                if (minimumZipSize > 0 && zipSizeInMB < minimumZipSize)
                {
                    return false;
                }

                using (var zip = ZipFile.Read(zipFilePath))
                {
                    foreach (ZipEntry entry in zip.Entries)
                    {
                        // An entry that claims uncompressed data but has no compressed bytes marks
                        // the zip as incomplete. Any read error also returns false.
                        if (entry.UncompressedSize > 0 && entry.CompressedSize == 0)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True if either the current install (registry info plus more than 40 entries in the
        /// Program Files folder) or the older per-user install is found.
        /// </summary>
        public bool CheckIfInstalled()
        {
            bool isNewInstalled = RetryHelper.Execute(() => CheckIfNewInstalled());
            bool isOldInstalled = RetryHelper.Execute(() => CheckIfOldInstalled());
            return isNewInstalled || isOldInstalled;
        }

        private bool CheckIfNewInstalled()
        {
            try
            {
                bool uninstallInfoExists = _regHelper.UninstallInfoExists(true);
                _log.WriteToFileThreadSafe($"CheckIfNewInstalled: uninstall info exists: {uninstallInfoExists}");
                // Both the uninstall registry entry and more than 40 entries in the install folder
                // are required. An empty folder left by DeleteApplicationFiles(false) therefore
                // does not count.
                bool filesExist = Directory.Exists(_pcExtractingDir) && Directory.GetFileSystemEntries(_pcExtractingDir).Length > 40;
                _log.WriteToFileThreadSafe($"CheckIfNewInstalled: files exist: {filesExist}");
                return uninstallInfoExists && filesExist;
            }
            catch (Exception e)
            {
                _log.WriteToFileThreadSafe($"CheckIfInstalled: Error: {e.GetType()}");
                // A failure here also tells the UI to close, although the method still returns
                // false to its caller.
                SendClose.Invoke(1);
                return false;
            }
        }

        /// <summary>
        /// Reads the installer info from a JSON resource embedded in this assembly. An empty Color
        /// gets a fixed default, which BrandColor then returns.
        /// </summary>
        private InstallerInfo LoadInfoFile()
        {
            return RetryHelper.Execute(() =>
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                string resourceName = "Installer.Information.InstallationInfo.json";
                using (Stream stream = asm.GetManifestResourceStream(resourceName))
                {
                    var jsonSerializer = new DataContractJsonSerializer(typeof(InstallerInfo));
                    InstallerInfo info = (InstallerInfo)jsonSerializer.ReadObject(stream);
                    if (string.IsNullOrEmpty(info.Color))
                    {
                        info.Color = "#FA6F14";
                    }
                    return info;
                }
            });
        }

        /// <summary>
        /// Creating the FirstTime folder also creates the install folder above it. The log path is
        /// set here, so earlier log writes in the constructor use the logger's default path.
        /// </summary>
        private void SetupInstallLocation()
        {
            Directory.CreateDirectory(_firstTimeFolder);
            _log.Path = CreateLogFile();
        }

        private string CreateLogFile()
        {
            string fullpath = "";
            try
            {
                // The log directory is created hidden only when it does not exist yet. Each run
                // then adds a new file named Installer plus a timestamp down to the second.
                string directory = @"C:\WebInstallerLogs";
                if (!Directory.Exists(directory))
                {
                    DirectoryInfo di = Directory.CreateDirectory(directory);
                    di.Attributes = di.Attributes | FileAttributes.Hidden;
                }
                string filename = $"Installer{DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss")}.txt";

                fullpath = Path.Combine(directory, filename);
                File.AppendAllText(fullpath, "Logfile created");
            }
            catch (Exception e)
            {

                MessageBox.Show(e.GetBaseException() + "");
                SendClose.Invoke(1);
            }
            return fullpath;
        }

        /// <summary>
        /// The output file is created before the null check, so a missing resource name still
        /// leaves an empty file. The copy reads one byte at a time, stream.Length times.
        /// </summary>
        private void ExtractEmbeddedResource(string outputDir, string resourceLocation, string fileName)
        {
            try
            {
                RetryHelper.Execute(() =>
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceLocation))
                    {
                        using (var fileStream = new FileStream(Path.Combine(outputDir, fileName), FileMode.Create))
                        {
                            if (stream != null)
                            {
                                for (int i = 0; i < stream.Length; i++)
                                {
                                    fileStream.WriteByte((byte)stream.ReadByte());
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception e)
            {
                MessageBox.Show("ExtractEmbeddedResource failed " + Environment.NewLine + "fileName: " + fileName + Environment.NewLine + e.Message);
                SendClose.Invoke(1);
            }

        }

        /// <summary>
        /// Removes the .lnk from every profile's Desktop and per-user Start Menu subfolder, and
        /// from the common Start Menu subfolder. The Start Menu folders themselves are left in
        /// place.
        /// </summary>
        private void RemoveShortcuts()
        {
            RetryHelper.Execute(() =>
            {
                string[] folders = Directory.GetDirectories(@"C:\Users");
                foreach (var folder in folders)
                {
                    var desktop = Path.Combine(folder, "Desktop");
                    RemoveShortcut(desktop);

                    var path = Path.Combine(folder, "AppData", "Roaming", "Microsoft", "Windows", "Start Menu", "Programs", ApplicationName);
                    RemoveShortcut(path);
                }

                var commonStartMenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", ApplicationName);
                RemoveShortcut(commonStartMenu);

            });
        }

        /// <summary>
        /// Shortcuts are created only in the all-users desktop and Start Menu. Removal also looks
        /// in each profile, which covers shortcuts placed by the older per-user install.
        /// </summary>
        private void CreateShortcuts()
        {
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            CreateShortcut(desktopPath);
            var commonStartMenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", ApplicationName);
            CreateShortcut(commonStartMenu);

        }

        /// <summary>
        /// A missing shortcut is not an error. Delete failures are logged and never stop the
        /// uninstall.
        /// </summary>
        private void RemoveShortcut(string folderPath)
        {
            _log.WriteToFileThreadSafe("Removing Shortcut");
            string shortcutPath = Path.Combine(folderPath, ApplicationName + ".lnk");
            _log.WriteToFileThreadSafe("ShortCutLocation " + shortcutPath);
            try
            {
                RetryHelper.Execute(() =>
                {
                    if (File.Exists(shortcutPath))
                    {
                        File.Delete(shortcutPath);
                    }
                });
            }
            catch (Exception e)
            {
                _log.WriteToFileThreadSafe("Deleting shortcut " + e.GetBaseException());
            }
        }

        /// <summary>
        /// The target folder is created first, because the Start Menu subfolder named after the
        /// product may not exist yet.
        /// </summary>
        private void CreateShortcut(string folderPath)
        {
            _log.WriteToFileThreadSafe("Creating Shortcut");
            string shortcutPath = Path.Combine(folderPath, ApplicationName + ".lnk");

            if (Directory.Exists(Path.GetDirectoryName(shortcutPath)) == false)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(shortcutPath));
            }


            _log.WriteToFileThreadSafe("ShortCutLocation " + shortcutPath);
            try
            {
                // The Windows Script Host COM object builds the .lnk. Its target is always
                // NewExecutableName.exe in the install folder, and its icon comes from the
                // skinning folder.
                WshShell shell = new WshShellClass();
                var shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
                shortcut.Description = ApplicationName;
                shortcut.IconLocation = Path.Combine(_skinningFolder, "programIcon.ico");
                string executable = GetTheExecutableToLaunch();
                shortcut.TargetPath = Path.Combine(_pcExtractingDir, executable + ".exe");
                RetryHelper.Execute(() =>
                {
                    shortcut.Save();
                });
            }
            catch (Exception e)
            {
                _log.WriteToFileThreadSafe("Creating shortcut " + e.GetBaseException());
            }
        }

        private static string GetTheExecutableToLaunch()
        {
            return NewExecutableName;
        }

        /// <summary>
        /// Kills every process with this name and waits for each to exit, so file operations that
        /// follow do not hit locked executables.
        /// </summary>
        public void EndPcClient(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (Process process in processes)
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Does nothing if the executable is missing, for example after a failed extraction.
        /// </summary>
        public void StartPcClient()
        {
            RetryHelper.Execute(() =>
            {
                //all user can run IxreVex 
                string programToLaunch = GetTheExecutableToLaunch();
                string start = Path.Combine(_pcExtractingDir, programToLaunch + ".exe");
                if (File.Exists(start))
                {
                    //Starts explorer as target user, instead of admin.
                    Process.Start("explorer.exe", start);
                }
            });
        }

        /// <summary>
        /// Creates a one-time scheduled task set an hour ahead, runs it at once, then deletes it.
        /// For example, 14:30 gives "15:30"; at 23:30 the sum exceeds a day and hh gives "00:30".
        /// </summary>
        private void LaunchWithTaskScheduler()
        {
            string programToLaunch = GetTheExecutableToLaunch();
            string start = Path.Combine(_pcExtractingDir, programToLaunch + ".exe");
            string taskName = "LaunchPcClient";
            string time = (DateTime.Now.TimeOfDay + new TimeSpan(1, 0, 0)).ToString(@"hh\:mm");
            ProcessStartInfo procInfoCreate = new ProcessStartInfo("schtasks")
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = $"/create /sc ONCE /tn {taskName} /tr \"{start}\" /st {time} /F"
            };
            Process.Start(procInfoCreate)?.WaitForExit();
            _log.WriteToFileThreadSafe("Created launch task");
            // The same ProcessStartInfo is reused, with only Arguments changed for each schtasks
            // call.
            procInfoCreate.Arguments = $"/run /tn {taskName}";
            Process.Start(procInfoCreate)?.WaitForExit();
            _log.WriteToFileThreadSafe("Ran launch task");
            procInfoCreate.Arguments = $"/delete /tn {taskName} /f";
            Process.Start(procInfoCreate)?.WaitForExit();
            _log.WriteToFileThreadSafe("Deleted launch task");
        }
        /// <summary>
        /// Rolls back through the full uninstall with fromAbort set, which ends on the Failed view
        /// and leaves no files, registry entries or shortcuts behind.
        /// </summary>
        private void AbortInstallation()
        {
            Uninstall(true);
        }
    }
}
