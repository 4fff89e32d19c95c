namespace Installer.Tests
{
    using System;
    using System.IO;

    /// <summary>
    /// Gives each test a new folder under the temp folder, deleted after it.
    /// </summary>
    public abstract class TempFolderTests : IDisposable
    {
        protected readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
