/*
 * Converts DSA and RSA key parameters to PEM-style text and back. The encode methods wrap the
 * bytes built by AsnKeyBuilder in base64 lines of at most 72 characters between two marker lines.
 * The parse methods pass the text to ParsePemBlock, which uses one regex to find marker lines,
 * checks them against the expected key type, decodes the base64 between them and reports whether
 * the key is public. AsnKeyParser then reads those bytes into parameters, and its errors are
 * rethrown as an Exception with the original as inner exception.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace MelnoTec.Common
{
    /// <summary>
    /// This the core class that handles the PEM encoded keys, including import and export.
    /// </summary>
    internal static class PEMEncodedKey
    {
        /// <summary>
        /// Shared by every ParsePemBlock call: a line counts as a marker when this pattern matches
        /// its trimmed text, and its named groups are then checked there.
        /// </summary>
        private static System.Text.RegularExpressions.Regex pemHeaderRegex = new System.Text.RegularExpressions.Regex(ap.atn(56780865));

        /// <summary>
        /// The base64 is split into lines of at most 72 characters, so a 160-character string gives
        /// lines of 72, 72 and 16. Each line, the markers included, ends with the newline
        /// AppendLine adds.
        /// </summary>
        public static string EncodePublicKey(DSAParameters publicKey)
        {
            System.Text.StringBuilder base64_data = new System.Text.StringBuilder();
            base64_data.AppendLine(ap.atn(56780841));
            string base64 = Convert.ToBase64String(AsnKeyBuilder.PublicKeyToX509(publicKey).GetBytes());
            for (int i = 0; i < base64.Length; i += 72)
            {
                base64_data.AppendLine(base64.Substring(i, Math.Min(72, base64.Length - i)));
            }
            base64_data.AppendLine(ap.atn(56781253));
            return base64_data.ToString();
        }

        /// <summary>
        /// Same layout as the DSA form, with other marker lines around the RSA public key bytes.
        /// </summary>
        public static string EncodePublicKey(RSAParameters publicKey)
        {
            System.Text.StringBuilder base64_data = new System.Text.StringBuilder();
            base64_data.AppendLine(ap.atn(56781281));
            string base64 = Convert.ToBase64String(AsnKeyBuilder.PublicKeyToX509(publicKey).GetBytes());
            for (int i = 0; i < base64.Length; i += 72)
            {
                base64_data.AppendLine(base64.Substring(i, Math.Min(72, base64.Length - i)));
            }
            base64_data.AppendLine(ap.atn(56781245));
            return base64_data.ToString();
        }

        /// <summary>
        /// Same layout, with the bytes from PrivateKeyToPKCS8 and private key marker lines.
        /// </summary>
        public static string EncodePrivateKey(DSAParameters privateKey)
        {
            System.Text.StringBuilder base64_data = new System.Text.StringBuilder();
            base64_data.AppendLine(ap.atn(56781145));
            string base64 = Convert.ToBase64String(AsnKeyBuilder.PrivateKeyToPKCS8(privateKey).GetBytes());
            for (int i = 0; i < base64.Length; i += 72)
            {
                base64_data.AppendLine(base64.Substring(i, Math.Min(72, base64.Length - i)));
            }
            base64_data.AppendLine(ap.atn(56781172));
            return base64_data.ToString();
        }

        public static string EncodePrivateKey(RSAParameters privateKey)
        {
            System.Text.StringBuilder base64_data = new System.Text.StringBuilder();
            base64_data.AppendLine(ap.atn(56781075));
            string base64 = Convert.ToBase64String(AsnKeyBuilder.PrivateKeyToPKCS8(privateKey).GetBytes());
            for (int i = 0; i < base64.Length; i += 72)
            {
                base64_data.AppendLine(base64.Substring(i, Math.Min(72, base64.Length - i)));
            }
            base64_data.AppendLine(ap.atn(56781102));
            return base64_data.ToString();
        }

        /// <summary>
        /// isPublic comes from the first marker line and picks the public or private parser, and
        /// lookForKeyInfo is passed through to it. Only parser exceptions are wrapped; exceptions
        /// from ParsePemBlock pass out as thrown.
        /// </summary>
        public static RSAParameters ParseRSAKey(string key, bool lookForKeyInfo = true)
        {
            bool isPublic;
            byte[] data = ParsePemBlock(key, ap.atn(56782533), out isPublic);
            try
            {
                AsnKeyParser keyParser = new AsnKeyParser(data);
                if (isPublic)
                {
                    return keyParser.ParseRSAPublicKey(lookForKeyInfo);
                }
                else
                {
                    return keyParser.ParseRSAPrivateKey(lookForKeyInfo);
                }
            }
            catch (Exception e)
            {
                throw new Exception(ap.atn(56782591), e);
            }
        }

        /// <summary>
        /// Same flow as ParseRSAKey, with the DSA key type and parsers and no lookForKeyInfo
        /// option.
        /// </summary>
        public static DSAParameters ParseDSAKey(string key)
        {
            bool isPublic;
            byte[] data = ParsePemBlock(key, ap.atn(56782495), out isPublic);
            try
            {
                AsnKeyParser keyParser = new AsnKeyParser(data);
                if (isPublic)
                {
                    return keyParser.ParseDSAPublicKey();
                }
                else
                {
                    return keyParser.ParseDSAPrivateKey();
                }
            }
            catch (Exception e)
            {
                throw new Exception(ap.atn(56782591), e);
            }
        }

        /// <summary>
        /// Reads the text line by line: lines before the first marker are skipped, later lines are
        /// trimmed and joined as base64, and the next marker stops the scan, so any text after it
        /// is ignored. Without a second marker, all remaining lines are collected.
        /// </summary>
        private static byte[] ParsePemBlock(string pem, string keyType, out bool isPublic)
        {
            System.Text.StringBuilder base64_data = new System.Text.StringBuilder();
            bool found_begin = false;
            isPublic = false;
            // Counts from 1 for the first line so the exceptions can name the offending line.
            int line = 0;
            using (System.IO.TextReader tr = new System.IO.StringReader(pem))
            {
                string read_line;
                while ((read_line = tr.ReadLine()) != null)
                {
                    line++;
                    // Trimming keeps leading and trailing spaces out of both the regex match and
                    // the joined base64.
                    read_line = read_line.Trim();
                    var match_line = pemHeaderRegex.Match(read_line);
                    if (match_line.Success)
                    {
                        if (!found_begin)
                        {
                            // The first marker must carry the expected value in the checked group,
                            // or the block is rejected with its line number.
                            if (match_line.Groups[ap.atn(56654269)].Value != ap.atn(56782481))
                            {
                                throw new Exception(ap.atn(56782469) + line.ToString() + ap.atn(56649202));
                            }
                            else if (match_line.Groups[ap.atn(56646858)].Value != keyType && match_line.Groups[ap.atn(56646858)].Value != string.Empty)
                            {
                                // Reached only when the key type group is non-empty and differs
                                // from keyType; a marker with an empty key type is accepted by
                                // either parse method.
                                throw new Exception(ap.atn(56782504) + match_line.Groups[ap.atn(56646858)].Value + ap.atn(56782419) + line.ToString() + ap.atn(56649202));
                            }
                            else
                            {
                                // The public or private choice is taken from the first marker
                                // only; the second must agree with it.
                                isPublic = match_line.Groups[ap.atn(56782402)].Value == ap.atn(56782452);
                                found_begin = true;
                            }
                        }
                        else
                        {
                            // A later marker must carry the second expected value, name a
                            // compatible key type and match the first marker's public or private
                            // value, or parsing fails with its line number.
                            if (match_line.Groups[ap.atn(56654269)].Value != ap.atn(56782443))
                            {
                                throw new Exception(ap.atn(56782365) + line.ToString() + ap.atn(56649202));
                            }
                            else if (match_line.Groups[ap.atn(56646858)].Value != keyType && match_line.Groups[ap.atn(56646858)].Value != string.Empty)
                            {
                                throw new Exception(ap.atn(56782504) + match_line.Groups[ap.atn(56646858)].Value + ap.atn(56782419) + line.ToString() + ap.atn(56649202));
                            }
                            else if (match_line.Groups[ap.atn(56782402)].Value != (isPublic ? ap.atn(56782452) : ap.atn(56782338)))
                            {
                                throw new Exception(ap.atn(56782384) + line.ToString() + ap.atn(56649202));
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    else if (found_begin)
                    {
                        // Every non-marker line after the first marker is appended, blank ones
                        // included, which add nothing once trimmed.
                        base64_data.Append(read_line);
                    }
                }
            }
            // Text without any base64 lines, including text with no first marker at all, ends in
            // an exception.
            if (base64_data.Length == 0)
            {
                throw new Exception(ap.atn(56782803));
            }
            else
            {
                try
                {
                    // Invalid base64 is rethrown with the decoding error as inner exception.
                    return Convert.FromBase64String(base64_data.ToString());
                }
                catch (Exception e)
                {
                    throw new Exception(ap.atn(56782842), e);
                }
            }
        }

    }
}
