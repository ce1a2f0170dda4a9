// Stand-in of the certificate-validation library: a file is Trusted only when its Authenticode
// signature verifies, still matches the file, and chains to a root in Mono's trust store
// (certmgr -add -c Trust).
using System;
using Mono.Security.Authenticode;

namespace Lenovo.CertificateValidation
{
    public enum TrustStatus
    {
        Trusted,
        Untrusted
    }

    public static class FileValidator
    {
        public static TrustStatus GetTrustStatus(string fileName)
        {
            try
            {
                AuthenticodeDeformatter deformatter = new AuthenticodeDeformatter(fileName);
                // Reason stays 0 only while the signed hash still matches the file.
                return deformatter.IsTrusted() && deformatter.Reason == 0 ? TrustStatus.Trusted : TrustStatus.Untrusted;
            }
            catch (Exception)
            {
                return TrustStatus.Untrusted;
            }
        }
    }
}
