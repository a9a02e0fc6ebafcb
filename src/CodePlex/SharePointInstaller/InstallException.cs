using System;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// A failure whose message is shown to the administrator.
    /// </summary>
    public class InstallException : Exception
    {
        public InstallException(string message)
            : base(message)
        {
        }

        public InstallException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
