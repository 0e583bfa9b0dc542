/*
 * Reads the Authenticode certificate a file is signed with through
 * X509Certificate.CreateFromSignedFile. Any exception, for example from an unsigned or unreadable
 * file, is swallowed, and GetAppCertificate returns null.
 */
using System.Security.Cryptography.X509Certificates;

namespace FocusLockUI
{
    internal class SignCheck
    {
        public static class AuthenticodeCheck
        {
            public static X509Certificate GetAppCertificate(string filename)
            {
                X509Certificate ResultAppCertificate = null;
                try
                {
                    ResultAppCertificate = X509Certificate.CreateFromSignedFile(filename);
                }
                catch
                {
                }
                return ResultAppCertificate;
            }
        }
    }
}
