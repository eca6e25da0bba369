using System.Security.Cryptography;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Device-bound challenge-response crypto; every operation is keyed by ident.
    /// </summary>
    public interface IChallengeResponseCrypto
    {
        /// <summary>
        /// key generation
        /// </summary>
        ChallengeResponseKey GenerateChallengeResponseKey(string ident);

        /// <summary>
        /// response generation
        /// </summary>
        ChallengeResponse GenerateChallengeResponse(string ident, byte[] challenge);

        /// <summary>
        /// drop key
        /// </summary>
        string DropChallengeResponseKey(string ident);

        /// <summary>
        /// device name generation
        /// </summary>
        string GenerateDeviceId(string ident);


    }
}
