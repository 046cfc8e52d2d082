using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.Permissions;

namespace LorreNix
{
    /// <summary>
    /// Impersonates a Windows account from construction until Dispose, which reverts to the
    /// previous identity.
    /// </summary>
    class ImpersonateUser : IDisposable
    {
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_LOGON_NETWORK = 3;
        private const uint FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
        private const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        private const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        public const int LOGON32_PROVIDER_DEFAULT = 0;
        private WindowsImpersonationContext impersonationContext;

        [DllImport("advapi32.dll")]
        public static extern int LogonUserA(String lpszUserName,
            String lpszDomain,
            String lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken);
        [DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(IntPtr hToken,
            int impersonationLevel,
            ref IntPtr hNewToken);

        [DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint FormatMessage(uint dwFlags, IntPtr lpSource,
           uint dwMessageId, uint dwLanguageId, ref IntPtr lpBuffer, uint nSize,
           IntPtr pArguments);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr LocalFree(IntPtr hMem);

        public ImpersonateUser(String UserName, String Password, String Domain) 
        {
            Impersonate(UserName, Password, Domain);
        }

        /// <summary>
        /// A domain of "." makes LogonUser check the local account database.
        /// </summary>
        public ImpersonateUser(String UserName, String Password) : this(UserName, Password, ".") {}

        private void Impersonate(String userName, String password, String domain)
        {
            IntPtr tokenHandle = new IntPtr(0);
            IntPtr dupeTokenHandle = new IntPtr(0);
            try
            {
                // Reverting first makes the logon run under the process identity. If RevertToSelf
                // fails, nothing is attempted and the exception at the end of this block is raised.
                if (RevertToSelf())
                {
                    if (LogonUserA(userName, domain, password, LOGON32_LOGON_INTERACTIVE,
                            LOGON32_PROVIDER_DEFAULT, ref tokenHandle) != 0)
                    {
                        // When DuplicateToken fails, or no context comes back, the constructor
                        // throws without impersonating; the finally block still closes the handles.
                        if (DuplicateToken(tokenHandle, 2, ref dupeTokenHandle) != 0)
                        {
                            WindowsIdentity empid = new WindowsIdentity(dupeTokenHandle);
                            impersonationContext = empid.Impersonate();
                            if (impersonationContext != null)
                            {
                                CloseHandle(tokenHandle);
                                CloseHandle(dupeTokenHandle);
                                // Zeroing the handles after closing stops the finally block from
                                // closing them a second time.
                                tokenHandle = IntPtr.Zero;
                                dupeTokenHandle = IntPtr.Zero;
                                return;
                            }
                        }
                    }
                    else
                    {
                        int win32ErrorCode = Marshal.GetLastWin32Error();

                        // Get description for this error.
                        String errorString = "Unknown error";
                        if (win32ErrorCode != 0)
                        {
                            // allocate buffer to get the message
                            IntPtr lpMsgBuf = IntPtr.Zero;

                            // call FormatMessage
                            uint dwChars = FormatMessage(FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM |
                                    FORMAT_MESSAGE_IGNORE_INSERTS,
                                    IntPtr.Zero, (uint)win32ErrorCode, 0 /*Default language*/,
                                    ref lpMsgBuf, 0, IntPtr.Zero);
                            if (dwChars == 0)
                            {
                                // Handle the error
                                int le = Marshal.GetLastWin32Error();

                                // When the message text cannot be fetched, the error is still raised.
                                throw new ApplicationException(String.Format("Impersonation failed due to '{0}'.", errorString));
                            }

                            errorString = Marshal.PtrToStringAnsi(lpMsgBuf);

                            // free the buffer
                            lpMsgBuf = LocalFree(lpMsgBuf);
                        }

                        throw new ApplicationException(String.Format("Impersonation failed due to '{0}'.", errorString));
                    }
                }
                throw new ApplicationException(String.Format("Impersonation failed due to error {0}.", Marshal.GetLastWin32Error()));
            }
            finally
            {
                if (tokenHandle != IntPtr.Zero)
                {
                    CloseHandle(tokenHandle);
                }
                if (dupeTokenHandle != IntPtr.Zero)
                {
                    CloseHandle(dupeTokenHandle);
                }
            }
        }

        private void UndoImpersonate()
        {
            if (impersonationContext != null)
            {
                impersonationContext.Undo();
            }
        }



        #region Implementation of IDisposable

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    UndoImpersonate();
                }
            }
            // Set even when disposing is false, so a second Dispose call does nothing.
            disposed = true;
        }

        #endregion
    }
}
