/*
 * Reads and writes settings kept as XML below a root node that a subclass loads, saves and clones.
 * A setting is an st element with a name attribute and a value in a val attribute or the element
 * text; sections are grp elements, and lists are lst elements inside a grp. Values flagged
 * Encrypted are stored as Base64 AES text with an encrypted marker, keyed from the setting name.
 * Reads go through GetRootNode and a per-name cache that is dropped when the root object changes;
 * writes lock the loaded document and call Persist only after a real change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace MelnoTec.Common
{
    public abstract class XmlSection : IConfig, IConfigComments, IConfigEnumerate, IConfigAttributes
    {
        /// <summary>
        /// This is the root node object the valueCache entries were read from. GetStringSetting and
        /// GetIntSetting compare it by reference and clear the cache when the loaded root differs,
        /// and HasSetting trusts the cache only while they match.
        /// </summary>
        private XmlNode rootnodecache = null;
        abstract internal XmlSection CloneSection();
        /// <summary>
        /// Every write path locks the returned document and creates new nodes from it, so for an
        /// update it must not be null, because lock throws on null.
        /// </summary>
        abstract internal XmlNode LoadRootNode(bool forUpdate, out XmlDocument updateDocument);
        /// <summary>
        /// Called inside the document lock after an edit changed the tree. The callers log its
        /// exceptions and do not rethrow them, so the in-memory change stays even when saving
        /// fails.
        /// </summary>
        abstract internal void Persist();
        public abstract IConfig GetSection(string name);
        public abstract void PerformConfigUpdate();
        /// <summary>
        /// This is the read path for every query method: it returns LoadRootNode's node and
        /// discards the document.
        /// </summary>
        internal XmlNode GetRootNode(bool forUpdate)
        {
            XmlDocument updateDocument;
            return LoadRootNode(true, out updateDocument);
        }

        /// <summary>
        /// Holds decrypted values by setting name, including null for absent settings. Only
        /// GetStringSetting fills it; GetIntSetting and HasSetting only read it, and
        /// SaveStringSetting removes a name's entry before writing that name.
        /// </summary>
        readonly ConcurrentDictionary<string, string> valueCache = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Holds the flags last passed for each name to SetDefaultSettings. SaveStringSetting looks
        /// them up to decide whether a new entry gets encrypted, so defaults must be registered
        /// before saving for that to happen.
        /// </summary>
        readonly Dictionary<string, ConfigValueFlag> defConfigValueFlag = new Dictionary<string, ConfigValueFlag>();

        /// <summary>
        /// Makes sure each default setting exists, adds its comment and brings values flagged
        /// Encrypted into encrypted form, all under one lock with one Persist at the end. A later
        /// entry with the same name overwrites the earlier one's flags and then finds its node
        /// already present.
        /// </summary>
        public void SetDefaultSettings(IEnumerable<ConfigDefaultSetting> defSettings)
        {
            XmlNode stNode;
            XmlAttribute attrib;
            Boolean changesDone = false;

            XmlDocument updateDocument;
            XmlNode rootNode = LoadRootNode(true, out updateDocument);

            // The lock serializes this batch against SaveStringSetting and other default runs that
            // lock the same document.
            lock (updateDocument)
            {
                foreach (ConfigDefaultSetting setting in defSettings)
                {
                    defConfigValueFlag[setting.Name] = setting.Flags;

                    stNode = rootNode.SelectSingleNode("st[@name=\"" + setting.Name + "\"]");

                    // RemoveExisting drops the stored node so the default below replaces it. A
                    // comment that stood before the old node stays where it was.
                    if (stNode != null && (setting.Flags & ConfigValueFlag.RemoveExisting) == ConfigValueFlag.RemoveExisting)
                    {
                        rootNode.RemoveChild(stNode);
                        stNode = null;
                    }

                    // A new node gets the default in its val attribute, with null and empty
                    // defaults both giving an empty val. It is appended after all existing
                    // children.
                    if (stNode == null)
                    {
                        stNode = updateDocument.CreateElement("st");
                        attrib = updateDocument.CreateAttribute("name");
                        attrib.InnerText = setting.Name;
                        stNode.Attributes.Append(attrib);

                        attrib = updateDocument.CreateAttribute("val");
                        attrib.InnerText = string.IsNullOrEmpty(setting.Value) ? string.Empty : setting.Value;
                        stNode.Attributes.Append(attrib);

                        rootNode.AppendChild(stNode);
                        changesDone = true;
                    }

                    // A comment is added only when it is missing from the unbroken run of comments
                    // directly before the node. Example: with comments A then B before the node,
                    // setting.Comment A walks back from B to A and adds nothing, while C is
                    // inserted right before the node, after B.
                    if (!string.IsNullOrEmpty(setting.Comment))
                    {
                        bool commentFound = false;

                        if (stNode.PreviousSibling != null && stNode.PreviousSibling is XmlComment)
                        {
                            XmlComment comment = stNode.PreviousSibling as XmlComment;
                            commentFound = true;

                            while (comment.Value != setting.Comment)
                            {
                                if (comment.PreviousSibling != null && comment.PreviousSibling is XmlComment)
                                {
                                    comment = comment.PreviousSibling as XmlComment;
                                    continue;
                                }

                                commentFound = false;
                                break;
                            }
                        }

                        if (!commentFound)
                        {
                            XmlComment comment = updateDocument.CreateComment(setting.Comment);
                            rootNode.InsertBefore(comment, stNode);
                            changesDone = true;
                        }
                    }

                    // Encrypted settings are normalized whether the value sits in the val
                    // attribute or in the element text; both branches apply the same steps to
                    // their target.
                    if ((setting.Flags & ConfigValueFlag.Encrypted) == ConfigValueFlag.Encrypted)
                    {
                        Boolean isEncrypted = false;

                        XmlAttribute valAttr = stNode.Attributes["val"];

                        if (valAttr != null)
                        {
                            // A marker reading true in any letter case, such as "TRUE", skips this
                            // block because the value is taken as already encrypted. Only a
                            // missing marker, a false one, or a padded one like " true " (which
                            // Boolean.TryParse trims and accepts) reaches the code below.
                            if (stNode.Attributes["encrypted"] == null ||
                                stNode.Attributes["encrypted"].InnerText.ToLower() != "true")
                            {
                                // decrypt value if the encrypted marker is set in a non-canonical form
                                if (stNode.Attributes["encrypted"] != null &&
                                    Boolean.TryParse(stNode.Attributes["encrypted"].InnerText, out isEncrypted) &&
                                    isEncrypted)
                                {
                                    // With defValue false, Decrypt tries CFB first and then CBC.
                                    // If both fail it logs and returns the stored text unchanged.
                                    valAttr.InnerText = Decrypt(valAttr.InnerText, setting.Name, false);
                                }

                                // make sure value is stored encrypted in case flag encrypted is set
                                if ((valAttr.InnerText != setting.Value || isEncrypted) && !string.IsNullOrEmpty(valAttr.InnerText))
                                {
                                    // A plain value equal to the default stays unencrypted unless
                                    // it was just decrypted, and empty values are never encrypted.
                                    // Example: with default "x", a stored "x" is kept as it is,
                                    // while a stored "y" becomes Base64 ciphertext. Appending
                                    // replaces any existing encrypted attribute, so a padded
                                    // marker ends up as "true".
                                    attrib = updateDocument.CreateAttribute("encrypted");
                                    attrib.InnerText = "true";
                                    stNode.Attributes.Append(attrib);
                                    valAttr.InnerText = Encrypt(valAttr.InnerText, setting.Name);
                                    changesDone = true;
                                }
                            }

                            // remove encrypted marker from node if there is no value
                            if (string.IsNullOrEmpty(valAttr.InnerText) && stNode.Attributes["encrypted"] != null)
                            {
                                // An empty value holds no ciphertext, so its marker is dropped and
                                // reads return the empty text without calling Decrypt.
                                stNode.Attributes.Remove(stNode.Attributes["encrypted"]);
                                changesDone = true;
                            }
                        }
                        else
                        {
                            // encrypt node text unless the node is already marked as encrypted
                            if (stNode.Attributes["encrypted"] == null ||
                                stNode.Attributes["encrypted"].InnerText.ToLower() != "true")
                            {
                                // decrypt value if the encrypted marker is set in a non-canonical form
                                if (stNode.Attributes["encrypted"] != null &&
                                    Boolean.TryParse(stNode.Attributes["encrypted"].InnerText, out isEncrypted) &&
                                    isEncrypted)
                                {
                                    stNode.InnerText = Decrypt(stNode.InnerText, setting.Name, false);
                                }

                                if (stNode.InnerText != setting.Value && !string.IsNullOrEmpty(stNode.InnerText))
                                {
                                    attrib = updateDocument.CreateAttribute("encrypted");
                                    attrib.InnerText = "true";
                                    stNode.Attributes.Append(attrib);
                                    stNode.InnerText = Encrypt(stNode.InnerText, setting.Name);
                                    changesDone = true;
                                }
                            }

                            // remove encrypted marker from node if there is no value
                            if (string.IsNullOrEmpty(stNode.InnerText) && stNode.Attributes["encrypted"] != null)
                            {
                                stNode.Attributes.Remove(stNode.Attributes["encrypted"]);
                                changesDone = true;
                            }
                        }
                    }
                }

                // Persist runs once for the whole batch and still inside the lock. A failure is
                // logged and swallowed, so callers see no error.
                if (changesDone)
                {
                    try
                    {
                        Persist();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Lists only st elements that carry both name and val, so a setting stored as element text
        /// can be read through GetStringSetting but is absent here. The result is an empty array
        /// when there is no root.
        /// </summary>
        public string[] EnumerateAllSettings()
        {
            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
                return new string[0];

            return rootNode.SelectNodes("st[@name and @val]").Cast<XmlNode>().Select(a => a.Attributes["name"].Value).ToArray();
        }

        /// <summary>
        /// Returns the names of direct grp children that have a name attribute, in document order.
        /// </summary>
        public string[] EnumerateAllSections()
        {
            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
                return new string[0];

            return rootNode.SelectNodes("grp[@name]").Cast<XmlNode>().Select(a => a.Attributes["name"].Value).ToArray();
        }

        /// <summary>
        /// Returns true when the named st has a val attribute or element text, or an empty
        /// array-free false when there is no root.
        /// </summary>
        public bool HasSetting(string name)
        {
            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
                return false;

           // The cache can only confirm a setting, not deny one: a cached null records an absent
           // setting, and entries count only while the root is the one they were read from.
           if ((object)rootNode == (object)rootnodecache && valueCache.TryGetValue(name, out string cached) && cached != null)
                return true;

            // A val attribute is checked before element text, and an st with neither, such as <st
            // name="a"/>, counts as missing.
            return (rootNode.SelectSingleNode("st[@name=\"" + name + "\"]/@val") ??
                    rootNode.SelectSingleNode("st[@name=\"" + name + "\"]/text()"))
                   != null;
        }

        public bool HasSection(string name)
        {
            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
                return false;

            return rootNode.SelectSingleNode("grp[@name=\"" + name + "\"]") != null;
        }

        /// <summary>
        /// Returns the decrypted value or null when the setting is absent, and caches either result
        /// per name. The cache is reset whenever GetRootNode returns a different root object than
        /// the one the cached values came from.
        /// </summary>
        public string GetStringSetting(string name)
        {
            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
                return null;

            if ((object)rootNode != (object)rootnodecache)
            {
                valueCache.Clear();
                rootnodecache = rootNode;
            }

            // A cached null is returned too, so an absent setting is searched only once per root.
            if (valueCache.ContainsKey(name))
                return valueCache[name];

            string sVal;

            // try to get "val" or text of node, if all is null
            XmlNode nameNode = rootNode.SelectSingleNode("st[@name=\"" + name + "\"]/@val") ??
                               rootNode.SelectSingleNode("st[@name=\"" + name + "\"]/text()");
            if (nameNode == null)
            {
                sVal = null;
            }
            else
            {
                XmlNode encryptNode = rootNode.SelectSingleNode("st[@name=\"" + name + "\"]/@encrypted");

                Boolean isEncrypted = false;
                // A marker of "true" in any case uses plain CBC decryption. A marker that only
                // Boolean.TryParse accepts, like " true ", tries CFB before CBC. Any other marker,
                // such as "false", returns the stored text as it is.
                if (encryptNode != null && encryptNode.InnerText.ToLower() == "true")
                {
                    sVal = Decrypt(nameNode.InnerText, name);
                }
                else if (encryptNode != null && Boolean.TryParse(encryptNode.InnerText, out isEncrypted) && isEncrypted)
                {
                    sVal = Decrypt(nameNode.InnerText, name, false);
                }
                else
                {
                    sVal = nameNode.InnerText;
                }
            }

            // Storing the result lets the next read of this name on the same root skip the XPath
            // queries and decryption.
            valueCache[name] = sVal;

            return sVal;
        }

        /// <summary>
        /// Uses the same lookup as GetStringSetting but only reads the cache and never fills it. It
        /// returns def when there is no root, the setting is missing, or the text is not an int:
        /// "42" gives 42, while "4.2" or "12a" give def.
        /// </summary>
        public int GetIntSetting(string name, int def)
        {
            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
                return def;

            if ((object)rootNode != (object)rootnodecache)
            {
                valueCache.Clear();
                rootnodecache = rootNode;
            }

            string sVal;

            if (valueCache.ContainsKey(name))
            {
                sVal = valueCache[name];
            }
            else
            {
                // try to get "val" or text of node, if all is null
                XmlNode nameNode = rootNode.SelectSingleNode("st[@name=\"" + name + "\"]/@val") ??
                                   rootNode.SelectSingleNode("st[@name=\"" + name + "\"]/text()");
                if (nameNode == null)
                {
                    sVal = null;
                }
                else
                {
                    XmlNode encryptNode = rootNode.SelectSingleNode("st[@name=\"" + name + "\"]/@encrypted");

                    Boolean isEncrypted = false;
                    if (encryptNode != null && encryptNode.InnerText.ToLower() == "true")
                    {
                        sVal = Decrypt(nameNode.InnerText, name);
                    }
                    else if (encryptNode != null && Boolean.TryParse(encryptNode.InnerText, out isEncrypted) && isEncrypted)
                    {
                        sVal = Decrypt(nameNode.InnerText, name, false);
                    }
                    else
                    {
                        sVal = nameNode.InnerText;
                    }
                }
            }

            if (sVal == null)
                return def;

            int ret = def;

            try
            {
                int tmpRet;

                if (int.TryParse(sVal, out tmpRet))
                {
                    ret = tmpRet;
                }
            }
            catch (Exception)
            {
                ret = def;
            }
            return ret;
        }

        /// <summary>
        /// Wraps each lst element of the given name inside the grp of the given section in an
        /// IndexedSection. Each one also receives this object, the section and list names, and its
        /// zero-based position in document order. When the root, section or list is missing the
        /// result is an empty array, never null.
        /// </summary>
        public IConfig[] GetListSetting(string section, string name)
        {
            IConfig[] ret = new IConfig[0];

            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
            {
                return ret;
            }

            XmlNodeList nodes = rootNode.SelectNodes("grp[@name=\"" + section + "\"]/lst[@name=\"" + name + "\"]");

            if (nodes == null || nodes.Count == 0)
                return ret;

            ret = new IConfig[nodes.Count];

            for (int i = 0; i < nodes.Count; i++)
            {
                ret[i] = new IndexedSection(this, nodes[i], section, name, i);
            }

            return ret;
        }

        /// <summary>
        /// Stores a value, or deletes the setting when value is null, under the document lock, and
        /// persists only on a real change. A value is encrypted when its name was registered with
        /// the Encrypted flag or, for an existing node, when its marker parses as true.
        /// </summary>
        public void SaveStringSetting(string name, string value)
        {
            XmlNode stNode;
            XmlAttribute attrib;

            XmlDocument updateDocument;
            XmlNode rootNode = LoadRootNode(true, out updateDocument);

            Boolean changesDone = false;

            lock (updateDocument)
            {
                // The cache entry is dropped first, so the next read of this name goes back to the
                // tree even when Persist fails below.
                valueCache.TryRemove(name, out _);

                // check if this config can have an encrypted value
                ConfigValueFlag flag = ConfigValueFlag.None;

                if (defConfigValueFlag.ContainsKey(name))
                {
                    flag = defConfigValueFlag[name];
                }

                // value shall be removed from xml
                if (value == null)
                {
                    // Deleting a missing setting changes nothing and does not persist. A comment
                    // that stood before a deleted node stays in the tree.
                    XmlNode delNode = rootNode.SelectSingleNode("st[@name=\"" + name + "\"]");

                    if (delNode != null)
                    {
                        rootNode.RemoveChild(delNode);
                        changesDone = true;
                    }

                    // new value should be saved
                }
                else
                {
                    stNode = rootNode.SelectSingleNode("st[@name=\"" + name + "\"]");

                    // new entry required
                    if (stNode == null)
                    {
                        // create entry
                        stNode = updateDocument.CreateElement("st");
                        attrib = updateDocument.CreateAttribute("name");
                        attrib.InnerText = name;
                        stNode.Attributes.Append(attrib);

                        attrib = updateDocument.CreateAttribute("val");
                        attrib.InnerText = value;
                        stNode.Attributes.Append(attrib);

                        // For a new node only the registered flag counts: the val text is replaced
                        // by its ciphertext and a "true" marker is added. An empty value encrypts
                        // to an empty string, but the marker is still written.
                        if ((flag & ConfigValueFlag.Encrypted) == ConfigValueFlag.Encrypted)
                        {
                            attrib.InnerText = Encrypt(attrib.InnerText, name);
                            attrib = updateDocument.CreateAttribute("encrypted");
                            attrib.InnerText = "true";
                            stNode.Attributes.Append(attrib);
                        }

                        rootNode.AppendChild(stNode);
                        changesDone = true;

                        // just update existing value
                    }
                    else
                    {
                        XmlAttribute valAttr = stNode.Attributes["val"];

                        // An existing node is encrypted when either the registered flag or its
                        // marker says so. With the Encrypted flag set, a marker of "false" still
                        // leads to encryption and is overwritten with "true" below.
                        bool isEncrypted = (flag & ConfigValueFlag.Encrypted) == ConfigValueFlag.Encrypted;
                        XmlAttribute encryptedAttr = stNode.Attributes["encrypted"];
                        bool encryptedAttrTmp;
                        if (encryptedAttr != null && Boolean.TryParse(encryptedAttr.InnerText, out encryptedAttrTmp) && encryptedAttrTmp)
                        {
                            isEncrypted = true;
                        }

                        // Encryption is deterministic per name, because key and IV come only from
                        // the name and a fixed salt. Saving the same value twice therefore gives
                        // the same Base64 text, and the comparisons below skip the write.
                        string newContent = isEncrypted ? Encrypt(value, name) : value; 

                        // The new content goes where the node already keeps its value: into val
                        // when that attribute exists, otherwise into the element text.
                        if (valAttr != null)
                        {
                            if (newContent != valAttr.InnerText)
                            {
                                valAttr.InnerText = newContent;

                                if (isEncrypted)
                                {
                                    if (encryptedAttr == null)
                                    {
                                        encryptedAttr = updateDocument.CreateAttribute("encrypted");
                                        encryptedAttr.InnerText = "true";
                                        stNode.Attributes.Append(encryptedAttr);
                                    }

                                    // This also rewrites an existing marker such as " True " into
                                    // the canonical "true".
                                    encryptedAttr.InnerText = "true";
                                }

                                changesDone = true;
                            }
                        }
                        else
                        {
                            if (newContent != stNode.InnerText)
                            {
                                stNode.InnerText = newContent;

                                if (isEncrypted)
                                {
                                    if (encryptedAttr == null)
                                    {
                                        encryptedAttr = updateDocument.CreateAttribute("encrypted");
                                        encryptedAttr.InnerText = "true";
                                        stNode.Attributes.Append(encryptedAttr);
                                    }

                                    encryptedAttr.InnerText = "true";
                                }

                                changesDone = true;
                            }
                        }
                    }
                }

                if (changesDone)
                {
                    try
                    {
                        Persist();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// The value is stored as the decimal text from ToString, which GetIntSetting parses back
        /// with int.TryParse. Encryption follows the same rules as for string values.
        /// </summary>
        public void SaveIntSetting(string name, int value)
        {
            SaveStringSetting(name, value.ToString());
        }

        /// <summary>
        /// Encrypts text with AES-CBC and returns Base64, using the setting name as the password
        /// for Rfc2898DeriveBytes. Null or empty text gives an empty string, and an empty name
        /// returns the text unencrypted.
        /// </summary>
        static string Encrypt(string encryptOutput, string password)
        {
            if (encryptOutput == null || encryptOutput.Length <= 0)
                return string.Empty;

            if (string.IsNullOrEmpty(password))
                return encryptOutput;

            //generate the key from the shared secret and the salt
            using (Aes aesAlg = new AesCryptoServiceProvider())
            {
                // The same fixed salt is used by Encrypt and by both Decrypt paths. Changing it in
                // one place makes every stored encrypted value unreadable.
                byte[] salt = System.Text.Encoding.ASCII.GetBytes("CLCLCLCLCLCLCLCLC");
                var key = new Rfc2898DeriveBytes(password, salt);
                // The first KeySize/8 derived bytes form the key and the next BlockSize/8 bytes
                // form the IV, for example 32 and then 16 bytes for a 256-bit key and 128-bit
                // block.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);
                aesAlg.Mode = CipherMode.CBC;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        // The StreamWriter writes UTF-8. Disposing it flushes into the
                        // CryptoStream and closes that stream, which writes the final padded
                        // block, so the MemoryStream is complete only after this block ends.
                        using (StreamWriter sw = new StreamWriter(cs))
                        {
                            sw.Write(encryptOutput);
                        }
                        // ToArray still works after the chain of disposals has closed the
                        // MemoryStream.
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Reverses Encrypt with the same name-derived key and IV. Empty input returns empty, and
        /// input that is not valid Base64, or any input when the name is empty, comes back
        /// unchanged. When CBC decryption fails the error is logged and the stored text is
        /// returned.
        /// </summary>
        static string Decrypt(string decryptInput, string password, bool defValue = true)
        {
            if (decryptInput == null || decryptInput.Length <= 0)
                return string.Empty;

            if (string.IsNullOrEmpty(password))
                return decryptInput;

            byte[] cipher;

            try
            {
                // A value that is not Base64 cannot be ciphertext from Encrypt, so it is logged
                // and returned as it is.
                cipher = Convert.FromBase64String(decryptInput);
            }
            catch
            {
                Logging.WriteError("Cannot decrypt " + password);
                return decryptInput;
            }

            //create a decryption session, supply them with the shared secret
            //and the salt
            if (!defValue)
            {
                // Only callers that saw a padded true marker pass defValue false. The empty catch
                // below swallows every CFB error, so the CBC attempt still runs.
                using (Aes aesAlg = new AesCryptoServiceProvider())
                {
                    try
                    {
                        byte[] salt = System.Text.Encoding.ASCII.GetBytes("CLCLCLCLCLCLCLCLC");
                        var key = new Rfc2898DeriveBytes(password, salt);
                        aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                        aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);
                        aesAlg.Mode = CipherMode.CFB;

                        ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                        using (MemoryStream ms = new MemoryStream(cipher))
                        {
                            using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                            {
                                using (StreamReader sr = new StreamReader(cs))
                                {
                                    return sr.ReadToEnd();
                                }
                            }
                        }
                    }
                    catch
                    {
                        //decryption failed, try default setting instead of quitting.
                    }
                }
            }

            //Generate the key from the shared secret and the salt
            using (Aes aesAlg = new AesCryptoServiceProvider())
            {
                // This CBC path matches how Encrypt writes values, so a canonical "true" marker
                // always decrypts here.
                try
                {
                    byte[] salt = System.Text.Encoding.ASCII.GetBytes("CLCLCLCLCLCLCLCLC");
                    var key = new Rfc2898DeriveBytes(password, salt);

                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);
                    aesAlg.Mode = CipherMode.CBC;

                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    using (MemoryStream ms = new MemoryStream(cipher))
                    {
                        using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader sr = new StreamReader(cs))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
                catch
                {
                    // A wrong key or damaged ciphertext usually surfaces here as a padding error,
                    // and the stored text is returned in place of a value.
                    Logging.WriteError("Cannot decrypt " + password);
                    return decryptInput;
                }
            }
        }

        /// <summary>
        /// Only a comment directly before the grp element counts, so when several comments are
        /// stacked the nearest one belongs to the section.
        /// </summary>
        public bool HasSectionComment(string name)
        {
            if (!HasSection(name))
                return false;

            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
                return false;

            XmlNode grpNode = rootNode.SelectSingleNode("grp[@name=\"" + name + "\"]");
            return grpNode != null && grpNode.PreviousSibling != null && grpNode.PreviousSibling is XmlComment;
        }

        /// <summary>
        /// HasSetting runs first, so an st with neither val nor text reports no comment even when
        /// one precedes it.
        /// </summary>
        public bool HasSettingComment(string name)
        {
            if (!HasSetting(name))
                return false;

            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
                return false;

            XmlNode stNode = rootNode.SelectSingleNode("st[@name=\"" + name + "\"]");

            return stNode != null && stNode.PreviousSibling != null && stNode.PreviousSibling is XmlComment;
        }

        /// <summary>
        /// Returns the text of the comment directly before the grp element, or null when the
        /// section or that comment is missing.
        /// </summary>
        public string GetSectionComment(string name)
        {
            if (!HasSection(name))
                return null;

            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
                return null;

            XmlNode grpNode = rootNode.SelectSingleNode("grp[@name=\"" + name + "\"]");

            if (grpNode != null && grpNode.PreviousSibling != null && grpNode.PreviousSibling is XmlComment)
            {
                return ((XmlComment)grpNode.PreviousSibling).InnerText;
            }

            return null;
        }

        public string GetSettingComment(string name)
        {
            if (!HasSetting(name))
                return null;

            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
                return null;

            // the comment stands before the setting's element, where SetDefaultSettings writes it
            XmlNode stNode = rootNode.SelectSingleNode("st[@name=\"" + name + "\"]");
            if (stNode != null && stNode.PreviousSibling != null && stNode.PreviousSibling is XmlComment)
            {
                return ((XmlComment)stNode.PreviousSibling).InnerText;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the root element's own attributes into a new dictionary keyed by attribute name,
        /// so editing the dictionary does not touch the XML. The result is empty when there is no
        /// root.
        /// </summary>
        public IDictionary<string, string> GetAttributes()
        {
            XmlNode rootNode = GetRootNode(false);

            if (rootNode == null)
                return new Dictionary<string, string>();

            return rootNode.Attributes.OfType<XmlAttribute>().Where(a => a != null).ToDictionary(a => a.Name, a => a.Value);
        }
    }
}
