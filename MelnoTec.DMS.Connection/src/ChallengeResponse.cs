/*
 * Plain data holders pairing a key identifier with public-key text or with response bytes.
 */
namespace MelnoTec.DMS.Connection
{
    public class ChallengeResponseKey
    {
        public string KeyId { get; set; }
        public string PublicKey { get; set; }
    }

    public class ChallengeResponse
    {
        public string KeyId { get; set; }
        public byte[] Response { get; set; }
    }
}
