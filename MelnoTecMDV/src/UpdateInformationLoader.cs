/*
 * Fetches update information from a web endpoint and reports whether the response carries a valid
 * RSA signature. LoadUpdateInformation posts a JSON body, reads the response text and the
 * X-Signature header, and passes both to verify_Signature. verify_Signature checks them against a
 * public key that load_PublicKey reads from an embedded resource. A failed or missing signature
 * does not stop the call: the body is still returned, with isTrustedSignature false.
 */
using MelnoTec.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace TorroNix
{
    internal static class UpdateInformationLoader
    {
        /// <summary>
        /// A single client is shared by all calls.
        /// </summary>
        private static readonly System.Net.Http.HttpClient _client = new();

        public static string LoadUpdateInformation(string url, string id, string version, string language, Dictionary<string, object> param, out bool isTrustedSignature)
        {
            isTrustedSignature = false;
            // The async work runs on the thread pool and .Result blocks the caller until it
            // finishes; a failed request surfaces as an AggregateException.
            var result = Task.Run(async () =>
            {
                string info = null;
                bool b = false;

                HttpRequestMessage req = new(HttpMethod.Post, url);
                // Copies param and then sets productId, productVersion and language, so these
                // three replace same-named entries from param; a null param sends only these
                // three.
                string s = JsonSerializer.Serialize(new Dictionary<string, object>(param ?? new Dictionary<string, object>())
                {
                    ["productId"] = id,
                    ["productVersion"] = version,
                    ["language"] = language.ToLower(),
                });
                req.Content = new StringContent(s, System.Text.Encoding.UTF8, "application/json");
                string sig = null;
                using (HttpResponseMessage resp = await _client.SendAsync(req))
                {
                    using (System.IO.Stream strm = await resp.Content.ReadAsStreamAsync())
                    {
                        // Only the first X-Signature value is used; without the header, sig stays
                        // null and verification fails.
                        if (resp.Headers.TryGetValues("X-Signature", out var v))
                        {
                            sig = v.FirstOrDefault();
                        }

                        info = new System.IO.StreamReader(strm, System.Text.Encoding.UTF8).ReadToEnd();

                        strm.Close();
                    }
                }

                // Any verification exception, including a non-matching signature, is logged and
                // turns into an untrusted result instead of failing the load.
                try
                {
                    b = verify_Signature(info, sig);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    b = false;
                }
                return (info, b);
            }).Result;
            isTrustedSignature = result.Item2;
            return result.Item1;
        }

        /// <summary>
        /// Returns the PEM text of the first embedded resource whose name contains the given
        /// fragment; if no such resource exists, it throws, and that exception reaches the catch in
        /// LoadUpdateInformation.
        /// </summary>
        private static string load_PublicKey()
        {
            var ass = System.Reflection.Assembly.GetExecutingAssembly();
            // Finds the first manifest resource whose name contains MelveVo.pem.
            var resname = ass.GetManifestResourceNames().FirstOrDefault(a => a.Contains("MelveVo.pem"));
            using (var stream = ass.GetManifestResourceStream(resname))
            {
                if (stream == null)
                {
                    throw new System.IO.FileNotFoundException($"resource not found", resname);
                }

                using (var rd = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    return rd.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Verifies an RSA-PSS SHA-256 signature over the UTF-8 bytes of the body, with sig given
        /// as Base64. It returns true or throws, so a missing, blank, malformed or non-matching
        /// signature always ends in an exception.
        /// </summary>
        private static bool verify_Signature(string data, string sig)
        {
            bool res = false;

            RSAParameters param = MelnoTec.Common.PEMEncodedKey.ParseRSAKey(load_PublicKey(), true);
            using (RSACng rsa = new RSACng())
            {
                rsa.ImportParameters(param);
                byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(data);

                byte[] sigBytes = string.IsNullOrWhiteSpace(sig) ? null : Convert.FromBase64String(sig);

                res = sigBytes != null && rsa.VerifyData(dataBytes, sigBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
                if (!res)
                {
                    throw new CryptographicException("Signature verification failed");
                }
            }

            return res;
        }
    }
}
