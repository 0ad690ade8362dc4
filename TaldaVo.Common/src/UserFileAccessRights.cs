using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

// In namespace System.IO, the only namespace that all its callers in ConnectLink import.
namespace System.IO
{
    /// <summary>
    /// Whether the current user may write to a file or folder. On Windows the path's access rules
    /// are read for the user and the user's groups (a deny rule wins); on other systems, where
    /// there are no access rules, the system is asked directly.
    /// </summary>
    public class UserFileAccessRights
    {
        private const int W_OK = 2;
        private readonly string m_path;
        private readonly bool m_allowWrite;
        private readonly bool m_denyWrite;

        /// <summary>
        /// Throws when the access rules of the path cannot be read, for example when it does not
        /// exist.
        /// </summary>
        public UserFileAccessRights(string path)
        {
            m_path = path;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                m_allowWrite = access(path, W_OK) == 0;
                return;
            }

            FileSystemSecurity security = Directory.Exists(path)
                                              ? (FileSystemSecurity)Directory.GetAccessControl(path)
                                              : File.GetAccessControl(path);
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
                bool appliesToUser = rule.IdentityReference.Equals(user.User) || user.Groups.Contains(rule.IdentityReference);
                if (appliesToUser && (rule.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData)
                {
                    if (rule.AccessControlType == AccessControlType.Deny)
                    {
                        m_denyWrite = true;
                    }
                    else
                    {
                        m_allowWrite = true;
                    }
                }
            }
        }

        public bool canWrite()
        {
            return m_allowWrite && !m_denyWrite;
        }

        public override string ToString()
        {
            return string.Format("{0}: write {1} for {2}", m_path, canWrite() ? "allowed" : "denied", Environment.UserName);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int access(string path, int mode);
    }
}
