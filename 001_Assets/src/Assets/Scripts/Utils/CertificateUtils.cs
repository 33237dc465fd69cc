using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Hooks (once) the server certificate check that HTTPS requests made through HttpWebRequest go through.
/// </summary>
public static class CertificateUtils
{
    private static bool validationHooked;

    public static void EnsureValidationHooked()
    {
        if (validationHooked)
        {
            return;
        }

        ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
        validationHooked = true;
    }

    private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == SslPolicyErrors.None;
    }
}
