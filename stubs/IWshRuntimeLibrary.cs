// Stand-in for the Windows Script Host Object Model (the COM library IWshRuntimeLibrary), which has no COM
// outside Windows; the project references the real one on Windows. Only the members the installer calls:
// Save() writes a plain file at the shortcut's path that holds its target, not a Windows shell link.
namespace IWshRuntimeLibrary
{
    using System.IO;

    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    public interface IWshShortcut
    {
        string Description { get; set; }

        string IconLocation { get; set; }

        string TargetPath { get; set; }

        void Save();
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _fullName;

        public WshShortcut(string fullName)
        {
            _fullName = fullName;
        }

        public string Description { get; set; }

        public string IconLocation { get; set; }

        public string TargetPath { get; set; }

        public void Save()
        {
            File.WriteAllText(_fullName, TargetPath);
        }
    }
}
