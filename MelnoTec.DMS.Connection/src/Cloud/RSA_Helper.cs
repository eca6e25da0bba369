/*
 * Checks server-supplied text against a Base64 signature using a fixed RSA public key held as an
 * XML key string. The text is UTF-8 encoded and hashed with SHA-512. The hash is then verified as
 * a PKCS#1 signature. Decoding and key-loading failures are logged and give false instead of
 * throwing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace MelnoTec.DMS.Connection.Cloud
{
    class RSA_Helper
    {
        const string public_key = "<RSAKeyValue><Modulus>rIzi6komz3TyctFiQzoxlXCM6BBexxRrZSBdB0Q0aLTRdcAx7I3rrgbTpHrdeKVW3bMgfJvqHjHt2E0jQVeFjuK+o7QJxWYjR4AF78YT67yMpLtKPFJp5nly3TGQ3uah2sl27nALVP2I6pT0PWLYRj7MQMUlYzRz5i1JlEUG1OFrAlUGEbWzVhUxUdR8rHew9NG5LXhciPkRGK1nx0qzsAvLY5MM5lpuZVUtheeH3CaD+30rLnGj3TBQ6GoxfYdzQYys0c2gZ2uGbq/SR9k8dT470w/+RA6nRnR0xXJZJQ0+BZi5MlDEpSAkoV6t7tQVnztJa+1Koamq9Z8BhPbHPQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// The array is joined with no separator, so ["a","b"] and ["ab"] produce the same hash and
        /// accept the same signature. An empty array checks the empty string.
        /// </summary>
        public static bool CheckSignature(string[] text, string signature )
        {
            return CheckSignature(string.Join("", text), signature);
        }

        /// <summary>
        /// A null signature makes FromBase64String throw ArgumentNullException, and text that is
        /// not Base64 throws FormatException. Both are caught, logged and returned as false. The
        /// key is loaded on each call. The hash algorithm passed to the deformatter must match the
        /// SHA-512 used above, or verification fails.
        /// </summary>
        public static bool CheckSignature(string text, string signature)
        {
            var sha256 = System.Security.Cryptography.SHA512.Create();
            byte[] textData = Encoding.UTF8.GetBytes(text);
            byte[] originalHash = sha256.ComputeHash(textData);
            
            using (System.Security.Cryptography.RSACryptoServiceProvider rSAalg = new System.Security.Cryptography.RSACryptoServiceProvider())
            {
                byte[] signatureData;
                try
                {
                    signatureData = Convert.FromBase64String(signature);
                }
                catch (ArgumentNullException e)
                {
                    Common.Logging.WriteException(e);
                    return false;
                }
                catch (FormatException e)
                {
                    MelnoTec.Common.Logging.WriteException(e);
                    return false;
                }

                try
                {
                    rSAalg.FromXmlString(public_key);
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    Common.Logging.WriteException(ce);
                    return false;
                }

                System.Security.Cryptography.RSAPKCS1SignatureDeformatter deform =
                    new System.Security.Cryptography.RSAPKCS1SignatureDeformatter(rSAalg);
                deform.SetHashAlgorithm("SHA512");

                if (deform.VerifySignature(originalHash, signatureData))
                {
                    return true;
                }

                Common.Logging.WriteError("Can not validate Signature");
                return false;
            }
        }
    }
}
