// Stands in for the game backend's time service (rest/currenttime): the server's clock, signed with its key.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

public static partial class GameServer
{
    static readonly RSA timeKey = RSA.Create(1024);

    // The public key (RSA XML) that the server's signed answers verify with.
    public static string TimeKey
    {
        get { return timeKey.ToXmlString(false); }
    }

    // The server's time in seconds since 1970 (as text) and its RSA-SHA1 signature, as Signature.LegacyVerify reads them.
    static Dictionary<string, object> ServerTime()
    {
        string time = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
        string signature = Convert.ToBase64String(timeKey.SignData(Encoding.UTF8.GetBytes(time), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
        return new Dictionary<string, object> { { "time", time }, { "signature", signature } };
    }
}
