/*
 * Deletes stored Windows credentials by target-name prefix: CredEnumerateW returns a count and a
 * buffer of pointers to CREDENTIAL records, each record's target name and type are passed to
 * CredDeleteW, and the buffer is released with CredFree.
 */
namespace Common
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Windows' Credential Manager, through advapi32.
    /// </summary>
    public class WindowsCredentialManagerHelper
    {
        private const int ErrorNotFound = 1168;

        /// <summary>
        /// Deletes every credential whose target starts with the prefix.
        /// </summary>
        public void DeleteCredentials(string prefix)
        {
            // The trailing * makes the filter match every target that begins with the prefix.
            if (!CredEnumerate(prefix + "*", 0, out int count, out IntPtr credentials))
            {
                int error = Marshal.GetLastWin32Error();
                // No match is reported as ErrorNotFound and means there is nothing to delete.
                if (error == ErrorNotFound)
                {
                    return;
                }
                throw new Win32Exception(error);
            }
            try
            {
                for (int i = 0; i < count; i++)
                {
                    // The buffer is an array of pointers, so entry i lies i * IntPtr.Size bytes
                    // in.
                    var credential = Marshal.PtrToStructure<CredentialHeader>(Marshal.ReadIntPtr(credentials, i * IntPtr.Size));
                    if (!CredDelete(credential.TargetName, credential.Type, 0))
                    {
                        // A failed delete stops the loop; credentials after it stay, and finally
                        // still frees the buffer.
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                CredFree(credentials);
            }
        }

        /// <summary>
        /// The first members of CREDENTIAL; the rest is not read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CredentialHeader
        {
            public int Flags;
            public int Type;
            public string TargetName;
        }

        /// <summary>
        /// SetLastError keeps the error code for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CredEnumerateW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredEnumerate(string filter, int flags, out int count, out IntPtr credentials);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string target, int type, int flags);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(IntPtr buffer);
    }
}
